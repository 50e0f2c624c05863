/*
 * HUD view that shows frag and survival counts, a shrink countdown and two kinds of compass.
 * LateAwake initialises the view under its own object name, hides the countdown and builds a timer
 * id for this instance. StartShrinkCountdown stores the seconds and the shrink area, then restarts
 * a 1-second TimeManager timer whose callback counts down and hides the countdown at zero. Update
 * turns the shrink compass toward the area relative to the camera target. Compass prefabs are
 * instantiated on the Middlegroud canvas: the drop alert is replaced on each call, while the
 * shrink compass is created once and reused.
 */
using System;
using Pellabex.Outpost.Game.Camera;
using Pellabex.Outpost.Model;
using Pellabex.Parzival.Date;
using Pellabex.Parzival.Time;
using Pellabex.Parzival.UI;
using Pellabex.Parzival.UI.View;
using Pellabex.Parzival.UnityObject;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Pellabex.Outpost.Game.View.UI
{
	public class SurvivalScoreView : BaseUIView
	{
		[SerializeField] private TextMeshProUGUI fragText;
		[SerializeField] private TextMeshProUGUI survivalText;

		[SerializeField] private GameObject shrinkCountdownGameObject;
		[SerializeField] private TextMeshProUGUI shrinkCountdownTimeText;
		[SerializeField] private Transform shrinkCompassTransform;

		[SerializeField] private GameObject compassPrefabGameObject;
		[SerializeField] private GameObject shrinkCompassPrefabGameObject;

		private string shrinkCountdownTimerId;
		private uint shrinkCountdownDuration;
		private Vector2 shrinkAreaPosition;

		private CompassView dropAlertCompassView;
		private ShrinkCompassView shrinkWarningCompassView;

		protected override void LateAwake()
		{
			base.LateAwake();

			Init(gameObject.name, null);
			shrinkCountdownGameObject.SetActive(false);

			// The hash code is part of the id, so each view registers its own timer.
			shrinkCountdownTimerId = $"timer:shrink:{GetHashCode()}";
		}

		public override void Init(string id, BaseUIView parent)
		{
			base.Init(id, parent);

			// Every Init resets both displayed counts to 0.
			SetScore(0, 0);
		}

		public override void Show(bool animated = false, bool recursively = true)
		{
			base.Show(animated, recursively);

			EnableCanvas();
		}

		public override void Hide(bool animated = false, bool recursively = true)
		{
			base.Hide(animated, recursively);

			DisableCanvas();
		}

		public void SetScore(uint frags, uint survival)
		{
			fragText.text = frags.ToString();
			survivalText.text = survival.ToString();
		}

		public void StartShrinkCountdown(uint countdownTime, Vector2 shrinkAreaPosition)
		{
			shrinkCountdownDuration = countdownTime;
			this.shrinkAreaPosition = shrinkAreaPosition;
			
			shrinkCountdownGameObject.SetActive(true);
			UpdateShrinkCountdownTimeText();
			
			// Unregistering and stopping before starting means a restart does not leave a second
			// callback or an old timer running.
			TimeManager.UnregisterTimerCallback(shrinkCountdownTimerId, TimeManagerOnShrinkCountdownTimer);
			TimeManager.StopTimer(shrinkCountdownTimerId);
			TimeManager.StartTimer(shrinkCountdownTimerId, 1f);
			TimeManager.RegisterTimerCallback(shrinkCountdownTimerId, TimeManagerOnShrinkCountdownTimer);
		}

		private void TimeManagerOnShrinkCountdownTimer(string timerId, float intervalSeconds)
		{
			// One tick happens per second. For countdownTime 3 the display shows 3, then 2, then
			// 1, and then hides; it never shows 0.
			shrinkCountdownDuration--;

			if (shrinkCountdownDuration == 0)
			{
				shrinkCountdownGameObject.SetActive(false);
				
				TimeManager.UnregisterTimerCallback(shrinkCountdownTimerId, TimeManagerOnShrinkCountdownTimer);
				TimeManager.StopTimer(shrinkCountdownTimerId);
			}
			else
			{
				UpdateShrinkCountdownTimeText();
			}
		}

		private void UpdateShrinkCountdownTimeText()
		{
			shrinkCountdownTimeText.text = DateUtils.TimespanToFormattedString(TimeSpan.FromSeconds(shrinkCountdownDuration));
		}
		
		public void ShowDropAlertCompass(float duration, Vector2 dropAreaPosition)
		{
			// At most one drop alert compass exists at a time.
			HideDropAlertCompass();

			dropAlertCompassView = UnityObjectUtils.InstantiateGameObjectWithComponent<CompassView>(compassPrefabGameObject, "CompassView", UIManager.GetCanvas(UILayer.Middlegroud));
			dropAlertCompassView.Init(dropAlertCompassView.gameObject.name, null, duration, dropAreaPosition);
		}
		
		public void InitShrinkCompass()
		{
			if (shrinkWarningCompassView == null)
			{
				shrinkWarningCompassView = UnityObjectUtils.InstantiateGameObjectWithComponent<ShrinkCompassView>(shrinkCompassPrefabGameObject, "ShrinkCompassView", UIManager.GetCanvas(UILayer.Middlegroud));
				// A compass created here is not passed to Init. A later ShowShrinkCompass takes
				// the Change path for it.
				shrinkWarningCompassView.gameObject.SetActive(false);
			}
		}

		public void ShowShrinkCompass(Vector3 position, float radius)
		{
			if (shrinkWarningCompassView == null)
			{
				shrinkWarningCompassView = UnityObjectUtils.InstantiateGameObjectWithComponent<ShrinkCompassView>(shrinkCompassPrefabGameObject, "ShrinkCompassView", UIManager.GetCanvas(UILayer.Middlegroud));
				// The world x and z are packed into the Vector2 as (x, z), matching how
				// shrinkAreaPosition is used in Update.
				shrinkWarningCompassView.Init(shrinkWarningCompassView.gameObject.name, null, 100000, new Vector2(position.x, position.z), radius);
				shrinkWarningCompassView.gameObject.SetActive(true);
			}
			else
			{
				shrinkWarningCompassView.Change(new Vector2(position.x, position.z), radius);
				shrinkWarningCompassView.gameObject.SetActive(true);
			}
			
		}

		public void HideDropAlertCompass()
		{
			if (dropAlertCompassView != null)
			{
				dropAlertCompassView.SafeDestroy();
				dropAlertCompassView = null;
			}
		}
		
		private void Update()
		{
			// This checks the active state of the countdown's own compass transform, not
			// shrinkWarningCompassView. shrinkAreaPosition.y holds a world z.
			if (shrinkCompassTransform.gameObject.activeSelf)
			{
				var cameraPosition = GameCamera.Instance.TargetPosition;
				var xOffset = cameraPosition.x - shrinkAreaPosition.x;
				var yOffset = cameraPosition.z - shrinkAreaPosition.y;
				// Example: with the camera due +x of the area, Atan2(0, positive) is 0, so the
				// angle is 90 and the z rotation becomes 136.
				var angle = Mathf.Atan2(yOffset, xOffset) * Mathf.Rad2Deg + 90f;
				shrinkCompassTransform.eulerAngles = new Vector3(0, 0, 46 + angle);
			}
		}
		
		protected override void OnDestroy()
		{
			base.OnDestroy();
			
			// The timer is stopped so its callback does not fire on a destroyed view.
			TimeManager.UnregisterTimerCallback(shrinkCountdownTimerId, TimeManagerOnShrinkCountdownTimer);
			TimeManager.StopTimer(shrinkCountdownTimerId);
		}
	}
}
