/*
 * Holds the tile map and answers questions about it: tile lookup with a solid border outside the
 * grid, spawn and supply-drop points picked at random inside configured shapes, and a
 * nearest-walkable search. SetMap groups spawn areas by team, shares team 255 areas with every
 * team, and can shuffle the team lists. DestroyTile clears breakable tiles and queues those that
 * regenerate. Each Update call counts their timers down and returns the due ones, and the caller
 * restores each through RegenerateTile, which writes the saved tile back and drops it from the
 * queue. Every tile change raises TileUpdated.
 */
using System;
using System.Collections.Generic;

using Pellabex.Senso.Utils;
using Pellabex.Senso.Physics;
using Pellabex.Senso.Math;

using Point = Pellabex.Senso.Math.Point;

namespace Pellabex.Senso.Model
{
	public class DestroyingTile
	{
		public Tile Tile;
		public int X;
		public int Z;

		public DestroyingTile(Tile tile, int x, int z)
		{
			Tile = tile;
			X = x;
			Z = z;
		}
	}

	public class RegeneratingTile
	{
		public Tile Tile;
		public int X;
		public int Z;
		public int Counter;

		public RegeneratingTile(Tile tile, int x, int z, int counter)
		{
			Tile = tile;
			X = x;
			Z = z;
			Counter = counter;
		}
	}

	public class World
	{
		public delegate void TileUpdatedEventHandler (World world, int x, int z, Tile tile);
		public event TileUpdatedEventHandler TileUpdated;
			
		private Map map;
		public string MapName;

		/// <summary>
		/// Stands in for every cell outside the grid. Because it is not walkable and has height 1,
		/// the map edges behave as walls.
		/// </summary>
		private Tile borderTile;

		/// <summary>
		/// Paired by index with walkableSearchZ, these offsets list the 49 cells of a 7x7 square:
		/// the centre first, then each ring outward to distance 3.
		/// </summary>
		private int[] walkableSearchX = new int[] { 0, 1, 1, 0, -1, -1, -1, 0, 1, 2, 2, 2, 1, 0, -1, -2, -2, -2, -2, -2, -1, 0, 1, 2, 2,
			3, 3, 3, 3, 2, 1, 0, -1, -2, -3, -3, -3, -3, -3, -3, -3, -2, -1, 0, 1, 2, 3, 3, 3 };

		private int[] walkableSearchZ = new int[] { 0, 0, 1, 1, 1, 0, -1, -1, -1, 0, 1, 2, 2, 2, 2, 2, 1, 0, -1, -2, -2, -2, -2, -2, -1, 0,
			1, 2, 3, 3, 3, 3, 3, 3, 3, 2, 1, 0, -1, -2, -3, -3, -3, -3, -3, -3, -3, -2, -1 };
			
		private int teamCount;

		private Dictionary<int, List<SpawnArea>> spawnAreas;

		private int tileRegeneration;
		private List<RegeneratingTile> regeneratingTiles;

		public World (string mapName, Map map, int teamCount, bool randomizeSpawnAreas, int tileRegeneration)
		{
			this.teamCount = teamCount;

			this.tileRegeneration = tileRegeneration;

			this.MapName = mapName;
			this.borderTile = new Tile ()
			{
				Walkable = false,
				Cover = false,
				Breakable = false,
				Regeneration = 0,
				Height = 1
			};

			this.SetMap (map, randomizeSpawnAreas);

			this.regeneratingTiles = new List<RegeneratingTile> ();
		}

		public Map GetMap()
		{
			return this.map;
		}

