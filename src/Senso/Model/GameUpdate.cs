/*
 * Defines the game events as small message objects. A base type holds one ServerMessageCode, and
 * each event kind has a subclass whose constructor sets that code and stores the entities or
 * numbers the event concerns. Code that builds an update only has to pick the subclass.
 * MessageCode then tells a reader which subclass, and so which fields, the object holds. No
 * subclass does any work beyond assignment, and every field stays public and writable after
 * construction.
 */
using System;
using Pellabex.Senso.Math;
using Pellabex.Senso.Model.Net;
using Pellabex.Senso.Physics;

namespace Pellabex.Senso.Model
{
    /// <summary>
    /// Base of every update. It declares no constructor, so an instance made with new GameUpdate()
    /// keeps MessageCode at the enum's default value. Only the subclasses assign a specific code.
    /// </summary>
    public class GameUpdate
    {
        /// <summary>
        /// The discriminator: each subclass constructor assigns its own named code here and never
        /// changes it afterwards.
        /// </summary>
        public ServerMessageCode MessageCode;
    }

    /// <summary>
    /// The Update kinds (mercenary, projectile, item, weapon, crate) each hold only the entity, so
    /// the update itself records no detail of what changed.
    /// </summary>
    public class GameUpdate_MercenaryUpdate : GameUpdate
    {
        public Mercenary Mercenary;

        public GameUpdate_MercenaryUpdate(Mercenary mercenary)
        {
            MessageCode = ServerMessageCode.MercenaryUpdate;
            this.Mercenary = mercenary;
        }
    }

    public class GameUpdate_ProjectileUpdate : GameUpdate
    {
        public Projectile Projectile;

        public GameUpdate_ProjectileUpdate(Projectile projectile)
        {
            MessageCode = ServerMessageCode.ProjectileUpdate;
            this.Projectile = projectile;
        }
    }

    public class GameUpdate_ItemUpdate : GameUpdate
    {
        public Item Item;

        public GameUpdate_ItemUpdate(Item item)
        {
            MessageCode = ServerMessageCode.ItemUpdate;
            this.Item = item;
        }
    }

    /// <summary>
    /// Unlike the other In updates, the projectile entry also carries a Range supplied by the
    /// caller. It is stored as given, with no check for zero or negative values.
    /// </summary>
    public class GameUpdate_ProjectileIn : GameUpdate
    {
        public Projectile Projectile;
        public float Range;

        public GameUpdate_ProjectileIn(Projectile projectile, float range)
        {
            MessageCode = ServerMessageCode.ProjectileIn;
            this.Projectile = projectile;

            Range = range;
        }
    }
    /// <summary>
    /// The In/Out pairs (item, weapon, crate, projectile, drop alert) use separate classes and
    /// codes for appearance and removal, though each holds only the entity. The code alone tells
    /// them apart.
    /// </summary>
    public class GameUpdate_ItemIn : GameUpdate
    {
        public Item Item;

        public GameUpdate_ItemIn(Item item)
        {
            MessageCode = ServerMessageCode.ItemIn;
            this.Item = item;
        }
    }
    public class GameUpdate_ItemOut : GameUpdate
    {
        public Item Item;

        public GameUpdate_ItemOut(Item item)
        {
            MessageCode = ServerMessageCode.ItemOut;
            this.Item = item;
        }
    }
    /// <summary>
    /// Names the mercenary and the ItemType whose count changed. The count itself is not stored in
    /// this update.
    /// </summary>
    public class GameUpdate_MercenaryItemCountUpdate : GameUpdate
    {
        public Mercenary Mercenary;
        public ItemType Type;

        public GameUpdate_MercenaryItemCountUpdate(Mercenary mercenary, ItemType type)
        {
            MessageCode = ServerMessageCode.MercenaryItemCountUpdate;
            this.Mercenary = mercenary;
            this.Type = type;
        }
    }

    public class GameUpdate_ExplosionIn : GameUpdate
    {
        public Explosion Explosion;

        public GameUpdate_ExplosionIn(Explosion explosion)
        {
            MessageCode = ServerMessageCode.ExplosionIn;
            this.Explosion = explosion;
        }
    }
    /// <summary>
    /// WeaponIn mirrors WeaponOut and WeaponUpdate: all three hold just the Weapon and differ only
    /// in the code set.
    /// </summary>
    public class GameUpdate_WeaponIn : GameUpdate
    {
        public Weapon Weapon;

