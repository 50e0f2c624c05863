// Stand-in for Unity's immediate-mode GUI (GUI, GUILayout, GUIStyle): nothing is drawn and no button is ever pressed.
using System;

namespace UnityEngine
{
    public class GUIStyle
    {
        /// <summary>
        /// Padding is null here until it is set; Unity's GUIStyle always gives a RectOffset.
        /// </summary>
        public RectOffset padding { get; set; }
    }

    public sealed class GUILayoutOption
    {
        internal GUILayoutOption()
        {
        }
    }

    public class GUI
    {
        public abstract class Scope : IDisposable
        {
            public void Dispose()
            {
            }
        }

        public static bool Button(Rect position, string text)
        {
            return false;
        }

        public static void Label(Rect position, string text)
        {
        }
    }

    public class GUILayout
    {
        public class VerticalScope : GUI.Scope
        {
            public VerticalScope(GUIStyle style, params GUILayoutOption[] options)
            {
            }
        }

        public static GUILayoutOption Width(float width)
        {
            return new GUILayoutOption();
        }

        public static bool Button(string text, params GUILayoutOption[] options)
        {
            return false;
        }

        public static void Label(string text, params GUILayoutOption[] options)
        {
        }

        /// <summary>The value is left as it is.</summary>
        public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options)
        {
            return value;
        }

        public static void BeginHorizontal(params GUILayoutOption[] options)
        {
        }
    }
}