		public void SetMap(Map map, bool randomizeSpawnAreas = false)
		{
			this.map = map;

			this.spawnAreas = new Dictionary<int, List<SpawnArea>>();
			// Key 255 holds areas open to any team. Those areas are also copied into every team's
			// own list below.
			this.spawnAreas[255] = new List<SpawnArea> ();
			for (int t = 0; t < this.teamCount; t++) {
				this.spawnAreas [t] = new List<SpawnArea> ();
			}
			for (int i = 0; i < this.map.SpawnAreas.Length; i++) {
				SpawnArea sa = this.map.SpawnAreas [i];
				// Areas for team indices outside 0..teamCount-1, other than 255, still get a list
				// of their own.
				if (!this.spawnAreas.ContainsKey (sa.TeamIndex)) {
					this.spawnAreas [sa.TeamIndex] = new List<SpawnArea> ();
				}
				this.spawnAreas [sa.TeamIndex].Add (sa);

				// Append to all
				if (sa.TeamIndex == 255) {
					for (int j = 0; j < this.teamCount; j++) {
						this.spawnAreas [j].Add (sa);
					}
				}
			}

			if (randomizeSpawnAreas) {
				// Each pass swaps two random team lists, possibly the same one. Only indices
				// 0..teamCount-1 take part, since the upper bound is exclusive.
				for (int i = 0; i < this.teamCount; i++) {
					int i1 = RandomUtils.GetRandom (0, this.teamCount);
					int i2 = RandomUtils.GetRandom (0, this.teamCount);
					List<SpawnArea> temp = this.spawnAreas [i1];
					this.spawnAreas [i1] = this.spawnAreas [i2];
					this.spawnAreas [i2] = temp;
				}
			}
		}

		public void DestroyTile(int x, int z, int serverUpdateFrequency)
		{
			// Coordinates off the grid are ignored, and so are tiles that are not breakable.
			if (x < 0 || x >= this.map.Width || z < 0 || z >= this.map.Height) {
				return;
			}
			Tile tile = this.map.Tiles[x, z];

			if (tile.Breakable) {
				this.map.Tiles [x, z].Walkable = true;
				this.map.Tiles [x, z].Cover = false;
				this.map.Tiles [x, z].Breakable = false;
				this.map.Tiles [x, z].Height = 0;

				if (tile.Regeneration > 0) {
					// The timer is in Update calls: Regeneration 5 at 10 updates per second with
					// tileRegeneration 2 gives 100 calls.
					this.regeneratingTiles.Add (new RegeneratingTile (tile, x, z, tile.Regeneration * serverUpdateFrequency * this.tileRegeneration));
				}

				if (this.TileUpdated != null) {
					this.TileUpdated (this, x, z, this.map.Tiles [x, z]);
				}
			}
		}

		public void SetTile(int x, int z, Tile tile)
		{
			this.map.Tiles [x, z] = tile;
			if (this.TileUpdated != null) {
				this.TileUpdated (this, x, z, tile);
			}
		}

		public Tile GetTile(int x, int z)
		{
			if (x < 0 || x >= this.map.Width || z < 0 || z >= this.map.Height) {
				// Any off-grid query gets the shared border tile instead of throwing.
				return borderTile;
			}
			return this.map.Tiles[x, z];
		}

		public int Width {
			get {
				// Both dimensions read 0 until a map is set.
				if (this.map != null) {
					return this.map.Width;
				}
				return 0;
			}
		}

		public int Height {
			get {
				if (this.map != null) {
					return this.map.Height;
				}
				return 0;
			}
		}

		public Point GetSpawnPointForTeam(int teamIndex)
		{
			// Teams with no areas, or an empty list, fall back to a random walkable tile.
			if (!this.spawnAreas.ContainsKey(teamIndex)) {
				return this.GetRandomWalkableTile ();
			}

			List<SpawnArea> areas = this.spawnAreas [teamIndex];
			if (areas.Count == 0) {
				return this.GetRandomWalkableTile ();
			}

			SpawnArea area = areas [RandomUtils.GetRandom(0, areas.Count)];

			return this.GetRandomPointInShape (area);
		}
		
		public Point GetRandomWalkableTile()
		{
			Point p = new Point ();
			
			// Tries up to 20 random cells. If none is walkable, it returns the Point from the
			// parameterless constructor.
			int retries = 20;
			bool hasMatch = false;
			
			while (retries > 0 && !hasMatch) {
				retries--;
				int x = RandomUtils.GetRandom (0, this.map.Width);
				int z = RandomUtils.GetRandom (0, this.map.Height);

				if (this.map.Tiles [x, z].Walkable) {
					hasMatch = true;
					
					p.X = x;
					p.Z = z;				
				}
			}		
			
			return p;
		}
		
