// Stand-in for Prime31's EtceteraAndroidManager: the event that answers a permission request.
using System;
using UnityEngine;

namespace Prime31
{
    public class EtceteraAndroidManager : MonoBehaviour
    {
        public static event Action<PermissionsResult> onRequestPermissionsResultEvent;

        /// <summary>
        /// This stub raises the event at once, on the thread that asked for the permissions; on
        /// Android the answer to a permission request comes back later, once the user has answered
        /// the system prompt.
        /// </summary>
        internal static void RaiseRequestPermissionsResult(PermissionsResult result)
        {
            onRequestPermissionsResultEvent?.Invoke(result);
        }

        public class PermissionsResult
        {
            public string[] permissions;
            public bool[] grantResults;
            public int requestCode;
        }
    }
}
