/*
 * Serves the aiming reticle: SetFireState tints it through a global shader colour, and Raycast
 * finds which blocking tile a horizontal aim segment meets first. Raycast flips the ray into the
 * mirrored frame when the game is mirrored, then bounds the segment with an axis-aligned rectangle
 * on the XZ plane. It tests every non-walkable tile in that rectangle as a box. The closest hit by
 * segment position wins, and its tile coordinates are mirrored back for the caller.
 */
using System;
using Pellabex.Parzival.Math;
using Pellabex.Outpost.Graphics;
using Pellabex.Senso.Math;
using Pellabex.Senso.Model;
using Pellabex.Senso.Physics;
using UnityEngine;
using Math = System.Math;

namespace Pellabex.Outpost.Game.View
{
    public static class ReticleUtils
    {
        /// <summary>
        /// Half-transparent white when firing is allowed, half-transparent red when it is not.
        /// </summary>
        private static readonly Color fireEnabledColor = new Color(1f, 1f, 1f, 0.5f);
        private static readonly Color fireDisabledColor = new Color(1f, 0f, 0f, 0.5f);

        public static void SetFireState(bool canFire)
        {
            Shader.SetGlobalColor(ShaderProperties.ReticleColor, canFire ? fireEnabledColor : fireDisabledColor);
        }

        private static World world;

        /// <summary>
        /// Find the first collision between the given ray and the world
        /// </summary>
        /// <param name="ray">The ray to cast</param>
        /// <param name="hit">Returns the closest collision point found</param>
        /// <returns>True if hit, false if missed</returns>
        public static bool Raycast(Ray ray, out CollisionPoint hit, float range)
        {
            world = GameController.Instance.Game.World;

            Vector3 rayDirection = ray.direction;
            if (GameController.Instance.IsMirrored)
            {
                rayDirection *= -1;
            }

            Vector3 rayOrigin = GameController.Instance.ProcessMirrorCoordinates(ray.origin);

            // Unity's Ray normalises its direction, so range is a distance in world units; only
            // the x and z parts are used below.
            var entryTest = rayDirection * range;

            float minX;
            float maxX;
            if (entryTest.x > 0)
            {
                minX = rayOrigin.x;
                maxX = rayOrigin.x + entryTest.x;
            }
            else
            {
                minX = rayOrigin.x + entryTest.x;
                maxX = rayOrigin.x;
            }

            float minY;
            float maxY;
            // The grid's y axis is the world z axis.
            if (entryTest.z > 0)
            {
                maxY = rayOrigin.z + entryTest.z;
                minY = rayOrigin.z;
            }
            else
            {
                maxY = rayOrigin.z;
                minY = rayOrigin.z + entryTest.z;
            }

            // Figure out if a tile has been hit first
            // Brute force the search area with a square area based on the range
            int minTileX = UnityEngine.Mathf.FloorToInt(minX + .5f);
            // Adding 0.5 before flooring rounds to the nearest tile, because tile n spans n - 0.5
            // to n + 0.5; for example, 2.4 maps to tile 2 and 2.6 to tile 3.
            int maxTileX = UnityEngine.Mathf.FloorToInt(maxX + .5f);
            int minTileY = UnityEngine.Mathf.FloorToInt(minY + .5f);
            int maxTileY = UnityEngine.Mathf.FloorToInt(maxY + .5f);

            // Starts at SegmentPosition 2, so only a collision result below that counts as a hit.
            hit = new CollisionPoint()
            {
                Side = CollisionSide.None,
                SegmentPosition = 2
            };

            var hitFound = false;

            // Both ends sit at height 0.5, so the test ignores the ray's vertical direction.
            Point startPoint = new Point(rayOrigin.x, 0.5f, rayOrigin.z);
            var endRaw = rayOrigin + (rayDirection * range);
            Point endingPoint = new Point(endRaw.x, 0.5f, endRaw.z);

            for (var x = minTileX; x <= maxTileX; x++)
            {
                for (var y = minTileY; y <= maxTileY; y++)
                {
                    int tileX = x;
                    int tileY = y;

                    Tile tile = world.GetTile(tileX, tileY);

                    if (!tile.Walkable)
                    {
                        Box b = new Box(tileX - .5f, tileY + .5f, tileX + .5f, tileY - .5f, tile.Height / 16.0f, 0);

                        var result = Collisions.SegmentBoxCollision(startPoint, endingPoint, b);

                        //Find closet tile that was hit
                        if (result.SegmentPosition < hit.SegmentPosition)
                        {
                            hit = result;
                            // The hit tile coordinates are converted back out of the mirrored
                            // frame.
                            hit.TileX = GameController.Instance.ProcessMirrorCoordinateX(tileX);
                            hit.TileZ = GameController.Instance.ProcessMirrorCoordinateZ(tileY);
                            hitFound = true;
                        }
                    }
                }
            }

            return hitFound;
        }
    }
}