        public GameUpdate_WeaponIn(Weapon weapon)
        {
            MessageCode = ServerMessageCode.WeaponIn;
            this.Weapon = weapon;
        }
    }

    public class GameUpdate_CrateIn : GameUpdate
    {
        public Crate Crate;

        public GameUpdate_CrateIn(Crate crate)
        {
            MessageCode = ServerMessageCode.CrateIn;
            Crate = crate;
        }
    }

    public class GameUpdate_WeaponOut : GameUpdate
    {
        public Weapon Weapon;

        public GameUpdate_WeaponOut(Weapon weapon)
        {
            MessageCode = ServerMessageCode.WeaponOut;
            this.Weapon = weapon;
        }
    }

    public class GameUpdate_CrateOut : GameUpdate
    {
        public Crate Crate;

        public GameUpdate_CrateOut(Crate crate)
        {
            MessageCode = ServerMessageCode.CrateOut;
            this.Crate = crate;
        }
    }

    public class GameUpdate_CrateEnergyUpdate : GameUpdate
    {
        public Crate Crate;

        public GameUpdate_CrateEnergyUpdate(Crate crate)
        {
            MessageCode = ServerMessageCode.CrateEnergyUpdate;
            this.Crate = crate;
        }
    }

    public class GameUpdate_WeaponUpdate : GameUpdate
    {
        public Weapon Weapon;

        public GameUpdate_WeaponUpdate(Weapon weapon)
        {
            MessageCode = ServerMessageCode.WeaponUpdate;
            this.Weapon = weapon;
        }
    }

    public class GameUpdate_ProjectileOut : GameUpdate
    {
        public Projectile Projectile;

        public GameUpdate_ProjectileOut(Projectile projectile)
        {
            MessageCode = ServerMessageCode.ProjectileOut;
            this.Projectile = projectile;
        }
    }

    /// <summary>
    /// Holds the projectile, the Entity it hit, an effect identifier string and the damage amount.
    /// ExplosionImpact below has the same shape with an Explosion as the source. Both store the
    /// string and the float exactly as passed.
    /// </summary>
    public class GameUpdate_ProjectileImpact : GameUpdate
    {
        public Projectile Projectile;
        public Entity Entity;
        public string EffectId;
        public float Damage;

        public GameUpdate_ProjectileImpact(Projectile projectile, Entity entity, string effectId, float damage)
        {
            MessageCode = ServerMessageCode.ProjectileImpact;
            this.Projectile = projectile;
            this.Entity = entity;
            EffectId = effectId;
            Damage = damage;
        }
    }

    /// <summary>
    /// Target updates pair a projectile or a weapon with the Mercenary it targets.
    /// </summary>
    public class GameUpdate_ProjectileSetTarget : GameUpdate
    {
        public Projectile Projectile;
        public Mercenary Mercenary;

        public GameUpdate_ProjectileSetTarget(Projectile projectile, Mercenary mercenary)
        {
            MessageCode = ServerMessageCode.ProjectileSetTarget;
            this.Projectile = projectile;
            this.Mercenary = mercenary;
        }
    }

    public class GameUpdate_WeaponSetTarget : GameUpdate
    {
        public Weapon Weapon;
        public Mercenary Mercenary;

        public GameUpdate_WeaponSetTarget(Weapon weapon, Mercenary mercenary)
        {
            MessageCode = ServerMessageCode.WeaponSetTarget;
            this.Weapon = weapon;
            this.Mercenary = mercenary;
        }
    }

    public class GameUpdate_ExplosionImpact : GameUpdate
    {
        public Explosion Explosion;
        public Entity Entity;
        public string EffectId;
        public float Damage;

        public GameUpdate_ExplosionImpact(Explosion explosion, Entity entity, string effectId, float damage)
        {
            MessageCode = ServerMessageCode.ExplosionImpact;
            this.Explosion = explosion;
            this.Entity = entity;
            EffectId = effectId;
            Damage = damage;
        }
    }

    /// <summary>
    /// Records both the dead mercenary and the Killer, plus RespawnTime as a float. This code does
    /// not fix the unit of that time.
    /// </summary>
    public class GameUpdate_MercenaryDead : GameUpdate
    {
        public Mercenary Mercenary;
        public Mercenary Killer;
        public float RespawnTime;

        public GameUpdate_MercenaryDead(Mercenary mercenary, Mercenary killer, float respawnTime)
        {
            MessageCode = ServerMessageCode.MercenaryDead;
            this.Mercenary = mercenary;
            this.Killer = killer;
            this.RespawnTime = respawnTime;
        }
    }

