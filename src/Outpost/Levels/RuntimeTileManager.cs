using System.Collections.Generic;
using UnityEngine;

namespace Pellabex.Outpost.Levels
{
    /// <summary>
    /// Size of the tile grid a RuntimeTileManager holds.
    /// </summary>
    public class RuntimeTileLogic
    {
        public int Width;
        public int Height;

        public RuntimeTileLogic(int width, int height)
        {
            Width = width;
            Height = height;
        }
    }

    /// <summary>
    /// Lives in a level scene and holds the scene objects of the map's tiles, each found by the
    /// tile its position falls in (x, z rounded). Cover tiles fade through their Cover component;
    /// destroyed tiles are switched off until they regenerate. Coordinates are the view's
    /// (already mirrored) ones.
    /// </summary>
    public class RuntimeTileManager : MonoBehaviour
    {
        [SerializeField] private int width;
        [SerializeField] private int height;

        /// <summary>
        /// One pixel per tile; its width tells WorldView which map this manager belongs to.
        /// </summary>
        [SerializeField] private Texture mapTexture;

        private readonly Dictionary<int, GameObject> tileGameObjects = new Dictionary<int, GameObject>();
        private readonly Dictionary<int, Cover> covers = new Dictionary<int, Cover>();

        public RuntimeTileLogic Logic { get; private set; }

        public Texture MapTexture => mapTexture;

        private void Awake()
        {
            Logic = new RuntimeTileLogic(width, height);

            foreach (Transform child in transform)
            {
                int key = Key(Mathf.RoundToInt(child.position.x), Mathf.RoundToInt(child.position.z));
                tileGameObjects[key] = child.gameObject;

                Cover cover = child.GetComponent<Cover>();
                if (cover != null)
                {
                    covers[key] = cover;
                }
            }
        }

        private int Key(int x, int z)
        {
            return z * width + x;
        }

        /// <summary>
        /// Tiles already see-through are left as they are, so a fade is not restarted every frame.
        /// </summary>
        public void SetTileTransparent(int x, int z, bool force)
        {
            if (covers.TryGetValue(Key(x, z), out Cover cover) && !cover.IsTransparent)
            {
                cover.SetTransparent(force);
            }
        }

        public void SetTileOpaque(int x, int z)
        {
            if (covers.TryGetValue(Key(x, z), out Cover cover) && cover.IsTransparent)
            {
                cover.SetOpaque();
            }
        }

        /// <summary>
        /// coords holds count (x, z) pairs.
        /// </summary>
        public void DestroyTilesAt(int[] coords, int count)
        {
            for (int i = 0; i < count; i++)
            {
                if (tileGameObjects.TryGetValue(Key(coords[i * 2], coords[i * 2 + 1]), out GameObject tile))
                {
                    tile.SetActive(false);
                }
            }
        }

        public void RegenerateTileAt(int x, int z)
        {
            if (tileGameObjects.TryGetValue(Key(x, z), out GameObject tile))
            {
                tile.SetActive(true);
            }
        }
    }
}
