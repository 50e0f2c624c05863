// Stand-in for Firebase Cloud Messaging: the game can listen, but no push token and no message ever arrive.
using System;

namespace Firebase.Messaging
{
    public class FirebaseMessaging
    {
#pragma warning disable CS0067 // never raised: nothing is ever pushed here
        public static event EventHandler<TokenReceivedEventArgs> TokenReceived;
        public static event EventHandler<MessageReceivedEventArgs> MessageReceived;
#pragma warning restore CS0067
    }

    public class TokenReceivedEventArgs : EventArgs
    {
        public string Token { get; }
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
