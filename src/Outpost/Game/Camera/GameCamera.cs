/*
 * Places the game camera above a tile map, either following a target transform or staying where it
 * was left in free mode. Each frame, Update recomputes the ground rectangle the view covers. In
 * target mode, UpdatePosition then holds the target point back near the clamp border and places
 * the camera at a fixed angle and distance. It also adds a sideways sway, eases the look-at point
 * and runs any active modifiers such as the shake. UpdateSettings supplies the map size that the
 * clamp area and map centre come from.
 */
using Pellabex.Outpost.Levels;
using Pellabex.Outpost.Utils;
using Pellabex.Senso.Model;
using UnityEngine;

namespace Pellabex.Outpost.Game.Camera
{
	public enum GameCameraMode
	{
		Target,
		Free
	}

	[RequireComponent(typeof(ShakeModifier))]
	public class GameCamera : MonoBehaviour
	{
		public const float Force = 1f;
		public const float K = 0.1f;

		/// <summary>
		/// Set in Awake, so the last GameCamera to wake is the one the static helpers use.
		/// </summary>
		public static GameCamera Instance;

		[SerializeField, Range(0f, 1f)] private float positionDamping = 1;
		[SerializeField, Range(1, 180)] private float fov = 15.2f;
		[SerializeField, Range(-90, 90)] private float theta = -32.86f;

		[SerializeField, Range(0, 100)] private float distance = 79.12f;

		[SerializeField, Range(0, 10)] private float swayCoeff = 1;
		
		/// <summary>
		/// Margins cut from the map to form the clamp area: x left, y bottom, z right, w top, in
		/// map units.
		/// </summary>
		[SerializeField] private Vector4 border = new Vector4(5, 10, 5, 8);
		[SerializeField] private float clampDampingRange = 1;

		private GameCameraMode mode;

		public UnityEngine.Camera UnityCamera { get; private set; }

		public Rect VisibleTileArea;
		public Vector3 VisibleTileAreaPosition;

		private RuntimeTileManager runtimeTileManager;
		private float mapCentre;
		private Rect clampArea;

		public Vector3 TargetPosition;

		private Transform targetTransform;
		
		private Vector3 targetLookAtPosition;

		public bool HasTarget
		{
			get { return targetTransform != null; }
		}

		private CameraModifier[] modifiers;

		private void Awake()
		{
			UnityCamera = GetComponentInChildren<UnityEngine.Camera>();
			modifiers = GetComponentsInChildren<CameraModifier>();
			VisibleTileArea = new Rect();
			Instance = this;
			TargetPosition = new Vector3(0, 5, 0);
			targetLookAtPosition = Vector3.zero;
		}

		public void SetTarget(Transform target)
		{
			targetTransform = target;
			targetLookAtPosition = targetTransform.position;
			mode = GameCameraMode.Target;
		}

		public void ClearTarget()
		{
			targetTransform = null;
			mode = GameCameraMode.Free;
		}

		public void UpdateTargetPosition(Vector3 targetPosition)
		{
			TargetPosition = targetPosition;
		}

		private void Update()
		{
			CalculateVisibleTileArea();

			// In free mode the camera does not move here; it only moves when UpdatePosition is
			// called from elsewhere.
			if (mode != GameCameraMode.Target)
			{
				return;
			}

			if (targetTransform != null)
			{
				TargetPosition = targetTransform.position;
			}
			
			UpdatePosition(true);
		}

		private void CalculateVisibleTileArea()
		{
			// Both viewport corner rays hit the y = 0 plane, and the rectangle is widened by half
			// a tile and rounded outward: a hit at x 3.2 gives min 2, and a hit at 12.1 gives max
			// 13.
			var ray1 = UnityCamera.ViewportPointToRay(new Vector3(1f, 1f));
			var ray2 = UnityCamera.ViewportPointToRay(new Vector3(0f, 0f));

			var plane = new Plane(Vector3.up, Vector3.zero);
			float d;
			plane.Raycast(ray2, out d);

			var point1 = ray2.GetPoint(d);

			VisibleTileArea.min = new Vector2(Mathf.Floor(point1.x - 0.5f), Mathf.Floor(point1.z - 0.5f));

			plane.Raycast(ray1, out d);

			var point2 = ray1.GetPoint(d);

			VisibleTileArea.max = new Vector2(Mathf.Ceil(point2.x + 0.5f), Mathf.Ceil(point2.z + 0.5f));

			VisibleTileAreaPosition = new Vector3(VisibleTileArea.center.x, 0, VisibleTileArea.center.y);
		}