    /// <summary>
    /// Duration is an int here, while the other durations and times in this file (RespawnTime,
    /// ShrinkWarning) are floats, so callers pass whole units.
    /// </summary>
    public class GameUpdate_MercenaryEffect : GameUpdate
    {
        public Mercenary Mercenary;
        public string Effect;
        public int Duration;

        public GameUpdate_MercenaryEffect(Mercenary mercenary, string effect, int duration)
        {
            MessageCode = ServerMessageCode.MercenaryEffect;
            this.Mercenary = mercenary;
            this.Effect = effect;
            this.Duration = duration;
        }
    }

    /// <summary>
    /// Identifies the firer by Mercenary, unlike WeaponStartFiring and WeaponStopFiring, which hold
    /// the Weapon. Special, Angle and Wielded are stored as passed.
    /// </summary>
    public class GameUpdate_WeaponFire : GameUpdate
    {
        public Mercenary Mercenary;
        public bool Special;
        public float Angle;
        public bool Wielded;

        public GameUpdate_WeaponFire(Mercenary mercenary, bool special, float angle, bool wielded)
        {
            MessageCode = ServerMessageCode.WeaponFire;
            this.Mercenary = mercenary;
            Special = special;
            Angle = angle;
            Wielded = wielded;
        }
    }

    public class GameUpdate_WeaponStartFiring : GameUpdate
    {
        public Weapon Weapon;

        public GameUpdate_WeaponStartFiring(Weapon weapon)
        {
            MessageCode = ServerMessageCode.WeaponStartFiring;
            this.Weapon = weapon;
        }
    }

    public class GameUpdate_WeaponStopFiring : GameUpdate
    {
        public Weapon Weapon;

        public GameUpdate_WeaponStopFiring(Weapon weapon)
        {
            MessageCode = ServerMessageCode.WeaponStopFiring;
            this.Weapon = weapon;
        }
    }

    /// <summary>
    /// Tile changes use two distinct payload types: DestroyingTile for destruction and
    /// RegeneratingTile for regeneration.
    /// </summary>
    public class GameUpdate_TileDestroyed : GameUpdate
    {
        public DestroyingTile Tile;

        public GameUpdate_TileDestroyed(DestroyingTile tile)
        {
            MessageCode = ServerMessageCode.TileDestroyed;
            this.Tile = tile;
        }
    }

    public class GameUpdate_TileRegenerated : GameUpdate
    {
        public RegeneratingTile Tile;

        public GameUpdate_TileRegenerated(RegeneratingTile tile)
        {
            MessageCode = ServerMessageCode.TileRegenerated;
            this.Tile = tile;
        }
    }

    /// <summary>
    /// All three counts are bytes, so the caller must already have narrowed them to 0–255. The
    /// constructor does no conversion or range check.
    /// </summary>
    public class GameUpdate_SupplyTeamItemCountUpdate : GameUpdate
    {
        public byte TeamIndex;
        public byte ItemCount;
        public byte VictoryCount;

        public GameUpdate_SupplyTeamItemCountUpdate(byte teamIndex, byte itemCount, byte victoryCount)
        {
            MessageCode = ServerMessageCode.SupplyTeamItemCountUpdate;
            TeamIndex = teamIndex;
            ItemCount = itemCount;
            VictoryCount = victoryCount;
        }
    }

    public class GameUpdate_MercenaryRespawn : GameUpdate
    {
        public Mercenary Mercenary;

        public GameUpdate_MercenaryRespawn(Mercenary mercenary)
        {
            MessageCode = ServerMessageCode.MercenaryRespawn;
            this.Mercenary = mercenary;
        }
    }

    /// <summary>
    /// One class covers both directions: the Visible flag travels with the Entity instead of
    /// separate In and Out codes.
    /// </summary>
    public class GameUpdate_EntityVisibility : GameUpdate
    {
        public Entity Entity;
        public bool Visible;

        public GameUpdate_EntityVisibility(Entity entity, bool visible)
        {
            MessageCode = ServerMessageCode.EntityVisibility;
            this.Entity = entity;
            this.Visible = visible;
        }
    }

    /// <summary>
    /// Names only the Entity hit and the amount, with no source object, unlike projectile and
    /// explosion impacts.
    /// </summary>
    public class GameUpdate_ShrinkImpact : GameUpdate
    {
        public Entity Entity;
        public float Damage;

