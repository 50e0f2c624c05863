// Stand-in for Unity's Camera and Light: nothing is rendered; the camera keeps its settings and does the plain projection math between world, viewport and screen.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum DepthTextureMode
    {
        Depth = 1
    }

    public class Camera : Behaviour
    {
        private static readonly List<Camera> cameras = new List<Camera>();

        [SerializeField]
        private float m_FieldOfView = 60f;

        [SerializeField]
        private float m_NearClipPlane = 0.3f;

        [SerializeField]
        private float m_FarClipPlane = 1000f;

        [SerializeField]
        private bool m_Orthographic;

        [SerializeField]
        private float m_OrthographicSize = 5f;

        [SerializeField]
        private RenderTexture m_TargetTexture;

        private Matrix4x4? projectionMatrixSet;

        public Camera()
        {
            cameras.Add(this);
        }

        /// <summary>The first enabled camera, on an active object, tagged "MainCamera".</summary>
        public static Camera main
        {
            get
            {
                cameras.RemoveAll(c => c == null);
                foreach (var camera in cameras)
                {
                    if (camera.isActiveAndEnabled && camera.CompareTag("MainCamera"))
                    {
                        return camera;
                    }
                }

                return null;
            }
        }

        /// <summary>The camera now rendering; nothing renders here, so there is none.</summary>
        public static Camera current => null;

        public float fieldOfView
        {
            get => m_FieldOfView;
            set => m_FieldOfView = value;
        }

        public float nearClipPlane => m_NearClipPlane;

        public float farClipPlane => m_FarClipPlane;

        public bool orthographic
        {
            get => m_Orthographic;
            set => m_Orthographic = value;
        }

        public float orthographicSize
        {
            get => m_OrthographicSize;
            set => m_OrthographicSize = value;
        }

        public RenderTexture targetTexture
        {
            get => m_TargetTexture;
            set => m_TargetTexture = value;
        }

        public DepthTextureMode depthTextureMode { get; set; }

        private int pixelWidth => m_TargetTexture != null ? m_TargetTexture.width : Screen.width;

        private int pixelHeight => m_TargetTexture != null ? m_TargetTexture.height : Screen.height;

        /// <summary>Width over height of the target.</summary>
        public float aspect => pixelHeight > 0 ? (float) pixelWidth / pixelHeight : 1f;

        /// <summary>The matrix set, or else the one made from the camera's settings (OpenGL convention).</summary>
        public Matrix4x4 projectionMatrix
        {
            get
            {
                if (projectionMatrixSet.HasValue)
                {
                    return projectionMatrixSet.Value;
                }

                var m = new Matrix4x4();
                var n = m_NearClipPlane;
                var f = m_FarClipPlane;
                if (m_Orthographic)
                {
                    m[0, 0] = 1f / (m_OrthographicSize * aspect);
                    m[1, 1] = 1f / m_OrthographicSize;
                    m[2, 2] = -2f / (f - n);
                    m[2, 3] = -(f + n) / (f - n);
                    m[3, 3] = 1f;
                }
                else
                {
                    var cot = 1f / (float) Math.Tan(m_FieldOfView * 0.5f * Math.PI / 180.0);
                    m[0, 0] = cot / aspect;
                    m[1, 1] = cot;
                    m[2, 2] = -(f + n) / (f - n);
                    m[2, 3] = -2f * f * n / (f - n);
                    m[3, 2] = -1f;
                }

                return m;
            }
            set => projectionMatrixSet = value;
        }

        public void ResetProjectionMatrix()
        {
            projectionMatrixSet = null;
        }

        /// <summary>
        /// Viewport (0..1 across the view, z the distance in front of the camera) of a world point.
        /// </summary>
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var local = transform.InverseTransformDirection(position - transform.position);
            GetHalfExtents(local.z, out var halfWidth, out var halfHeight);
            return new Vector3(
                    0.5f + 0.5f * local.x / halfWidth,
                    0.5f + 0.5f * local.y / halfHeight,
                    local.z);
        }

        /// <summary>The ray from the near plane through a viewport point; z is not used.</summary>
        public Ray ViewportPointToRay(Vector3 pos)
        {
            GetHalfExtents(m_NearClipPlane, out var halfWidth, out var halfHeight);
            var nearPoint = new Vector3((pos.x * 2f - 1f) * halfWidth, (pos.y * 2f - 1f) * halfHeight, m_NearClipPlane);
            var origin = transform.position + transform.TransformDirection(nearPoint);
            var direction = m_Orthographic
                    ? transform.TransformDirection(new Vector3(0f, 0f, 1f))
                    : transform.TransformDirection(nearPoint).normalized;
            return new Ray(origin, direction);
        }

        /// <summary>The ray through a screen point in pixels; z is not used.</summary>
        public Ray ScreenPointToRay(Vector3 pos)
        {
            return ViewportPointToRay(new Vector3(pos.x / pixelWidth, pos.y / pixelHeight, pos.z));
        }

        /// <summary>Half the view's width and height at a distance in front of the camera.</summary>
        private void GetHalfExtents(float distance, out float halfWidth, out float halfHeight)
        {
            halfHeight = m_Orthographic
                    ? m_OrthographicSize
                    : distance * (float) Math.Tan(m_FieldOfView * 0.5f * Math.PI / 180.0);
            halfWidth = halfHeight * aspect;
        }
    }

    public class Light : Behaviour
    {
        [SerializeField]
        private Texture m_Cookie;

        [SerializeField]
        private float m_CookieSize = 10f;

        public Texture cookie => m_Cookie;

        public float cookieSize => m_CookieSize;
    }
}
