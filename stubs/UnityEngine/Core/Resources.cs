// Stand-in for Unity's Resources (work in progress).
namespace UnityEngine
{
    public static class Resources
    {
        internal static void Reset()
        {
        }
    }
}
