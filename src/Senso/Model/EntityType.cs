namespace Pellabex.Senso.Model
{
    /// <summary>
    /// Kind of an entity, fixed by its class; the game keeps each kind in its own collection.
    /// </summary>
    public enum EntityType
    {
        Mercenary,
        Projectile,
        Item,
        Weapon,
        Crate,
        Explosion,
        DropAlert
    }
}
