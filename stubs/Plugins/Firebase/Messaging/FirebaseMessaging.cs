// Stand-in for Firebase Cloud Messaging: each TokenReceived listener is handed this app's registration token, made on
// this device, on the main thread; no message ever arrives.
using System;
using UnityEngine;

namespace Firebase.Messaging
{
    public class FirebaseMessaging
    {
        private static readonly string RegistrationToken = Guid.NewGuid().ToString("N");

        /// <summary>As the library does once the app has registered, a new listener gets the token on the next frame.</summary>
        public static event EventHandler<TokenReceivedEventArgs> TokenReceived
        {
            add => FrameLoop.Post(() => value(null, new TokenReceivedEventArgs { Token = RegistrationToken }));
            remove { }
        }

#pragma warning disable CS0067 // never raised: nothing is ever pushed here
        public static event EventHandler<MessageReceivedEventArgs> MessageReceived;
#pragma warning restore CS0067
    }

    public class TokenReceivedEventArgs : EventArgs
    {
        public string Token { get; internal set; }
    }

    public class MessageReceivedEventArgs : EventArgs
    {
        public FirebaseMessage Message { get; }
    }

    public class FirebaseMessage
    {
        public string MessageId { get; }
    }
}
