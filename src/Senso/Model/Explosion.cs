/*
 * An entity of type Explosion that holds its explosion settings, the weapon behind it, and a
 * lifetime counted in server updates.
 */
using Pellabex.Senso.Math;
using Pellabex.Senso.Model.Config;

namespace Pellabex.Senso.Model
{
    /// <summary>
    /// Class that represents an explosion 
    /// </summary>
    public class Explosion : Entity
    {
        public CMExplosion CmExplosion;
        public Weapon Weapon;
        public int Duration;
        
        public Explosion(Game game, int id, CMExplosion cMExplosion, Weapon weapon) : base(game, id, EntityType.Explosion)
        {
            CmExplosion = cMExplosion;
            Weapon = weapon;
            // Relies on the base constructor having set game first. The product is truncated, so
            // 0.5 × 30 gives 15 updates.
            Duration = (int)(cMExplosion.Duration * this.game.ServerUpdateFrequency);
        }
    }
}
