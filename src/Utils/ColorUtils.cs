/*
 * Colour helpers: build a Color from a float array, set an Image's alpha in place, parse a hex
 * string and write a Color as hex.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Pellabex.Utils
{
    public static class ColorUtils
    {
        /// <summary>
        /// The array needs at least three entries. Only a length of exactly 4 supplies alpha, so
        /// {1, 0, 0} gives opaque red and five entries fall back to defaultAlpha.
        /// </summary>
        public static Color FromArray(float[] input, float defaultAlpha = 1.0f)
        {
            var color = new Color();
            
            color.r = input[0];
            color.g = input[1];
            color.b = input[2];
            
            if (input.Length == 4)
            {
                color.a = input[3];
            }
            else
            {
                color.a = defaultAlpha;
            }

            return color;
        }

        public static void SetImageTransparency(this Image targetImage, float transparency)
        {
            // A null image is ignored.
            if (targetImage == null)
            {
                return;
            }
            
            var color = targetImage.color;
            color.a = transparency;
            targetImage.color = color;
        }

        public static Color HexToColor(string hex)
        {
            // Every "0x" and "#" is removed, wherever it appears. "#FF8000" gives r=255, g=128,
            // b=0, a=255. Fewer than six characters makes Substring throw, and non-hex digits make
            // byte.Parse throw.
            hex = hex.Replace ("0x", string.Empty);
            hex = hex.Replace ("#", string.Empty);
            byte a = 255;

            byte r = byte.Parse (hex.Substring (0, 2), System.Globalization.NumberStyles.HexNumber);
            byte g = byte.Parse (hex.Substring (2, 2), System.Globalization.NumberStyles.HexNumber);
            byte b = byte.Parse (hex.Substring (4, 2), System.Globalization.NumberStyles.HexNumber);

            if (hex.Length == 8)
            {
                a = byte.Parse (hex.Substring (6, 2), System.Globalization.NumberStyles.HexNumber);
            }
            return new Color32 (r, g, b, a);
        }

        public static string ToRGBAHex(Color c)
        {
            // Only three channels are written, so the output has six digits and no alpha. For
            // r=0.5, 0.5*255=127.5 truncates to 127, which is "7F".
            return string.Format("{0:X2}{1:X2}{2:X2}", ToByte(c.r), ToByte(c.g), ToByte(c.b));
        }

        private static byte ToByte(float f) {
            // Clamping stops values outside 0..1 from wrapping when cast to byte.
            f = Mathf.Clamp01(f);
            return (byte)(f * 255);
        }
    }
}