        public GameUpdate_ShrinkImpact(Entity entity, float damage)
        {
            MessageCode = ServerMessageCode.ShrinkImpact;
            this.Entity = entity;
            this.Damage = damage;
        }
    }

    /// <summary>
    /// Carries a start centre (StartX, StartZ) with StartRadius and a target centre (X, Z) with
    /// Radius, plus Time and Duration. The constructor assigns all eight floats in parameter order,
    /// so swapped arguments of the same type are not caught by the compiler.
    /// </summary>
    public class GameUpdate_ShrinkWarning : GameUpdate
    {
        public float Time;
        public float StartX;
        public float StartZ;
        public float X;
        public float Z;
        public float StartRadius;
        public float Radius;
        public float Duration;

        public GameUpdate_ShrinkWarning(float time, float startX, float startZ, float x, float z, float startRadius, float radius, float duration)
        {
            MessageCode = ServerMessageCode.ShrinkWarning;
            this.Time = time;
            this.StartX = startX;
            this.StartZ = startZ;
            this.X = x;
            this.Z = z;
            this.StartRadius = startRadius;
            this.Radius = radius;
            this.Duration = duration;
        }
    }

    /// <summary>
    /// Carries only a centre and radius, without the start values or timing held by ShrinkWarning.
    /// </summary>
    public class GameUpdate_Shrink : GameUpdate
    {
        public float X;
        public float Z;
        public float Radius;

        public GameUpdate_Shrink(float x, float z, float radius)
        {
            MessageCode = ServerMessageCode.Shrink;
            this.X = x;
            this.Z = z;
            this.Radius = radius;
        }
    }

    /// <summary>
    /// These class names start with Mercenary, but the codes they set are StartGuidingProjectile
    /// and StopGuidingProjectile; search for the code names when tracing handlers. The Stop update
    /// holds only the mercenary, not the projectile.
    /// </summary>
    public class GameUpdate_MercenaryStartGuidingProjectile : GameUpdate
    {
        public Mercenary Mercenary;
        public Projectile Projectile;

        public GameUpdate_MercenaryStartGuidingProjectile(Mercenary mercenary, Projectile projectile)
        {
            MessageCode = ServerMessageCode.StartGuidingProjectile;
            this.Mercenary = mercenary;
            this.Projectile = projectile;
        }
    }

    public class GameUpdate_MercenaryStopGuidingProjectile : GameUpdate
    {
        public Mercenary Mercenary;

        public GameUpdate_MercenaryStopGuidingProjectile(Mercenary mercenary)
        {
            MessageCode = ServerMessageCode.StopGuidingProjectile;
            this.Mercenary = mercenary;
        }
    }

    /// <summary>
    /// Has no fields: the code alone is the whole message.
    /// </summary>
    public class GameUpdate_GameResume : GameUpdate
    {
        public GameUpdate_GameResume()
        {
            MessageCode = ServerMessageCode.GameResume;
        }
    }

    /// <summary>
    /// Status is a plain bool, set exactly as passed.
    /// </summary>
    public class GameUpdate_MercenaryFlareStatusChange : GameUpdate
    {
        public Mercenary Mercenary;
        public bool Status;
                

        public GameUpdate_MercenaryFlareStatusChange(Mercenary mercenary, bool status)
        {
            MessageCode = ServerMessageCode.MercenaryFlareStatusChange;
            this.Mercenary = mercenary;
            this.Status = status;
        }
    }

    public class GameUpdate_DropAlertIn : GameUpdate
    {
        public DropAlert DropAlert;

        public GameUpdate_DropAlertIn(DropAlert dropAlert)
        {
            MessageCode = ServerMessageCode.DropAlertIn;
            this.DropAlert = dropAlert;
        }
    }

    public class GameUpdate_DropAlertOut : GameUpdate
    {
        public DropAlert DropAlert;

        public GameUpdate_DropAlertOut(DropAlert dropAlert)
        {
            MessageCode = ServerMessageCode.DropAlertOut;
            this.DropAlert = dropAlert;
        }
    }

    /// <summary>
    /// Kept separate from CrateEnergyUpdate. Both hold only the crate, so the code is what says
    /// which kind of change is meant.
    /// </summary>
    public class GameUpdate_CrateUpdate : GameUpdate
    {
        public Crate Crate;

        public GameUpdate_CrateUpdate(Crate crate)
        {
            MessageCode = ServerMessageCode.CrateUpdate;
            this.Crate = crate;
        }
    }
}
