using Pellabex.Senso.Model.Config;

namespace Pellabex.Senso.Model
{
    /// <summary>
    /// An energy item; its config gives the bonuses a mercenary gains on picking it up.
    /// </summary>
    public class Battery : Item
    {
        public CMBattery CmBattery;

        public Battery(Game game, int id, CMBattery cmBattery) : base(game, id, ItemType.Battery, cmBattery.Id)
        {
            CmBattery = cmBattery;
        }
    }
}
