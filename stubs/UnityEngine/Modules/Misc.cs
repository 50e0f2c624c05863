// Stand-in for smaller parts of Unity the game names: the SystemLanguage enum and the UnityEngine.Assertions namespace.
namespace UnityEngine
{
    public enum SystemLanguage
    {
        Arabic = 1,
        ChineseSimplified = 40,
        ChineseTraditional = 41,
        English = 10,
        French = 14,
        German = 15,
        Italian = 21,
        Japanese = 22,
        Korean = 23,
        Portuguese = 28,
        Russian = 30,
        Spanish = 34,
        Turkish = 37,
        Unknown = 42
    }
}

namespace UnityEngine.Assertions
{
    // The game imports this namespace without using any of it.
    internal static class NamespaceMarker
    {
    }
}
