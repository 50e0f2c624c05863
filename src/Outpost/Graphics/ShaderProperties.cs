/*
 * Caches shader property IDs and keyword names. The IDs come from Shader.PropertyToID, so material
 * setters can take ints instead of hashing strings on each call. The keywords are plain strings
 * for switching shader variants on and off.
 */
using UnityEngine;

namespace Pellabex.Outpost.Graphics
{
    public static class ShaderProperties
    {
        public static readonly int Color = Shader.PropertyToID("_Color");
        /// <summary>
        /// Unlike the others, this name has no leading underscore; each string must match the
        /// shader's property exactly as spelled.
        /// </summary>
        public static readonly int ReticleColor = Shader.PropertyToID("reticleColor");
        public static readonly int GlowColor = Shader.PropertyToID("_GlowColor");
        public static readonly int Alpha = Shader.PropertyToID("_Alpha");
        public static readonly int UseSpecMap = Shader.PropertyToID("_UseSpecMap");
        public static readonly int UsePixelLight = Shader.PropertyToID("_UsePixelLight");
        public static readonly int OutlineThickness = Shader.PropertyToID("_OutlineThickness");
        public static readonly int FresnelAmount = Shader.PropertyToID("_FresnelAmount");
    }

    public static class ShaderKeywords
    {
        public static readonly string PixelLight = "PIXEL_LIGHT";
        public static readonly string SpecGlossMapOn = "SPEC_GLOSS_MAP_ON";
        public static readonly string OutpostMercenaryGlowOn = "OUTPOST_MERCENARY_GLOW_ON";
    }
}
