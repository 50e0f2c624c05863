// Stand-in for Unity's rendering (renderers, meshes, materials, shaders, Graphics, QualitySettings, LightmapSettings, UnityEngine.Rendering): nothing is drawn; values set are kept.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Renderer : Component
    {
        [SerializeField]
        private bool m_Enabled = true;

        [SerializeField]
        private Material m_Material;

        [NonSerialized]
        private bool materialIsInstance;

        public bool enabled
        {
            get => m_Enabled;
            set => m_Enabled = value;
        }

        public Material sharedMaterial
        {
            get => m_Material;
            set
            {
                m_Material = value;
                materialIsInstance = false;
            }
        }

        /// <summary>This renderer's own copy of its material, made on first read (a new material when it has none).</summary>
        public Material material
        {
            get
            {
                if (!materialIsInstance || m_Material == null)
                {
                    // The copy keeps the source's name; Unity adds " (Instance)" to the name of an
                    // instanced material.
                    m_Material = m_Material != null ? new Material(m_Material) : new Material((Shader) null);
                    materialIsInstance = true;
                }

                return m_Material;
            }
            set => sharedMaterial = value;
        }

        /// <summary>The block only changes how the renderer draws; nothing is drawn.</summary>
        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
        [SerializeField]
        private bool m_UpdateWhenOffscreen;

        public bool updateWhenOffscreen
        {
            get => m_UpdateWhenOffscreen;
            set => m_UpdateWhenOffscreen = value;
        }
    }

    public class TrailRenderer : Renderer
    {
        [SerializeField]
        private float m_Time = 5f;

        /// <summary>
        /// Time can only be read here; Unity's TrailRenderer.time can also be set.
        /// </summary>
        public float time => m_Time;

        /// <summary>There are no trail points to remove.</summary>
        public void Clear()
        {
        }
    }

    public class MeshFilter : Component
    {
        [SerializeField]
        private Mesh m_Mesh;

        public Mesh mesh
        {
            get => m_Mesh;
            set => m_Mesh = value;
        }
    }

    public class Mesh : Object
    {
        private Vector3[] vertexArray = new Vector3[0];

        private readonly Vector2[][] uvChannels = new Vector2[8][];

        private List<int[]> subMeshes = new List<int[]> {new int[0]};

        public Vector3[] vertices
        {
            get => (Vector3[]) vertexArray.Clone();
            set => vertexArray = value != null ? (Vector3[]) value.Clone() : new Vector3[0];
        }

        public Vector2[] uv
        {
            get => uvChannels[0] != null ? (Vector2[]) uvChannels[0].Clone() : new Vector2[0];
            set => uvChannels[0] = value != null ? (Vector2[]) value.Clone() : null;
        }

        /// <summary>All submeshes' triangles; setting them makes one submesh.</summary>
        public int[] triangles
        {
            get
            {
                var all = new List<int>();
                foreach (var subMesh in subMeshes)
                {
                    all.AddRange(subMesh);
                }

                return all.ToArray();
            }
            // No index is checked against the vertex count; Unity refuses triangles that point
            // past the vertices and logs an error.
            set => subMeshes = new List<int[]> {value != null ? (int[]) value.Clone() : new int[0]};
        }

        public int subMeshCount
        {
            get => subMeshes.Count;
            set
            {
                while (subMeshes.Count < value)
                {
                    subMeshes.Add(new int[0]);
                }

                if (subMeshes.Count > value)
                {
                    subMeshes.RemoveRange(value, subMeshes.Count - value);
                }
            }
        }

        /// <summary>The box around the vertices.</summary>
        public Bounds bounds
        {
            get
            {
                if (vertexArray.Length == 0)
                {
                    return new Bounds(Vector3.zero, Vector3.zero);
                }

                var min = vertexArray[0];
                var max = vertexArray[0];
                foreach (var v in vertexArray)
                {
                    min = new Vector3(Math.Min(min.x, v.x), Math.Min(min.y, v.y), Math.Min(min.z, v.z));
                    max = new Vector3(Math.Max(max.x, v.x), Math.Max(max.y, v.y), Math.Max(max.z, v.z));
                }

                return new Bounds((min + max) * 0.5f, max - min);
            }
        }

        public void Clear()
        {
            vertexArray = new Vector3[0];
            Array.Clear(uvChannels, 0, uvChannels.Length);
            subMeshes = new List<int[]> {new int[0]};
        }

        /// <summary>Only a hint for the GPU upload; nothing to do.</summary>
        public void MarkDynamic()
        {
        }

        public void SetVertices(List<Vector3> inVertices)
        {
            vertexArray = inVertices.ToArray();
        }

        public void SetUVs(int channel, List<Vector2> uvs)
        {
            uvChannels[channel] = uvs.ToArray();
        }

        public void SetTriangles(List<int> triangles, int submesh)
        {
            // A submesh index past the end grows the list here; Unity refuses it with an error, so
            // subMeshCount must be set first there.
            if (submesh >= subMeshes.Count)
            {
                subMeshCount = submesh + 1;
            }

            subMeshes[submesh] = triangles.ToArray();
        }
    }

    public class Shader : Object
    {
        private static readonly Dictionary<string, int> propertyIds = new Dictionary<string, int>();

        private static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();

        /// <summary>Every shader is there: the one of that name, made on first use.</summary>
        public static Shader Find(string name)
        {
            // Unity returns null for a name it has no shader for; here a new empty Shader of that
            // name is made and kept.
            if (!shaders.TryGetValue(name, out var shader) || shader == null)
            {
                shader = new Shader {name = name};
                shaders[name] = shader;
            }

            return shader;
        }

        /// <summary>The same number for the same name, for as long as the program runs.</summary>
        public static int PropertyToID(string name)
        {
            lock (propertyIds)
            {
                if (!propertyIds.TryGetValue(name, out var id))
                {
                    id = propertyIds.Count + 1;
                    propertyIds[name] = id;
                }

                return id;
            }
        }

        /// <summary>Global colours set by id, kept as the shaders would read them.</summary>
        private static readonly Dictionary<int, Color> globalColors = new Dictionary<int, Color>();

        // The other global shader values only change what is drawn; nothing is.

        public static void EnableKeyword(string keyword)
        {
        }

        public static void DisableKeyword(string keyword)
        {
        }

        public static void SetGlobalColor(int nameID, Color value)
        {
            globalColors[nameID] = value;
        }

        /// <summary>
        /// This overload keeps nothing, unlike the one taking an id; in Unity both overloads set
        /// the same global colour.
        /// </summary>
        public static void SetGlobalColor(string name, Color value)
        {
        }

        public static void SetGlobalFloat(string name, float value)
        {
        }

        public static void SetGlobalTexture(string name, Texture value)
        {
        }

        public static void SetGlobalVector(string name, Vector4 value)
        {
        }
    }

    public class Material : Object
    {
        private readonly Dictionary<int, float> floats = new Dictionary<int, float>();

        private readonly Dictionary<int, Vector4> vectors = new Dictionary<int, Vector4>();

        private readonly Dictionary<int, Texture> textures = new Dictionary<int, Texture>();

        private readonly Dictionary<int, Vector2> textureOffsets = new Dictionary<int, Vector2>();

        private readonly HashSet<string> keywords = new HashSet<string>();

        // For a material loaded as an asset.
        private Material()
        {
        }

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        /// <summary>A copy of the source's shader and values.</summary>
        public Material(Material source)
        {
            if (source == null)
            {
                return;
            }

            name = source.name;
            shader = source.shader;
            enableInstancing = source.enableInstancing;
            floats = new Dictionary<int, float>(source.floats);
            vectors = new Dictionary<int, Vector4>(source.vectors);
            textures = new Dictionary<int, Texture>(source.textures);
            textureOffsets = new Dictionary<int, Vector2>(source.textureOffsets);
            keywords = new HashSet<string>(source.keywords);
        }

        public Shader shader { get; set; }

        public bool enableInstancing { get; set; }

        public void EnableKeyword(string keyword)
        {
            keywords.Add(keyword);
        }

        public void SetFloat(int nameID, float value)
        {
            floats[nameID] = value;
        }

        public void SetFloat(string name, float value)
        {
            SetFloat(Shader.PropertyToID(name), value);
        }

        public Vector4 GetVector(int nameID)
        {
            return vectors.TryGetValue(nameID, out var value) ? value : default(Vector4);
        }

        public void SetTexture(int nameID, Texture value)
        {
            textures[nameID] = value;
        }

        public Vector2 GetTextureOffset(int nameID)
        {
            return textureOffsets.TryGetValue(nameID, out var value) ? value : default(Vector2);
        }

        public void SetTextureOffset(int nameID, Vector2 value)
        {
            textureOffsets[nameID] = value;
        }

        public void SetTextureOffset(string name, Vector2 value)
        {
            SetTextureOffset(Shader.PropertyToID(name), value);
        }
    }

    public class MaterialPropertyBlock
    {
        private readonly Dictionary<int, float> floats = new Dictionary<int, float>();

        private readonly Dictionary<int, Vector4> vectors = new Dictionary<int, Vector4>();

        public void SetFloat(int nameID, float value)
        {
            floats[nameID] = value;
        }

        public Vector4 GetVector(int nameID)
        {
            return vectors.TryGetValue(nameID, out var value) ? value : default(Vector4);
        }

        public void SetVector(int nameID, Vector4 value)
        {
            vectors[nameID] = value;
        }
    }

    public class ShaderVariantCollection : Object
    {
        /// <summary>There are no shaders to compile.</summary>
        public void WarmUp()
        {
        }
    }

    public static class Graphics
    {
        public static GraphicsTier activeTier { get; set; } = GraphicsTier.Tier3;

        /// <summary>Nothing is drawn.</summary>
        public static void DrawMesh(Mesh mesh, Vector3 position, Quaternion rotation, Material material, int layer)
        {
        }

        /// <summary>Nothing is drawn.</summary>
        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer)
        {
        }
    }

    public static class QualitySettings
    {
        public static int antiAliasing { get; set; }

        public static int vSyncCount { get; set; } = 1;
    }

    public sealed class LightmapData
    {
        public Texture2D lightmapColor { get; set; }
    }

    public static class LightmapSettings
    {
        public static LightmapData[] lightmaps { get; set; } = new LightmapData[0];
    }
}

namespace UnityEngine.Rendering
{
    public enum GraphicsTier
    {
        /// <summary>
        /// Only Tier3 is declared; Unity also has Tier1 and Tier2, with values 0 and 1.
        /// </summary>
        Tier3 = 2
    }

    public enum CompareFunction
    {
        NotEqual = 6
    }
}
