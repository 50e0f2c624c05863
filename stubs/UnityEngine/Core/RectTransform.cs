// Stand-in for Unity's RectTransform: a Transform with a 2D layout rectangle; it keeps its values and
// computes rect simply (anchoredPosition is the local position; the size is sizeDelta plus the stretched part of the parent's size).
namespace UnityEngine
{
    public sealed class RectTransform : Transform
    {
        public enum Axis
        {
            Horizontal = 0,
            Vertical = 1
        }

        private Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
        private Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
        private Vector2 m_SizeDelta = new Vector2(100f, 100f);
        private Vector2 m_Pivot = new Vector2(0.5f, 0.5f);

        internal RectTransform()
        {
        }

        public Vector2 anchorMin
        {
            get => m_AnchorMin;
            set => m_AnchorMin = value;
        }

        public Vector2 anchorMax
        {
            get => m_AnchorMax;
            set => m_AnchorMax = value;
        }

        public Vector2 sizeDelta
        {
            get => m_SizeDelta;
            set => m_SizeDelta = value;
        }

        public Vector2 anchoredPosition
        {
            // Here anchoredPosition is just the x and y of localPosition. In Unity it is measured
            // from the anchor reference point, so the two values differ whenever that point is not
            // at the parent's pivot.
            get => new Vector2(m_LocalPosition.x, m_LocalPosition.y);
            set => m_LocalPosition = new Vector3(value.x, value.y, m_LocalPosition.z);
        }

        public Vector3 anchoredPosition3D
        {
            get => m_LocalPosition;
            set => m_LocalPosition = value;
        }

        public Rect rect
        {
            get
            {
                var size = Size();
                return new Rect(-m_Pivot.x * size.x, -m_Pivot.y * size.y, size.x, size.y);
            }
        }

        private Vector2 Size()
        {
            var parentSize = m_Parent is RectTransform p ? p.Size() : new Vector2(Screen.width, Screen.height);
            return m_SizeDelta + Vector2.Scale(m_AnchorMax - m_AnchorMin, parentSize);
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            var i = (int)axis;
            var parentSize = m_Parent is RectTransform p ? p.Size() : new Vector2(Screen.width, Screen.height);
            var delta = m_SizeDelta;
            delta[i] = size - parentSize[i] * (m_AnchorMax[i] - m_AnchorMin[i]);
            m_SizeDelta = delta;
        }
    }
}
