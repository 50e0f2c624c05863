using System;

namespace Pellabex.Senso.Model.Config
{
    /// <summary>
    /// A user level and the experience it takes.
    /// </summary>
    [Serializable]
    public class CMUserLevel
    {
        public int Level;
        public int LevelXp;
    }
}
