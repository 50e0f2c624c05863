/*
 * Models a destructible supply crate. Each tick it falls under gravity until it settles on the
 * floor. DoDamage drains its energy, and when energy reaches zero, ProcessDead marks it dead,
 * scatters its stored items through the game's spawn call and raises Dead. ItemDropped fires for
 * each item that leaves the list. Only items added through Populate before death can be scattered.
 */
using Pellabex.Senso.Math;
using Pellabex.Senso.Model.Config;
using System;
using System.Collections.Generic;

namespace Pellabex.Senso.Model
{
	/// <summary>
	/// Class that represents a supply crate 
	/// </summary>
	public class Crate : Entity
	{
        public delegate void DeadEventHandler(Crate crate, Mercenary Killer);
        public event DeadEventHandler Dead;
        public delegate void ItemDroppedEventHandler(Crate crate, Item item);
        public event ItemDroppedEventHandler ItemDropped;
        public float MaxEnergy;
        public float Energy;

        public List<Item> items;
        public bool Grounded;

        protected float gravity = -0.03f;

        public Crate(int id, bool special, Game game) : base(game, id, EntityType.Crate)
        {
            // Starts with 500 energy, and MaxEnergy keeps that starting value.
            Energy = 500;
            MaxEnergy = Energy;

            items = new List<Item>();
            
            Grounded = false;
        }

        /// <summary>
        /// Calcula el speed teniendo en cuenta la gravedad
        /// </summary>
        public override void ComputeSpeed()
        {
            base.ComputeSpeed();

            // A crate snapped to the floor on an earlier tick sits at exactly 0.005. It is flagged
            // grounded and gets no more gravity.
            if (Collider.Position.Y == 0.005f)
            {
                Grounded = true;
                return;
            }

            // Gravity is divided by the update frequency, so the pull added each tick is smaller
            // when ticks are more frequent.
            Speed += new Point(0, gravity / game.ServerUpdateFrequency, 0);

            // Below 0.01 the crate is snapped to 0.005 and fully stopped, which makes the equality
            // check above succeed on the next tick.
            if (Collider.Position.Y < 0.01f)
            {
                Collider.Position.Y = 0.005f;
                Speed.X = 0;
                Speed.Z = 0;
                Speed.Y = 0;
            }
        }

        public void Populate(List<Item> items)
        {
            this.items.AddRange(items);
        }

        public void DoDamage(float damage, Weapon weapon)
        {
            // Damage to a dead crate is ignored, so death and item scattering happen once per
            // life.
            if (!Alive)
            {
                return;
            }

            Energy -= damage;

            if (Energy <= 0)
            {
                Energy = 0;
                // With no weapon, Dead reports a null killer.
                ProcessDead(weapon == null ? null : weapon.Mercenary);
            }
        }

        public void ProcessDead(Mercenary killer)
        {
            Energy = 0;
            Alive = false;

            RemoveItems();

            Dead?.Invoke(this, killer);
        }

        public void RemoveItems()
        {
            int itemCount = items.Count;

            // Sideways spread grows with item count, and a single item gets none, so it pops
            // straight up. For example, 4 items give 0.02 + 4 × 0.002 = 0.028.
            float offset = itemCount > 1 ? 0.02f + (itemCount * 0.002f) : 0;
            Item[] itemArray = new Item[itemCount];
            // The loop walks a copy because it removes entries from items as it goes.
            items.CopyTo(itemArray, 0);
            for (int i = 0; i < itemArray.Length; i++)
            {
                Item item = itemArray[i];

                // Items are spaced evenly around a circle that starts at π/2. With 4 items, item 0
                // has angle π/2, so sin is 1 and cos is 0, and it flies along +X.
                double angle = (float)(2 * System.Math.PI * i) / itemCount + (System.Math.PI / 2);

                Point position = new Point()
                {
                    X = Collider.Position.X,
                    Y = 0.15f,
                    Z = Collider.Position.Z
                };

                Point speed = new Point()
                {
                    X = (float)(System.Math.Sin(angle)) * offset,
                    Y = 0.25f,
                    Z = (float)(System.Math.Cos(angle)) * offset,
                };

                // Only flares and batteries are spawned and removed; items of any other type stay
                // in the list.
                switch (item.ItemType)
                {
                    case ItemType.Flare:

                        game.Shared_SpawnEntity(item, 0.4f, 0.5f, position, speed);
                        items.Remove(item);
                        ItemDropped?.Invoke(this, item);
                        break;
                    case ItemType.Battery:

                        Battery battery = item as Battery;
                        // A battery's collider radius comes from its configuration, while a flare
                        // uses a fixed 0.4.
                        game.Shared_SpawnEntity(item, battery.CmBattery.Radius, 0.5f, position, speed);
                        items.Remove(item);
                        ItemDropped?.Invoke(this, item);
                        break;
                }
            }
        }
    }
}
