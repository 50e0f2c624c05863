/*
 * Central names for the properties and keywords used with the vfx materials. One class holds
 * property names as strings, one turns the same names into integer ids through
 * Shader.PropertyToID, and one holds keyword strings. The ids are computed once, when
 * VfxShaderPropertyIds is first used. Components such as the trails, VfxShaderAlphaController and
 * VfxLaserTrail.SetLut pass these ids to material and property block calls in place of strings.
 */
namespace Pellabex.Parzival.Vfx
{
    /// <summary>
    /// Each string must match the property name declared in the shader exactly; a misspelled name
    /// still yields an id, but that id refers to a property the shader does not have.
    /// </summary>
    public static class VfxShaderProperties
    {
        public readonly static string Mode = "_Mode";
        public readonly static string VfxBlendSrc = "_VfxBlendSrc";
        public readonly static string VfxBlendDst = "_VfxBlendDst";
        public readonly static string VfxBlendOp = "_VfxBlendOp";
        public readonly static string Color = "_Color";
        public readonly static string MainTex = "_MainTex";
        public readonly static string VfxSecondMain = "_VfxSecondMain";
        public readonly static string MainTexTwo = "_MainTexTwo";
        public readonly static string VfxGradientMap = "_VfxGradientMap";
        public readonly static string LutTex = "_LutTex";
        public readonly static string VfxAlpha = "_VfxAlpha";
        public readonly static string AlphaOneTex = "_AlphaOneTex";
        public readonly static string AlphaTwoTex = "_AlphaTwoTex";
        public readonly static string AlphaThreeTex = "_AlphaThreeTex";
        /// <summary>
        /// The _ST suffix follows Unity's convention for a texture's tiling and offset vector, with
        /// tiling in x and y and offset in z and w; VfxShaderAlphaController scrolls these offsets.
        /// </summary>
        public readonly static string AlphaOneTexST = "_AlphaOneTex_ST";
        public readonly static string AlphaTwoTexST = "_AlphaTwoTex_ST";
        public readonly static string AlphaThreeTexST = "_AlphaThreeTex_ST";
        /// <summary>
        /// The trails write this value: -0.5 on reset, rising to 1.3 for the laser and 2.1 for the
        /// flame bomb as they fade.
        /// </summary>
        public readonly static string AlphaDepth = "_AlphaDepth";
        public readonly static string AlphaFadeRange = "_AlphaFadeRange";
        public readonly static string VfxAlphaMask = "_VfxAlphaMask";
        public readonly static string AlphaMaskTex = "_AlphaMaskTex";
        public readonly static string VfxFresnelType = "_VfxFresnelType";
        public readonly static string VfxFresnelMode = "_VfxFresnelMode";
        public readonly static string RimStrength = "_RimStrength";
        public readonly static string RimColor = "_RimColor";
        public readonly static string RimLutTex = "_RimLutTex";
        public readonly static string VfxCullMode = "_VfxCullMode";
        public readonly static string VfxZWrite = "_VfxZWrite";
        public readonly static string VfxZTest = "_VfxZTest";
        /// <summary>
        /// VfxLaserTrail.SetLut assigns its texture through this name's id.
        /// </summary>
        public readonly static string AlphaLutTex = "_AlphaLutTex";
        /// <summary>
        /// Stencil settings: reference, read and write masks, comparison, and the operations for
        /// pass, fail and depth fail.
        /// </summary>
        public readonly static string VfxStencilRef = "_VfxStencilRef";
        public readonly static string VfxReadMask = "_VfxReadMask";
        public readonly static string VfxWriteMask = "_VfxWriteMask";
        public readonly static string VfxStencilComp = "_VfxStencilComp";
        public readonly static string VfxStencilPass = "_VfxStencilPass";
        public readonly static string VfxStencilFail = "_VfxStencilFail";
        public readonly static string VfxStencilZFail = "_VfxStencilZFail";
        public readonly static string Emission = "_Emission";
        public readonly static string Blend = "_Blend";
    }

