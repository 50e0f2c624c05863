/*
 * An entity of type DropAlert that carries only a reference to a weapon.
 */
namespace Pellabex.Senso.Model
{
    public class DropAlert : Entity
    {
        public Weapon Weapon;

        public DropAlert(Game game, int id, Weapon weapon) : base(game, id, EntityType.DropAlert)
        {
            this.Weapon = weapon;
        }
    }
}
