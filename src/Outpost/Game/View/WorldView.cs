/*
 * Turns team visibility into fog over cover tiles by telling the scene's RuntimeTileManager which
 * tiles to draw transparent or opaque. The manager is found lazily and found again whenever its
 * map texture width no longer matches the world width. UpdatePlayerVisiblity rebuilds the local
 * team's visibility from living teammates, paints the cover tiles in the camera's visible area,
 * and then forces revealed living mercenaries on cover to be transparent.
 * UpdateObserverAndGhostVisibility makes every cover tile in view transparent. All drawing
 * coordinates pass through GameController's mirror functions.
 */
using Pellabex.Outpost.Game.Camera;
using Pellabex.Outpost.Game.View.UI;
using Pellabex.Outpost.Levels;
using Pellabex.Senso.Model;
using UnityEngine;

namespace Pellabex.Outpost.Game.View
{
    public class WorldView
    {
        private readonly Senso.Model.Game game;
        private readonly World world;

        private RuntimeTileManager runtimeTileManager;

        public WorldView(Senso.Model.Game game)
        {
            this.game = game;
            world = game.World;
        }

        public void UpdatePlayerVisiblity()
        {
            if (runtimeTileManager == null)
            {
                runtimeTileManager = Object.FindObjectOfType<RuntimeTileManager>();
            }

            // A width mismatch means the cached manager belongs to a different map, so it is
            // looked up again.
            if (runtimeTileManager != null && runtimeTileManager.MapTexture.width != world.Width)
            {
                runtimeTileManager = Object.FindObjectOfType<RuntimeTileManager>();
            }
            
            var localMercenaryTeamIndex = GameController.Instance.UserTeamIndex;

            var localPlayerTeam = game.GetTeam(localMercenaryTeamIndex);

            // With no local team this pass is skipped, but the revealed-mercenary pass below still
            // runs.
            if (localPlayerTeam != null)
            {
                localPlayerTeam.ResetVisibility();

                foreach (var mercenary in game.Mercenaries.Values)
                {
                    if (mercenary.TeamIndex != localMercenaryTeamIndex || !mercenary.Alive) continue;

                    // The visible area is repainted once per living teammate, each time after that
                    // teammate's visibility is applied. The last paint reflects every teammate.
                    localPlayerTeam.ApplyMercenaryVisibility(mercenary);

                    // maxX and maxZ are exclusive upper bounds.
                    var bounds = GameCamera.Instance.VisibleTileArea;
                    // Both bounds are rounded up. For xMin 3.2 and xMax 10.0 this gives x from 4
                    // to 9. The observer method truncates instead and covers 3 to 9.
                    int minX = Mathf.CeilToInt(bounds.xMin);
                    int maxX = Mathf.CeilToInt(bounds.xMax);
                    int minZ = Mathf.CeilToInt(bounds.yMin);
                    int maxZ = Mathf.CeilToInt(bounds.yMax);
                    
                    for (var x = minX; x < maxX; ++ x)
                    {
                        for (var z = minZ; z < maxZ; ++ z)
                        {
                            // Here the world tile and its visibility are read at the unmirrored x
                            // and z; only the drawing coordinates are mirrored.
                            var tile = world.GetTile(x, z);

                            if (!tile.Cover)
                            {
                                continue;
                            }

                            var finalX = x;
                            var finalZ = z;

                            finalX = GameController.Instance.ProcessMirrorCoordinateX(finalX);
                            finalZ = GameController.Instance.ProcessMirrorCoordinateZ(finalZ);
                            
                            var visibility = localPlayerTeam.IsTileVisible(x, z);

                            if (visibility)
                            {
                                runtimeTileManager.SetTileTransparent(finalX, finalZ, false);
                            }
                            else
                            {
                                runtimeTileManager.SetTileOpaque(finalX, finalZ);
                            }
                        }
                    }
                }
            }

            foreach (var mercenary in game.Mercenaries.Values)
            {
                // Skips mercenaries that are hidden, dead or not standing on a cover tile.
                if (!mercenary.Revealed || !mercenary.Alive || !world.GetTile(mercenary.TileX, mercenary.TileZ).Cover) continue;

                var x = mercenary.TileX;
                var z = mercenary.TileZ;

                x = GameController.Instance.ProcessMirrorCoordinateX(x);
                z = GameController.Instance.ProcessMirrorCoordinateZ(z);
                
                runtimeTileManager.SetTileTransparent(x, z, false);
            }
        }

        public void UpdateObserverAndGhostVisibility()
        {
            if (runtimeTileManager == null)
            {
                runtimeTileManager = Object.FindObjectOfType<RuntimeTileManager>();
            }

            if (runtimeTileManager != null && runtimeTileManager.MapTexture.width != world.Width)
            {
                runtimeTileManager = Object.FindObjectOfType<RuntimeTileManager>();
            }
            
            var bounds = GameCamera.Instance.VisibleTileArea;
            // The cast truncates toward zero, and the loops compare against the float maxima. In
            // this method the mirrored coordinates are used both to read the tile and to draw it.
            int minX = (int)bounds.xMin;
            int minZ = (int)bounds.yMin;

            for (var x = minX; x < bounds.xMax; ++x)
            {
                for (var z = minZ; z < bounds.yMax; ++z)
                {
                    var finalX = x;
                    var finalZ = z;
                    
                    finalX = GameController.Instance.ProcessMirrorCoordinateX(finalX);
                    finalZ = GameController.Instance.ProcessMirrorCoordinateZ(finalZ);
                    
                    var tile = world.GetTile(finalX, finalZ);

                    if (tile.Cover)
                    {
                        runtimeTileManager.SetTileTransparent(finalX, finalZ, true);
                    }
                }
            }
        }

        public void DestroyTiles(int count, int[] coords)
        {
            // One of the Update methods must have run first, because runtimeTileManager is only
            // located there. The arguments are passed on in the manager's order, coordinates
            // before count.
            runtimeTileManager.DestroyTilesAt(coords, count);
        }

        public void RegenerateTile(int x, int z)
        {
            runtimeTileManager.RegenerateTileAt(x, z);
        }
    }
}
