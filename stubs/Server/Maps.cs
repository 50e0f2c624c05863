// Stand-in for the game server's maps: the two maps LevelInfo names, served under static/maps.
namespace Pellabex.Server
{
    public static class Maps
    {
        public static byte[] Get(string name)
        {
            return null;
        }
    }
}
