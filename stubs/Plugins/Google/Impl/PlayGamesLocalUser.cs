// Stand-in for Google Play Games' local user (namespace Google.Impl): nobody is ever signed in.
namespace Google.Impl
{
    public class PlayGamesLocalUser
    {
        public bool authenticated
        {
            get { return false; }
        }
    }
}
