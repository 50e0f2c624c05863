using Pellabex.Outpost.Game.Camera;
using Pellabex.Parzival.UI.View;
using Pellabex.Parzival.UnityObject;
using UnityEngine;

namespace Pellabex.Outpost.Game.View.UI
{
	/// <summary>
	/// Screen arrow pointing from the camera target towards a map position (x, z), e.g. a supply
	/// drop. The arrow hides while the camera target is within minDistance of it, and the compass
	/// destroys itself after its duration in seconds.
	/// </summary>
	public class CompassView : BaseUIView
	{
		[SerializeField] protected RectTransform arrowTransform;

		protected Vector2 targetPosition;
		protected float minDistance;

		private float remainingTime;

		public void Init(string id, BaseUIView parent, float duration, Vector2 position)
		{
			base.Init(id, parent);

			remainingTime = duration;
			targetPosition = position;
		}

		protected virtual void Update()
		{
			remainingTime -= Time.deltaTime;
			if (remainingTime <= 0f)
			{
				this.SafeDestroy();
				return;
			}

			Vector3 cameraPosition = GameCamera.Instance.TargetPosition;
			Vector2 offset = targetPosition - new Vector2(cameraPosition.x, cameraPosition.z);

			bool visible = offset.magnitude > minDistance;
			if (arrowTransform.gameObject.activeSelf != visible)
			{
				arrowTransform.gameObject.SetActive(visible);
			}

			// 0 degrees points up the screen (+z on the map), angles grow anticlockwise.
			float angle = Mathf.Atan2(offset.y, offset.x) * Mathf.Rad2Deg - 90f;
			arrowTransform.localEulerAngles = new Vector3(0f, 0f, angle);
		}
	}
}