		public Point GetSupplyDropPoint()
		{
			// With no drop targets, a default Point is returned.
			if (this.map.DropTargets.Length == 0) {
				return new Point();
			}
			
			Shape shape = this.map.DropTargets[RandomUtils.GetRandom (0, this.map.DropTargets.Length)];
			
			return this.GetRandomPointInShape (shape);
		}

		private Point GetRandomPointInShape(Shape shape)
		{
			switch (shape.Type) {
			case Shape.ShapeType.Box:
				Box box = new Box (shape.Position, shape.Size);
				return box.GetRandomInnerPoint ();
			case Shape.ShapeType.Cylinder:
				// The cylinder is built from the shape's Size.X and Size.Y. Unknown shape types
				// fall through to a default Point.
				Cylinder cylinder = new Cylinder (shape.Position, shape.Size.X, shape.Size.Y);
				return cylinder.GetRandomInnerPoint ();
			default:
				return new Point ();
			}
		}

		public void RegenerateTile(RegeneratingTile tile)
		{
			this.SetTile (tile.X, tile.Z, tile.Tile);
			this.regeneratingTiles.Remove (tile);
		}

		public void RegenerateTile(int x, int z)
		{
			RegeneratingTile tile = null;
			// The backward scan overwrites tile on every match, so the entry nearest the list
			// start wins when several share a cell.
			for (int i = this.regeneratingTiles.Count - 1; i >= 0; i--) {
				RegeneratingTile t = this.regeneratingTiles [i];
				if (t.X == x && t.Z == z) {
					tile = t;
				}
			}

			if (tile != null) {
				this.RegenerateTile (tile);
			}
		}

		public RegeneratingTile[] Update()
		{
			List<RegeneratingTile> toRegenerate = new List<RegeneratingTile> ();

			// Due tiles are returned but not removed, so their counters keep falling until
			// RegenerateTile is called for each.
			for (int i = this.regeneratingTiles.Count - 1; i >= 0; i--) {
				RegeneratingTile tile = this.regeneratingTiles [i];
				tile.Counter--;
				if (tile.Counter <= 0) {
					toRegenerate.Add (tile);
				}
			}

			return toRegenerate.ToArray ();
		}

		public Point GetNearestWalkable(Point p, bool waterAllowed = false)
		{
			// Adding 0.5 before Floor rounds to the nearest cell: 2.6 goes to 3 and -0.4 to 0.
			int initialX = (int)System.Math.Floor (p.X + 0.5f);
			int initialZ = (int)System.Math.Floor (p.Z + 0.5f);

			for (int i = 0; i < this.walkableSearchX.Length; i++) {
				int x = initialX + this.walkableSearchX [i];
				int z = initialZ + this.walkableSearchZ [i];

				// Offsets past the edge are clamped onto it, so edge cells can be tested more than
				// once.
				if (x < 0) {
					x = 0;
				}
				if (x > this.Width - 1) {
					x = this.Width - 1;
				}
				if (z < 0) {
					z = 0;
				}
				if (z > this.Height - 1) {
					z = this.Height - 1;
				}

				// With waterAllowed, a tile of height 0 is accepted even when it is not walkable.
				if (this.map.Tiles [x, z].Walkable || (this.map.Tiles [x, z].Height == 0 && waterAllowed)) {
					return new Point(x, p.Y, z);
				}
			}
			// If no cell within three tiles matches, the rounded input cell is returned unchanged.
			return new Point (initialX, p.Y, initialZ);
		}

		public Point[] GetTilesOfType(byte type)
		{
			List<Point> rs = new List<Point> ();
			for (int i = 0; i < this.Width; i++) {
				for (int j = 0; j < this.Height; j++) {
					if (this.map.Tiles [i, j].Type == type) {
						// Results carry the tile indices as X and Z, with Y fixed at 0.
						rs.Add (new Point (i, 0f, j));
					}
				}
			}
			
			return rs.ToArray ();
		}
	}
}