    /// <summary>
    /// Shader.PropertyToID returns the same id for the same name while the application runs, but
    /// ids may differ between runs, so they are looked up like this rather than stored in assets or
    /// saves.
    /// </summary>
    public static class VfxShaderPropertyIds
    {
        /// <summary>
        /// Each initializer reads the matching string from VfxShaderProperties, so a rename there
        /// carries through to the id.
        /// </summary>
        public readonly static int Mode = UnityEngine.Shader.PropertyToID(VfxShaderProperties.Mode);
        public readonly static int VfxBlendSrc = UnityEngine.Shader.PropertyToID(VfxShaderProperties.VfxBlendSrc);
        public readonly static int VfxBlendDst = UnityEngine.Shader.PropertyToID(VfxShaderProperties.VfxBlendDst);
        public readonly static int VfxBlendOp = UnityEngine.Shader.PropertyToID(VfxShaderProperties.VfxBlendOp);
        public readonly static int Color = UnityEngine.Shader.PropertyToID(VfxShaderProperties.Color);
        public readonly static int MainTex = UnityEngine.Shader.PropertyToID(VfxShaderProperties.MainTex);
        public readonly static int MainTexTwo = UnityEngine.Shader.PropertyToID(VfxShaderProperties.MainTexTwo);
        public readonly static int VfxGradientMap = UnityEngine.Shader.PropertyToID(VfxShaderProperties.VfxGradientMap);
        public readonly static int LutTex = UnityEngine.Shader.PropertyToID(VfxShaderProperties.LutTex);
        public readonly static int VfxAlpha = UnityEngine.Shader.PropertyToID(VfxShaderProperties.VfxAlpha);
        public readonly static int AlphaOneTex = UnityEngine.Shader.PropertyToID(VfxShaderProperties.AlphaOneTex);
        public readonly static int AlphaTwoTex = UnityEngine.Shader.PropertyToID(VfxShaderProperties.AlphaTwoTex);
        public readonly static int AlphaThreeTex = UnityEngine.Shader.PropertyToID(VfxShaderProperties.AlphaThreeTex);
        /// <summary>
        /// Used by VfxShaderAlphaController to read the starting tiling and offset from the shared
        /// material and to write scrolled values into its property block.
        /// </summary>
        public readonly static int AlphaOneTexST = UnityEngine.Shader.PropertyToID(VfxShaderProperties.AlphaOneTexST);
        public readonly static int AlphaTwoTexST = UnityEngine.Shader.PropertyToID(VfxShaderProperties.AlphaTwoTexST);
        public readonly static int AlphaThreeTexST = UnityEngine.Shader.PropertyToID(VfxShaderProperties.AlphaThreeTexST);
        /// <summary>
        /// Set on the per-instance materials of VfxFlameBombTrail and VfxLaserTrail.
        /// </summary>
        public readonly static int AlphaDepth = UnityEngine.Shader.PropertyToID(VfxShaderProperties.AlphaDepth);
        public readonly static int AlphaFadeRange = UnityEngine.Shader.PropertyToID(VfxShaderProperties.AlphaFadeRange);
        public readonly static int VfxAlphaMask = UnityEngine.Shader.PropertyToID(VfxShaderProperties.VfxAlphaMask);
        public readonly static int AlphaMaskTex = UnityEngine.Shader.PropertyToID(VfxShaderProperties.AlphaMaskTex);
        public readonly static int VfxFresnelType = UnityEngine.Shader.PropertyToID(VfxShaderProperties.VfxFresnelType);
        public readonly static int VfxFresnelMode = UnityEngine.Shader.PropertyToID(VfxShaderProperties.VfxFresnelMode);
        public readonly static int RimStrength = UnityEngine.Shader.PropertyToID(VfxShaderProperties.RimStrength);
        public readonly static int RimColor = UnityEngine.Shader.PropertyToID(VfxShaderProperties.RimColor);
        public readonly static int RimLutTex = UnityEngine.Shader.PropertyToID(VfxShaderProperties.RimLutTex);
        public readonly static int VfxCullMode = UnityEngine.Shader.PropertyToID(VfxShaderProperties.VfxCullMode);
        public readonly static int VfxZWrite = UnityEngine.Shader.PropertyToID(VfxShaderProperties.VfxZWrite);
        public readonly static int VfxZTest = UnityEngine.Shader.PropertyToID(VfxShaderProperties.VfxZTest);
        public readonly static int AlphaLutTex = UnityEngine.Shader.PropertyToID(VfxShaderProperties.AlphaLutTex);
        public readonly static int VfxStencilRef = UnityEngine.Shader.PropertyToID(VfxShaderProperties.VfxStencilRef);
        public readonly static int VfxReadMask = UnityEngine.Shader.PropertyToID(VfxShaderProperties.VfxReadMask);
        public readonly static int VfxWriteMask = UnityEngine.Shader.PropertyToID(VfxShaderProperties.VfxWriteMask);
        public readonly static int VfxStencilComp = UnityEngine.Shader.PropertyToID(VfxShaderProperties.VfxStencilComp);
        public readonly static int VfxStencilPass = UnityEngine.Shader.PropertyToID(VfxShaderProperties.VfxStencilPass);
        public readonly static int VfxStencilFail = UnityEngine.Shader.PropertyToID(VfxShaderProperties.VfxStencilFail);
        public readonly static int VfxStencilZFail = UnityEngine.Shader.PropertyToID(VfxShaderProperties.VfxStencilZFail);
        public readonly static int Emission = UnityEngine.Shader.PropertyToID(VfxShaderProperties.Emission);
        public readonly static int Blend = UnityEngine.Shader.PropertyToID(VfxShaderProperties.Blend);
    }

    /// <summary>
    /// Keyword names are upper case and differ from the matching property names, for example
    /// _VfxAlpha and _VFXALPHA_ON.
    /// </summary>
    public static class VfxShaderKeywords
    {
        public readonly static string VfxGradientMapOn = "_VFXGRADIENTMAP_ON";
        public readonly static string VfxAlphaOn = "_VFXALPHA_ON";
        /// <summary>
        /// The fresnel keywords come in sets, one per option: off, color or lut for the type, and
        /// add, mix or subtract for the mode.
        /// </summary>
        public readonly static string VfxFresnelTypeOff = "_VFXFRESNELTYPE_OFF";
        public readonly static string VfxFresnelTypeColor = "_VFXFRESNELTYPE_COLOR";
        public readonly static string VfxFresnelTypeLut = "_VFXFRESNELTYPE_LUT";
        public readonly static string VfxFresnelModeAdd = "_VFXFRESNELMODE_ADD";
        public readonly static string VfxFresnelModeMix = "_VFXFRESNELMODE_MIX";
        public readonly static string VfxFresnelModeSubtract = "_VFXFRESNELMODE_SUBTRACT";
        public readonly static string VfxAlphaMaskOn = "_VFXALPHAMASK_ON";
        public readonly static string VfxPremulOn = "_VFXPREMUL_ON";
        public readonly static string VfxSecondOn = "_VFXSECONDMAIN_ON";
    }
}
