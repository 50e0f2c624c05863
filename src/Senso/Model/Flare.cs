using Pellabex.Senso.Math;

namespace Pellabex.Senso.Model
{
	/// <summary>
	/// Class that represents a flare
	/// </summary>
	public class Flare : Item
	{
		public Flare(Game game, int id) : base(game, id, ItemType.Flare, string.Empty)
		{
            // Flares fall under a stronger gravity than the item default.
            gravity = -0.9f;
        }	
	}
}
