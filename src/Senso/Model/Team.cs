/*
 * Tracks which cover tiles one team can see. ResetVisibility sizes or clears a per-tile matrix,
 * ApplyMercenaryVisibility marks tiles around a mercenary from Game.TileArea offset lists, and
 * IsTileVisible treats tiles without cover as always visible. The matrix starts at 0 by 0, so a
 * reset must come before any apply.
 */
using System;
using System.Collections.Generic;
using Pellabex.Senso.Math;
using Pellabex.Senso.Model.Config;
using Pellabex.Senso.Physics;

namespace Pellabex.Senso.Model
{
	public class Team
	{
		private Game game;

		private bool[,] VisibilityMatrix;

		public List<Mercenary> revealedMercenaries;

		public int AliveMembers;
		public int GameRank;

		public Team(Game game, CMWeapon cmWeapon, int aliveMembers) 
		{
			this.game = game;
            this.revealedMercenaries = new List<Mercenary>();

			this.AliveMembers = aliveMembers;
			this.GameRank = 0;
			this.VisibilityMatrix = new bool[0, 0];
		}

		/// <summary>
		/// Checks wheater this team has visibility over the specified point
		/// </summary>
		public bool IsTileVisible(int x, int z)
		{
            if (!this.game.World.GetTile(x, z).Cover)
            {
                return true;
            }

			// Coordinates outside the matrix, including every coordinate before the first reset,
			// count as visible.
			if (VisibilityMatrix == null || x < 0 || x > VisibilityMatrix.GetUpperBound(0) ||
				z < 0 || z > VisibilityMatrix.GetUpperBound(1)) return true;

			return VisibilityMatrix[x, z];
		}

		public void ResetVisibility()
		{
			// Reallocates only when the world's tile count differs. A new array is already all
			// false, so it returns without clearing.
			if (this.VisibilityMatrix.Length != this.game.World.Height * this.game.World.Width)
			{
				this.VisibilityMatrix = new bool[this.game.World.Width, this.game.World.Height];
				return;
			}

			Array.Clear(this.VisibilityMatrix, 0, this.VisibilityMatrix.Length);
		}

		public void ApplyMercenaryVisibility(Mercenary mercenary)
		{
			if (mercenary == null) return;

			// CoverVisibility selects a TileArea entry and is clamped to the valid indices. The
			// entry holds x, z offset pairs, so i steps by 2, and offsets that fall outside the
			// world are clamped onto the nearest edge tile, marking that tile visible.
			var maxTileArea = Game.TileArea.Length - 1;
			var radiusIndex = mercenary.CmClass.CoverVisibility;
			if (radiusIndex<0) radiusIndex = 0;
			if (radiusIndex>maxTileArea) radiusIndex = maxTileArea;

			var tilePointList = Game.TileArea[radiusIndex];
			var x = mercenary.TileX;
			var z = mercenary.TileZ;

			for (var i = 0; i < tilePointList.Length; i += 2)
			{
				var px = x + tilePointList[i];
				var pz = z + tilePointList[i + 1];

				if (px < 0) px = 0;
				if (px > this.game.World.Width-1) px = this.game.World.Width-1;
				if (pz < 0) pz = 0;
				if (pz > this.game.World.Height-1) pz = this.game.World.Height-1;

				this.VisibilityMatrix[px, pz] = true;
			}
		}
	}
}
