// Stand-in for Prime31's EtceteraAndroid: local notifications are only recorded (never shown), permissions are refused, review and share prompts do nothing.
using System.Collections.Generic;

namespace Prime31
{
    public static class EtceteraAndroid
    {
        private static int nextNotificationId = 1;

        /// <summary>
        /// The notifications scheduled and not cancelled, by id.
        /// </summary>
        public static readonly Dictionary<int, AndroidNotificationConfiguration> ScheduledNotifications =
            new Dictionary<int, AndroidNotificationConfiguration>();

        public static bool checkSelfPermission(string permission)
        {
            return false;
        }

        /// <summary>
        /// Answers at once, through EtceteraAndroidManager, that no permission was granted.
        /// </summary>
        public static void requestPermissions(string[] permissions, int requestCode)
        {
            EtceteraAndroidManager.RaiseRequestPermissionsResult(new EtceteraAndroidManager.PermissionsResult
            {
                permissions = permissions,
                grantResults = new bool[permissions.Length],
                requestCode = requestCode
            });
        }

        /// <summary>
        /// Records the notification and returns its id.
        /// </summary>
        public static int scheduleNotification(AndroidNotificationConfiguration config)
        {
            int id = nextNotificationId++;
            ScheduledNotifications[id] = config;

            return id;
        }

        public static void cancelNotification(int notificationId)
        {
            ScheduledNotifications.Remove(notificationId);
        }

        public static void cancelAllNotifications()
        {
            ScheduledNotifications.Clear();
        }

        public static void askForReview(int launchesUntilPrompt, int hoursUntilFirstPrompt, int hoursBetweenPrompts,
            string title, string message, bool isAmazonAppStore = false)
        {
        }

        public static void askForReviewNow(string title, string message, bool isAmazonAppStore = false)
        {
        }

        public static void openReviewPageInPlayStore(bool isAmazonAppStore = false)
        {
        }

        public static void shareWithNativeShareIntent(string text, string subject, string chooserText,
            string fullPathToImage = null)
        {
        }
    }
}
