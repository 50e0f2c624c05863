/*
 * Swaps the camera's projection for a hand-built orthographic matrix whose image can be sheared
 * sideways and upward by small offsets. OnEnable applies the stored offsets and size, and
 * OnDisable restores Unity's default projection. ApplyOblique also stores its arguments, so the
 * next OnEnable reapplies the last values.
 */
using System;
using UnityEngine;

namespace Pellabex.Parzival.Graphics
{
	[RequireComponent(typeof(Camera))]
	[ExecuteInEditMode]
	public class ObliqueOrthographicCamera : MonoBehaviour
	{
		[SerializeField, Range(0, 0.1f)]
		private float horizontalOffset;

		[SerializeField, Range(0, 0.1f)]
		private float verticalOffset;

		private Camera orthoCamera;

		private float width = 1024;
		private float height = 1024;

		private void Awake()
		{
			orthoCamera = GetComponent<Camera>();
		}

		private void OnEnable()
		{
			ApplyOblique(horizontalOffset, verticalOffset, width, height);
		}

		private void OnDisable()
		{
			orthoCamera.ResetProjectionMatrix();
		}

		public void ApplyOblique(float h, float v, float width, float height)
		{
			// Starting from Unity's own projection keeps repeated calls from building on an
			// earlier custom matrix.
			orthoCamera.ResetProjectionMatrix();

			horizontalOffset = h;
			verticalOffset = v;
			this.width = width;
			this.height = height;
			Matrix4x4 m = orthoCamera.projectionMatrix;
			m[0, 2] = h;                                             // Adds a horizontal offset.
			m[1, 2] = v;                                             // Adds a vertical offset.
			// Scales X by height over width, so with width 1024, height 512 and orthographic size
			// 5, m00 is 0.5 × 0.2 = 0.1 and m11 is 0.2.
			m[0, 0] = (height / width) * (1 / orthoCamera.orthographicSize);             // Horizontal scale correction for aspect ratio.
			m[1, 1] = (1 / orthoCamera.orthographicSize);                                    // Vertical scale.
			m[2, 2] = -0.02f;                                           // Depth scale.
			m[2, 3] = -1f;
			m[3, 3] = 1f;
			orthoCamera.projectionMatrix = m;
		}

		private void Update()
		{
		}
	}
}
