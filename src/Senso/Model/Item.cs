/*
 * An entity that falls under its own gravity and stops sliding near ground level.
 */
using Pellabex.Senso.Math;
using Pellabex.Senso.Physics;

namespace Pellabex.Senso.Model
{
    public class Item : Entity
    {
        public ItemType ItemType;
        public string CMId;

        protected float gravity = -0.03f;

        public Item(Game game, int id, ItemType type, string cmId = "") : base(game, id, EntityType.Item)
        {
            ItemType = type;
            CMId = cmId;
        }

        public override void ComputeSpeed()
        {
            base.ComputeSpeed();
            // Adds gravity / ServerUpdateFrequency to the vertical speed after the base
            // calculation. With a frequency of 30, the default -0.03 adds -0.001 per call.
            Speed += new Point(0, gravity / game.ServerUpdateFrequency, 0);

            if (Collider.Position.Y < 0.01f)
            {
                Speed.X = 0;
                Speed.Z = 0;
            }
        }

        public override void Update(CollisionResult collisions)
        {
            base.Update(collisions);
        }

        public override string ToString()
        {
            return Id.ToString();
        }

        public virtual void ProcessColletion(Mercenary mercenary)
        {
            // After collection, gravity is -0.9, thirty times the default, for every later
            // ComputeSpeed call. Nothing here resets it.
            gravity = -0.9f;
        }
    }
}
