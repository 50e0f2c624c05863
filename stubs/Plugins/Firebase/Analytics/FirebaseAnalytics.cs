// Stand-in for Firebase Analytics: takes the game's events, user id and properties and keeps them nowhere.
namespace Firebase.Analytics
{
    public class FirebaseAnalytics
    {
        public static void LogEvent(string name, params Parameter[] parameters)
        {
        }

        public static void SetAnalyticsCollectionEnabled(bool enabled)
        {
        }

        public static void SetUserId(string userId)
        {
        }

        public static void SetUserProperty(string name, string property)
        {
        }
    }

    public class Parameter
    {
        public Parameter(string parameterName, string parameterValue)
        {
        }

        public Parameter(string parameterName, long parameterValue)
        {
        }

        public Parameter(string parameterName, double parameterValue)
        {
        }
    }
}
