// Stand-in for Unity's GraphicsDeviceType (UnityEngine.Rendering), which SystemInfo reports: always Null here.
namespace UnityEngine.Rendering
{
    public enum GraphicsDeviceType
    {
        OpenGLES2 = 8,
        OpenGLES3 = 11,
        Metal = 16,
        OpenGLCore = 17,
        Vulkan = 21,
        Null = 4
    }
}
