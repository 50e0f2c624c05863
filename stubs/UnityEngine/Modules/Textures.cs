// Stand-in for Unity's textures and sprites (Texture, Texture2D, RenderTexture, Sprite): no pixels, only the sizes and values set.
namespace UnityEngine
{
    public class Texture : Object
    {
        [SerializeField]
        private int m_Width;

        [SerializeField]
        private int m_Height;

        public virtual int width
        {
            get => m_Width;
            set => m_Width = value;
        }

        public virtual int height
        {
            get => m_Height;
            set => m_Height = value;
        }
    }

    public class Texture2D : Texture
    {
        // For a texture loaded as an asset.
        private Texture2D()
        {
        }

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        /// <summary>
        /// Takes the size of a PNG or JPEG image; the pixels are not decoded. False, and the size
        /// left as it was, for other data.
        /// </summary>
        public bool LoadImage(byte[] data)
        {
            if (data == null)
            {
                return false;
            }

            // PNG: signature, then the IHDR chunk with width and height big-endian at bytes 16 and 20.
            if (data.Length >= 24 && data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
            {
                width = ReadBigEndian(data, 16, 4);
                height = ReadBigEndian(data, 20, 4);
                return true;
            }

            // JPEG: walks the segments to the start-of-frame, which holds height then width.
            if (data.Length >= 4 && data[0] == 0xFF && data[1] == 0xD8)
            {
                var i = 2;
                while (i + 9 < data.Length && data[i] == 0xFF)
                {
                    var marker = data[i + 1];
                    if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                    {
                        height = ReadBigEndian(data, i + 5, 2);
                        width = ReadBigEndian(data, i + 7, 2);
                        return true;
                    }

                    i += 2 + ReadBigEndian(data, i + 2, 2);
                }
            }

            return false;
        }

        private static int ReadBigEndian(byte[] data, int offset, int count)
        {
            var value = 0;
            for (var i = 0; i < count; i++)
            {
                value = (value << 8) | data[offset + i];
            }

            return value;
        }
    }

    public enum RenderTextureFormat
    {
        ARGB32 = 0
    }

    public struct RenderTextureDescriptor
    {
        public RenderTextureDescriptor(int width, int height, RenderTextureFormat colorFormat, int depthBufferBits)
        {
            this.width = width;
            this.height = height;
            this.colorFormat = colorFormat;
            this.depthBufferBits = depthBufferBits;
            msaaSamples = 1;
            useMipMap = false;
            autoGenerateMips = true;
        }

        public int width { get; set; }

        public int height { get; set; }

        public RenderTextureFormat colorFormat { get; set; }

        public int depthBufferBits { get; set; }

        public int msaaSamples { get; set; }

        public bool useMipMap { get; set; }

        public bool autoGenerateMips { get; set; }
    }

    public class RenderTexture : Texture
    {
        // For a render texture loaded as an asset.
        private RenderTexture()
        {
        }

        public RenderTexture(RenderTextureDescriptor desc)
        {
            width = desc.width;
            height = desc.height;
            antiAliasing = desc.msaaSamples;
        }

        public int antiAliasing { get; set; }

        /// <summary>There is no GPU memory to free.</summary>
        public void Release()
        {
        }
    }

    public class Sprite : Object
    {
        [SerializeField]
        private Rect m_Rect;

        public Rect rect => m_Rect;

        public Rect textureRect => m_Rect;

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite {m_Rect = rect};
        }
    }
}