		public void UpdatePosition(bool applyDamping = true)
		{
			UnityCamera.fieldOfView = fov;
			
			// With the default theta of -32.86 and distance of 79.12, the camera sits about 66.5
			// above the target and 42.9 toward negative z.
			var v = Mathf.Cos(theta * Mathf.Deg2Rad) * distance;
			var z = Mathf.Sin(theta * Mathf.Deg2Rad) * distance;
			
			var offsetVector = new Vector3(0, v, z);
			
			if (applyDamping)
			{
				// Each boundary lies clampDampingRange inside the clamp area. A target point past
				// it is pulled back to just beyond it, and the adjusted value is written back into
				// TargetPosition.
				var dampingBoundary = this.clampArea.xMin + this.clampDampingRange;
				if (this.TargetPosition.x < dampingBoundary)
				{
					var distanceToBoundaryWithinDampingArea = dampingBoundary - this.TargetPosition.x;
					this.TargetPosition.x = DampingSubstractive(distanceToBoundaryWithinDampingArea, dampingBoundary);
				}

				dampingBoundary = this.clampArea.xMax - this.clampDampingRange;
				if (this.TargetPosition.x > dampingBoundary)
				{
					var distanceToBoundaryWithinDampingArea = this.TargetPosition.x - dampingBoundary;
					this.TargetPosition.x = DampingAdditive(distanceToBoundaryWithinDampingArea, dampingBoundary);
				}

				dampingBoundary = this.clampArea.yMin + this.clampDampingRange;
				if (this.TargetPosition.z < dampingBoundary)
				{
					var distanceToBoundaryWithinDampingArea = dampingBoundary - this.TargetPosition.z;
					this.TargetPosition.z = DampingSubstractive(distanceToBoundaryWithinDampingArea, dampingBoundary);
				}

				dampingBoundary = this.clampArea.yMax - this.clampDampingRange;
				if (this.TargetPosition.z > dampingBoundary)
				{
					var distanceToBoundaryWithinDampingArea = this.TargetPosition.z - dampingBoundary;
					this.TargetPosition.z = DampingAdditive(distanceToBoundaryWithinDampingArea, dampingBoundary);
				}
			}

			// The sway moves the camera away from the map's x centre: on a 40-wide map, a target
			// at x 30 gives (30 - 20) / 20 = 0.5, times swayCoeff.
			var sway = new Vector3(-((mapCentre - TargetPosition.x) / mapCentre), 0, 0) * swayCoeff;

			var moveToPosition = TargetPosition + offsetVector + sway;

			if (applyDamping && positionDamping < 1.0f)
			{
				transform.position = Vector3.Lerp(transform.position, moveToPosition, positionDamping);
			}
			else
			{
				transform.position = moveToPosition;
			}

			if (applyDamping)
			{
				targetLookAtPosition = Vector3.Lerp(targetLookAtPosition, TargetPosition, positionDamping);
			}
			else
			{
				targetLookAtPosition = TargetPosition;
			}

			transform.LookAt(targetLookAtPosition);

			for (int i = 0; i < modifiers.Length; i++)
			{
				if (modifiers[i].Active)
				{
					modifiers[i].UpdateAll();
				}
			}
		}

		/// <summary>
		/// Shrinks an overshoot t past boundary b. With K at 0.1, t = 0.2 gives b + 0.2 × 0.1 × 0.9
		/// = b + 0.018. Any t of 1 or more gives b + 0.05, so the result never lies more than 0.05
		/// beyond b.
		/// </summary>
		private static float DampingAdditive(float t, float b)
		{
			t = Mathf.Clamp01(t);
			return b + t * (K * (0.5f + Mathf.Clamp01(1.0f - t) * 0.5f));
		}

		private static float DampingSubstractive(float t, float b)
		{
			t = Mathf.Clamp01(t);
			return b - t * (K * (0.5f + Mathf.Clamp01(1.0f - t) * 0.5f));
		}

		public void UpdateSettings(RuntimeTileManager runtimeTileManager)
		{
			var width = runtimeTileManager.Logic.Width;
			var height = runtimeTileManager.Logic.Height;
			mapCentre = width / 2.0f;
			// On a 40 x 30 map with the default border, this gives a Rect at (5, 10) of size 30 x
			// 12. If the margins leave less than 1 unit, the whole map is used instead.
			clampArea = new Rect(border.x, border.y, width - (border.x + border.z), height - (border.y + border.w));

			if (clampArea.width < 1 || clampArea.height < 1)
			{
				clampArea = new Rect(0, 0, width, height);
			}
			
			// With a target, only the look-at point jumps to it; otherwise the camera snaps,
			// without easing, onto the map centre and switches to free mode.
			if (targetTransform != null)
			{
				targetLookAtPosition = targetTransform.position;
			}
			else
			{
				TargetPosition = new Vector3(width / 2.0f, 0, height / 2.0f);
				UpdatePosition(false);
				mode = GameCameraMode.Free;
			}
		}

		/// <summary>
		/// Shakes stack: each call adds to whatever amplitude is left and restarts the shake's
		/// time, aimed from the current target, or along local z when there is none.
		/// </summary>
		public void Shake(float amplitude)
		{
			var shakeComponent = GetComponentInChildren<ShakeModifier>();
			shakeComponent.Amplitude += amplitude;

			shakeComponent.SetTargetPosition(targetTransform);

			shakeComponent.Enable(UnityCamera);
		}

		/// <summary>
		/// A point counts as visible if it is in front of the camera and within a quarter viewport
		/// beyond each edge, so viewport x -0.2 passes and -0.3 fails.
		/// </summary>
		public static bool IsWorldPositionVisible(Vector3 position)
		{
			if (Instance == null)
				return false;

			var pos = Instance.UnityCamera.WorldToViewportPoint(position);
			return pos.z >= 0f && pos.x >= -0.25f && pos.x <= 1.25f && pos.y >= -0.25f && pos.y <= 1.25f;
		}

		/// <summary>
		/// Distances are measured on the ground from the centre of the visible tile area, not from
		/// the camera itself.
		/// </summary>
		public float GroundDistanceToPosition(Vector3 position)
		{
			var groundCamPos = this.VisibleTileAreaPosition;
			groundCamPos.y = 0;
			position.y = 0;
			return Vector3.Distance(groundCamPos, position);
		}

		public float GroundDistanceToEntity(Entity entity)
		{
			var groundCamPos = this.VisibleTileAreaPosition;
			var groundPos = entity.Collider.Position.ToVector3();
			groundCamPos.y = 0;
			groundPos.y = 0;
			return Vector3.Distance(groundCamPos, groundPos);
		}

		public void Disable()
		{
			this.UnityCamera.enabled = false;
		}

		public void Enable()
		{
			this.UnityCamera.enabled = true;
		}
	}
}
