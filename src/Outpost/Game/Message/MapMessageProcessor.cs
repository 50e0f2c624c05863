/*
 * Applies tile destroy and regenerate messages to the model using raw coordinates, and to the view
 * using the controller's mirrored coordinates. Destroyed tiles are collected between StartBatch
 * and EndBatch so the view gets them in a single call, while regenerated tiles are drawn at once.
 */
namespace Pellabex.Outpost.Game.Message
{
	using System.Collections.Generic;
	using System.IO;
	using Pellabex.Outpost.Game.View;
	using Pellabex.Outpost.Game.View.UI;
	using Pellabex.Senso.Model;

	public class MapMessageProcessor
	{
		public MapMessageProcessor()
		{
		}

		#region Message Processing
		/// <summary>
		/// Flat list of mirrored x and z pairs, shared across calls and reset by StartBatch.
		/// </summary>
		private static List<int> coordinates = new List<int>();

		public static void StartBatch()
		{
			coordinates.Clear();
		}

		public static void EndBatch(GameView gameView)
		{
			if (coordinates.Count > 0)
			{
				// The tile count is half the list length; for example three destroyed tiles give
				// six ints and a count of 3. An empty batch makes no view call.
				gameView.DestroyTile(coordinates.Count / 2, coordinates.ToArray());
			}
		}

		public static void ProcessTileDestroyedMessage(BinaryReader binaryReader, GameController gameController, Pellabex.Senso.Model.Game game, GameView gameView, GameUIView gameUIView)
		{
			int x = binaryReader.ReadInt32();
			int z = binaryReader.ReadInt32();

			coordinates.Add(gameController.ProcessMirrorCoordinateX(x));
			coordinates.Add(gameController.ProcessMirrorCoordinateZ(z));

			// The model uses the unmirrored coordinates and changes at once, while the view waits
			// for EndBatch.
			game.DestroyTile(x, z);
		}

		public static void ProcessTileRegeneratedMessage(BinaryReader binaryReader, GameController gameController, Pellabex.Senso.Model.Game game, GameView gameView, GameUIView gameUIView)
		{
			int x = binaryReader.ReadInt32();
			int z = binaryReader.ReadInt32();

			game.RegenerateTile(x, z);
			gameView.RegenerateTile(gameController.ProcessMirrorCoordinateX(x), gameController.ProcessMirrorCoordinateZ(z));
		}
		#endregion
	}
}
