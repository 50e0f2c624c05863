// Stand-in for Unity's Input: there are no input devices, so no touches, no buttons and the pointer at the origin.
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
        public int fingerId { get; set; }

        public Vector2 position { get; set; }

        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        public static bool touchSupported => false;

        public static Touch[] touches => new Touch[0];

        public static Vector3 mousePosition => new Vector3(0f, 0f, 0f);

        public static bool GetMouseButton(int button)
        {
            return false;
        }

        public static bool GetMouseButtonDown(int button)
        {
            return false;
        }

        public static bool GetMouseButtonUp(int button)
        {
            return false;
        }
    }
}
