/*
 * Offsets this object along the line from a target to the camera, or along z, by a sine of elapsed
 * time. The sine's amplitude shrinks by FallOff on each update.
 */
using UnityEngine;

namespace Pellabex.Outpost.Game.Camera
{
	public class ShakeModifier : CameraModifier
	{
		private float time;

		public float Amplitude = 1.0f;
		public float FallOff = 0.9f;
		public float Frequency = 100.0f;

		private Transform targetTransform;
		private UnityEngine.Camera mainCamera;

		public override void Enable(UnityEngine.Camera unityCamera)
		{
			Active = true;
			time = 0;
			mainCamera = unityCamera;
		}

		public override void UpdateAll()
		{
			time += Time.deltaTime;

			if (Amplitude < 0.01f)
			{
				Stop();
			}

			// The decay is per update, not per second: at 0.9, an amplitude of 1 drops below 0.01
			// after 44 updates. The next update calls Stop but still applies its small offset.
			Amplitude *= FallOff;

			float x = Mathf.Sin(time * Frequency) * Amplitude;
			var direction = new Vector3(0, 0, 1);

			if (targetTransform != null)
			{
				var targetToCamera = mainCamera.transform.position - targetTransform.position;

				targetToCamera.Normalize();

				direction = transform.InverseTransformDirection(targetToCamera);
			}

			direction *= x;

			transform.localPosition = direction;
		}

		private void Stop()
		{
			Active = false;
		}

		public void SetTargetPosition(Transform targetTransformPosition)
		{
			targetTransform = targetTransformPosition;
		}
	}
}
