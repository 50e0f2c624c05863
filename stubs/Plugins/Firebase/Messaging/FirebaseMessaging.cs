// Stand-in for Firebase Cloud Messaging: the game can listen, but no push token and no message ever arrive.
using System;

namespace Firebase.Messaging
{
    public class FirebaseMessaging
    {
        public static event EventHandler<TokenReceivedEventArgs> TokenReceived;
        public static event EventHandler<MessageReceivedEventArgs> MessageReceived;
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
