// Stand-in for Unity's GraphicsDeviceType (UnityEngine.Rendering), which SystemInfo reports: always Null here.
namespace UnityEngine.Rendering
{
    public enum GraphicsDeviceType
    {
        Null = 4
    }
}
