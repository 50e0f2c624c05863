/*
 * Static handlers for item messages create, remove and update items in the game model. Spawning
 * builds an item by type and then fills it from the rest of the message. Updates refill an
 * existing item, found by uid, from the stream.
 */
namespace Pellabex.Outpost.Game.Message
{
	using System.IO;
	using Pellabex.Outpost.Game.View;
	using Pellabex.Outpost.Game.View.UI;
	using Pellabex.Outpost.Model.Config;
	using Pellabex.Senso.Math;
	using Pellabex.Senso.Model;
	using Pellabex.Senso.Utils;

	public class ItemMessageProcessor
	{
		public ItemMessageProcessor()
		{
		}

		#region Message Processing
		/// <summary>
		/// The uid, type byte and id string are read first. The id is only used for Battery, which
		/// needs a config entry to build the item.
		/// </summary>
		public static void ProcessItemInMessage(BinaryReader binaryReader, GameController gameController, Pellabex.Senso.Model.Game game, GameView gameView, GameUIView gameUIView)
		{
			int itemUid = binaryReader.ReadInt32();
			ItemType itemType = (ItemType)binaryReader.ReadByte();
			string itemId = binaryReader.ReadString();

			Item newItem = null;

			switch (itemType)
			{
				case ItemType.Supply:
					newItem = new Item(game, itemUid, itemType, string.Empty);
					break;
				case ItemType.Battery:
					Pellabex.Senso.Model.Config.CMBattery configBattery = ConfigManager.ConfigModel.GetBatteryById(itemId);
					// An id with no matching battery config leaves newItem null, so nothing is
					// spawned.
					if (configBattery != null)
					{
						newItem = new Battery(game, itemUid, configBattery);
					}
					break;
				case ItemType.Flare:
					newItem = new Flare(game, itemUid);
					break;
			}

			if (newItem != null)
			{
				// The entity fields are read before spawning, so the item enters the game already
				// filled in. The false here marks a new entity, where update messages pass true.
				gameController.ProcessEntityInfo(binaryReader, newItem, false);
				game.Shared_SpawnEntity(newItem, 0.2f, 0.2f);
			}
		}

		public static void ProcessItemOutMessage(BinaryReader binaryReader, GameController gameController, Pellabex.Senso.Model.Game game, GameView gameView, GameUIView gameUIView)
		{
			int itemUid = binaryReader.ReadInt32();
			Point itemPosition = binaryReader.ReadPoint();

			game.Shared_DestroyEntity(itemUid);
		}

		public static void ProcessItemUpdateMessage(BinaryReader binaryReader, GameController gameController, Pellabex.Senso.Model.Game game, GameView gameView, GameUIView gameUIView)
		{
			int itemUid = binaryReader.ReadInt32();

			Item item = game.GetItem(itemUid);

			// Looks up the existing item by uid, then passes true so ProcessEntityInfo treats the
			// fields as an update.
			gameController.ProcessEntityInfo(binaryReader, item, true);
		}
		#endregion
	}
}
