// Stand-in for Unity's Input: no touch screen; a mouse that nothing moves unless told (SetMouse, as a player's hand would),
// so by default no buttons and the pointer at the origin.
namespace UnityEngine
{
    public enum TouchPhase
    {
        Began,
        Moved,
        Stationary,
        Ended,
        Canceled
    }

    public struct Touch
    {
        public int fingerId { get; }

        public Vector2 position { get; }

        public TouchPhase phase { get; }
    }

    public static class Input
    {
        public static bool touchSupported => false;

        public static Touch[] touches => new Touch[0];

        private static int s_ChangeFrame = -1;
        private static bool s_Pressed;

        public static Vector3 mousePosition { get; private set; }

        /// <summary>Moves the mouse to the screen position and holds its left button down or lets it go; the next
        /// frame sees the press or the release.</summary>
        public static void SetMouse(Vector3 position, bool pressed)
        {
            mousePosition = position;
            if (pressed != s_Pressed)
            {
                s_Pressed = pressed;
                s_ChangeFrame = Time.frameCount + 1;
            }
        }

        internal static void Reset()
        {
            mousePosition = Vector3.zero;
            s_Pressed = false;
            s_ChangeFrame = -1;
        }

        public static bool GetMouseButton(int button)
        {
            return button == 0 && s_Pressed;
        }

        public static bool GetMouseButtonDown(int button)
        {
            return button == 0 && s_Pressed && s_ChangeFrame == Time.frameCount;
        }

        public static bool GetMouseButtonUp(int button)
        {
            return button == 0 && !s_Pressed && s_ChangeFrame == Time.frameCount;
        }
    }
}
