using UnityEngine;

namespace Pellabex.Outpost.Game.Camera
{
	/// <summary>
	/// The camera following each player and their avatars.
	/// </summary>
	public class EntityFollowCamera : MonoBehaviour
	{
		private Transform target;

		/// <summary>
		/// Added to the target's world position every frame; there is no rotation relative to the
		/// target.
		/// </summary>
		public Vector3 positionOffset;
		public Vector3 rotationOffset;

		public float positionEasingFactor = 1;
		public float rotationEasingFactor = 0.05f;

		/// <summary>
		/// Initializes the camera.
		/// </summary>
		/// <param name="target">Transform to follow.</param>
		/// <param name="positionOffset">Offset as seen from the target on the XZ plane.</param>
		/// <param name="rotationOffset">Rotational offset for the camera.</param>
		public void Init(Transform target, Vector3 positionOffset, Vector3 rotationOffset)
		{
			this.target = target;
			this.positionOffset = positionOffset;
			this.rotationOffset = rotationOffset;
		}

		private void LateUpdate()
		{
			// The Equals(null) check also catches a target whose GameObject has been destroyed.
			if (this.target == null || this.target.gameObject.Equals(null))
				return;

			var targetPosition = target.position + this.positionOffset;
			
			// A factor of 1 or more snaps to the target; below 1 the camera covers that fraction
			// of the remaining distance each frame, so the result depends on frame rate.
			if (this.positionEasingFactor < 1.0f)
			{
				this.transform.position = Vector3.Lerp(this.transform.position, 
					targetPosition, 
					this.positionEasingFactor);
			}
			else
				this.transform.position = targetPosition;

			var euler = this.transform.eulerAngles;
			euler.x = this.rotationOffset.x;
			// The y offset counts quarter turns: 1 gives 90°, 2 gives 180°.
			euler.y = this.rotationOffset.y * 90.0f;
			euler.z = this.rotationOffset.z;
			this.transform.eulerAngles = euler;
		}
	}
}
