/*
 * Plays a short reward animation for gold, gems or XP. Init turns the gain into one to ten icon
 * copies, builds a single GoTweenFlow timeline and plays it. The copies burst outward from the
 * start point, then fly one after another to the target position. Each copy is removed on arrival
 * and flashes a white icon, while a count-up tween rolls the on-screen number from the old value
 * to the new one and pulses its scale. When the whole flow completes, an XP gain may raise
 * UserLevelUp, and the view destroys its extra icons and its own GameObject. For XP, both
 * quantities are first made relative to the current level's configured XP.
 */
using Pellabex.Outpost.Model;
using Pellabex.Outpost.Model.Config;
using System;
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace Pellabex.Outpost.UI.View
{
	public class CurrencyExplosionView : MonoBehaviour
	{
		[SerializeField]
		private Image goldIcon;
		[SerializeField]
		private Image gemIcon;
		[SerializeField]
		private Image xpIcon;
		[SerializeField]
		private Image whiteGoldIcon;
		[SerializeField]
		private Image whiteGemIcon;
		[SerializeField]
		private Image whiteXPIcon;
		[SerializeField]
		private Image whiteGlow;
		[SerializeField]
		private TextMeshProUGUI incText;
		/// <summary>
		/// Number of icon copies animated, set once in Init to the raw gain clamped to the range
		/// MIN_CURRENCY_ADD to MAX_CURRENCY_ADD.
		/// </summary>
		public int NumCurrencyToAdd { get; private set; }
		public Vector3 TargetPosition { get; private set; }
		/// <summary>
		/// Value written by the count-up tween, which finds it by property name, and shown by
		/// SetAmountText; it starts at the stored old quantity.
		/// </summary>
		public int DynamicNumber { get; set; }

		private Image icon;
		private string currencyType;
		private Slider slider;

		public const string SOFT_TYPE = "gold";
		public const string HARD_TYPE = "gems";
		public const string XP_TYPE = "xp";

		/// <summary>
		/// Tints for the "+N" label: XP sets the whole text colour, while gold and gems set only
		/// the TextMeshPro face colour.
		/// </summary>
		private Color xpTextColor = new Color(0, 0.95f, 1);
		private Color goldTextColor = new Color(1, 0.95f, 0.67f);
		private Color gemsTextColor = new Color(1, 0.75f, 1);

		private const int MAX_CURRENCY_ADD = 10;
		private const int MIN_CURRENCY_ADD = 1;
		/// <summary>
		/// Bounds, in local units, of the ring around the start point where the icon copies land
		/// during the burst.
		/// </summary>
		private const float MIN_RADIUS = 30;
		private const float MAX_RADIUS = 90;
		/// <summary>
		/// Timeline values in seconds: bursts start 0.06 s apart, the fly-in begins 0.3 s after the
		/// last burst start, and copies leave 0.04 s apart.
		/// </summary>
		private const float DISPERSE_TWEEN_DURATION = 0.5f;
		private const float MOVE_TWEEN_DURATION = 0.5f;
		private const float DISPERSE_DELAY = 0.06f;
		private const float MOVE_START_DELAY = 0.3f;
		private const float ITERATION_DELAY = 0.04f;

		private Transform[] currencyItems;
		private GoTweenFlow currencyAddAnim;
		/// <summary>
		/// Static copy of the icon shown at the target; it is created only for gold and gems.
		/// </summary>
		private Image endIcon;
		/// <summary>
		/// Starts as the white version of the icon; for gold and gems, SetUpEndIcon replaces it
		/// with a clone placed at the target.
		/// </summary>
		private Image flashIcon;
		public event UserLevelUpEventHandler UserLevelUp;
		public delegate void UserLevelUpEventHandler(int prevXp, int newXp, int prevLevel, int nextLevel);
		private GoTweenFlow countUpTweenFlow;
		private TextMeshProUGUI numberTarget;
		/// <summary>
		/// Quantities as passed to Init, except that for XP both have the current level's
		/// configured XP subtracted.
		/// </summary>
		private int oldQuantity;
		private int newQuantity;

		public void Init(Transform parent, int oldQuantity, int newQuantity, Vector3 startPos, Vector3 targetPos, string currencyType, TextMeshProUGUI numberTarget, Slider slider = null)
		{
			// The world position is set before reparenting, so the start point survives the change
			// of parent; the local z is then zeroed and the scale reset.
			transform.position = startPos;
			transform.SetParent(parent);
			transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, 0);
			transform.localScale = Vector3.one;

			// Looked up for every currency type but used only for XP. Passing 1500 and 1800 with a
			// LevelXp of 1000 stores 500 and 800.
			var configLevel = ConfigManager.ConfigModel.GetUserLevelByLevel((int)AppUser.Instance.Level).LevelXp;
			this.oldQuantity = currencyType == XP_TYPE ? oldQuantity - configLevel : oldQuantity;
			this.newQuantity = currencyType == XP_TYPE ? newQuantity - configLevel : newQuantity;
			this.currencyType = currencyType;
			this.numberTarget = numberTarget;
			this.slider = slider;
			whiteGlow.transform.localPosition = Vector3.zero;
			whiteGlow.transform.localScale = Vector3.zero;
			// The icon count uses the raw arguments, since the XP offset cancels out in the
			// difference. A gain of 250 gives 10 icons and a gain of 3 gives 3; no gain, or a
			// loss, still gives 1.
			var diff = newQuantity - oldQuantity;
			if (diff > MAX_CURRENCY_ADD)
			{
				diff = MAX_CURRENCY_ADD;
			}
			if (diff < MIN_CURRENCY_ADD)
			{
				diff = MIN_CURRENCY_ADD;
			}
			NumCurrencyToAdd = diff;
			TargetPosition = targetPos;

			// Icons must be chosen before the timeline is built, because CreateCurrencyItem clones
			// the chosen icon.
			SetCurrencyIcons();

			BuildCurrencyTweenFlow();

			// The label shows the full, unclamped gain, so a gain of 250 reads "+250" even though
			// only 10 icons fly.
			incText.text = "+" + (this.newQuantity - this.oldQuantity).ToString("N0");
			incText.transform.parent.SetAsLastSibling();
			incText.gameObject.SetActive(true);
			incText.transform.localPosition = Vector3.zero;

			if (currencyType == XP_TYPE)
			{
				incText.color = xpTextColor;
			}
			else
			{
				if (currencyType == SOFT_TYPE)
				{
					incText.faceColor = goldTextColor;
				}
				else if (currencyType == HARD_TYPE)
				{
					incText.faceColor = gemsTextColor;
				}
				// Gold and gems get a static icon and a hidden flash clone at the target; XP keeps
				// the serialized white XP icon as its flash target.
				SetUpEndIcon();
			}

			// The flow runs once, and OnCurrencyAnimComplete ends it by destroying this object.
			currencyAddAnim.play();
		}

		private void SetCurrencyIcons()
		{
			// Any type other than gold or gems, including an unknown string, falls back to the XP
			// icons.
			switch (currencyType)
			{
				case SOFT_TYPE:
					icon = goldIcon;
					flashIcon = whiteGoldIcon;
					break;
				case HARD_TYPE:
					icon = gemIcon;
					flashIcon = whiteGemIcon;
					break;
				default:
					icon = xpIcon;
					flashIcon = whiteXPIcon;
					break;
			}
			icon.SetNativeSize();
		}

		private void BuildCurrencyTweenFlow()
		{
			currencyAddAnim = new GoTweenFlow();
			// At time 0 the glow grows to full scale over 0.5 s.
			currencyAddAnim.insert(0, whiteGlow.transform.scaleTo(.5f, 1));
			CreateCurrencyItems();
			CreateDisperseTweens();
			CreateMovementTweens();
			currencyAddAnim.setOnCompleteHandler(OnCurrencyAnimComplete);
		}

		private void CreateCurrencyItems()
		{
			currencyItems = new Transform[NumCurrencyToAdd];
			for (var i = 0; i < NumCurrencyToAdd; i++)
			{
				currencyItems[i] = CreateCurrencyItem();
			}
		}

		private void CreateDisperseTweens()
		{
			for (var i = 0; i < NumCurrencyToAdd; i++)
			{
				// Each copy gets its own direction in whole degrees and a distance between 30 and
				// 90, so the burst lands on a ring rather than at one point.
				var randomAngle = Random.Range(0, 360);
				var randomRadian = randomAngle * Mathf.Deg2Rad;
				var randomRadiius = Random.Range(MIN_RADIUS, MAX_RADIUS);
				var xPos = Mathf.Cos(randomRadian) * randomRadiius;
				var yPos = Mathf.Sin(randomRadian) * randomRadiius;
				var dispersePos = new Vector3(xPos, yPos, 0);
				var disperseTween = CreateCurrencyDisperseTween(currencyItems[i], dispersePos);
				// Copy i starts its burst at 0.06*(i+1) s, so 10 copies start between 0.06 s and
				// 0.6 s.
				currencyAddAnim.insert(DISPERSE_DELAY * (i + 1), disperseTween);
			}
		}

		private void CreateMovementTweens()
		{
			// The fly-in starts 0.3 s after the last burst start, which is 0.9 s for 10 copies.
			float startDelay = DISPERSE_DELAY * NumCurrencyToAdd + MOVE_START_DELAY;
			// The glow shrink and the count-up both begin at startDelay + 0.5 s, which is 1.4 s
			// for 10 copies and close to the first arrival at 1.44 s. The glow shrinks over 0.04 s
			// per copy.
			currencyAddAnim.insert(startDelay + MOVE_TWEEN_DURATION, whiteGlow.transform.scaleTo(ITERATION_DELAY * NumCurrencyToAdd, 0));
			currencyAddAnim.insert(startDelay + MOVE_TWEEN_DURATION, GetCountUpTween());
			for (var i = 0; i < NumCurrencyToAdd; i++)
			{
				// Copy i leaves at startDelay + 0.04*(i+1) and arrives 0.5 s later, so 10 copies
				// arrive between 1.44 s and 1.8 s.
				currencyAddAnim.insert(startDelay + ITERATION_DELAY * (i + 1), CreateCurrencyMoveTween(currencyItems[i]));
			}
		}

		private GoTweenFlow GetCountUpTween()
		{
			// Reset before the tween is built so the count-up starts from the old value.
			DynamicNumber = oldQuantity;
			countUpTweenFlow = new GoTweenFlow();
			var updateConfig = new GoTweenConfig();
			updateConfig.onUpdate(OnNumberTweenUpdate);
			// Tweens DynamicNumber to newQuantity over 0.5 s; every update rewrites the number
			// text.
			updateConfig.intProp(nameof(DynamicNumber), newQuantity);
			var updateEndConfig = new GoTweenConfig();
			updateEndConfig.onUpdate(OnNumberTweenUpdate);
			updateEndConfig.loopType = GoLoopType.PingPong;
			updateEndConfig.easeType = GoEaseType.QuintOut;
			// In parallel, the number's transform pulses toward 1.1 scale, with one ping-pong
			// iteration per copy lasting 0.5/N s each. The pulses therefore fill the same 0.5 s as
			// the count-up, for example 0.05 s each for 10 copies.
			updateEndConfig.scale(1.1f);
			updateEndConfig.setIterations(NumCurrencyToAdd);
			var tweenNumberValue = Go.to(this, MOVE_TWEEN_DURATION, updateConfig);
			var tweenText = Go.to(numberTarget.transform, MOVE_TWEEN_DURATION / NumCurrencyToAdd, updateEndConfig);
			countUpTweenFlow.autoRemoveOnComplete = true;
			countUpTweenFlow.setOnCompleteHandler(OnCountUpTweenComplete);
			countUpTweenFlow.insert(0, tweenNumberValue);
			countUpTweenFlow.insert(0, tweenText);
			return countUpTweenFlow;
		}

		private void OnCountUpTweenComplete(AbstractGoTween obj)
		{
			// After the inner flow is destroyed, the text is written once more so it ends on the
			// final value.
			ClearTextTween();
			SetAmountText();

		}

		private void ClearTextTween()
		{
			if (countUpTweenFlow != null)
			{
				countUpTweenFlow.destroy();
				countUpTweenFlow = null;
			}
		}

		private void OnNumberTweenUpdate(AbstractGoTween obj)
		{
			SetAmountText();
		}

		private void SetAmountText()
		{
			// Below max level, XP shows "current/next" with the XP needed within the level, and the
			// slider moves only while the value is under that threshold.
			if (currencyType == XP_TYPE && !AppUser.Instance.IsMaxLevel)
			{
				var levelXP = AppUser.Instance.CurrentLevelXp;
				numberTarget.text = $"{DynamicNumber.ToString("N0", CultureInfo.InvariantCulture)}/{levelXP.ToString()}";
				// With levelXP at 1000, a value of 250 sets the slider to 0.25.
				if (DynamicNumber < levelXP && slider != null)
				{
					slider.value = DynamicNumber / (float)levelXP;
				}
			}
			else
			{
				// Gold, gems, and XP at max level show only the number, grouped with
				// invariant-culture separators.
				numberTarget.text = DynamicNumber.ToString("N0", CultureInfo.InvariantCulture);
			}
		}

		private Transform CreateCurrencyItem()
		{
			// Copies are children of this view at 0.8 scale and start at its centre.
			var copy = Instantiate(icon).transform;
			copy.SetParent(transform);
			copy.localScale = new Vector3(0.8f, 0.8f, 1);
			copy.localPosition = Vector3.zero;
			copy.gameObject.SetActive(true);
			return copy;
		}

		private GoTween CreateCurrencyDisperseTween(Transform currencyTransform, Vector3 dispersePosition)
		{
			var tween = currencyTransform.localPositionTo(DISPERSE_TWEEN_DURATION, dispersePosition);
			tween.easeType = GoEaseType.ExpoOut;
			tween.autoRemoveOnComplete = false;
			return tween;
		}

		private GoTween CreateCurrencyMoveTween(Transform currencyTransform)
		{
			var tween = currencyTransform.positionTo(MOVE_TWEEN_DURATION, TargetPosition);
			tween.easeType = GoEaseType.ExpoIn;
			// Each copy's arrival is handled on its own in OnCurrencyIterationComplete.
			tween.setOnCompleteHandler(OnCurrencyIterationComplete);
			return tween;
		}

		private void TriggerFlashTween()
		{
			// Snapping alpha to 0 first restarts the fade, so every arrival produces a visible
			// flash even if the previous fade has finished.
			flashIcon.CrossFadeAlpha(0, 0, false);
			flashIcon.CrossFadeAlpha(1, 0.1f, false);
		}

		private void OnCurrencyIterationComplete(AbstractGoTween tween)
		{
			// The tween's target is the copy's Transform, so the cast recovers it; the copy is
			// destroyed on arrival and its tween discarded.
			Destroy(((Transform)((GoTween)tween).target).gameObject);
			tween.destroy();
			TriggerFlashTween();
		}
		private void SetUpEndIcon()
		{
			// The end icon and the flash clone are parented to this view but placed in world space
			// at TargetPosition.
			endIcon = Instantiate(icon);
			endIcon.transform.SetParent(transform);
			endIcon.transform.position = TargetPosition;
			endIcon.transform.localScale = new Vector3(0.8f, 0.8f, 1);
			endIcon.gameObject.SetActive(true);

			// flashIcon is overwritten by its clone, which stays fully transparent until
			// TriggerFlashTween fades it in.
			flashIcon = Instantiate(flashIcon);
			flashIcon.transform.SetParent(transform);
			flashIcon.transform.position = TargetPosition;
			flashIcon.transform.localScale = new Vector3(0.8f, 0.8f, 1);
			flashIcon.CrossFadeAlpha(0, 0, false);
			flashIcon.gameObject.SetActive(true);
		}

		private void OnCurrencyAnimComplete(AbstractGoTween tween)
		{
			// The level-up is raised only when the level-relative new XP reaches the XP needed
			// within the level, and only if a handler is attached.
			if (currencyType == XP_TYPE && !AppUser.Instance.IsMaxLevel)
			{
				CheckForFighterLevelUp();
			}
			if (currencyType != XP_TYPE)
			{
				SetUpEndIcon();
			}
			Destroy();
		}

		private void CheckForFighterLevelUp()
		{
			// Both sides of the test are level-relative: if Init stored 800 and CurrentLevelXp is
			// 700, the event fires with the current level and the level after it.
			var levelXP = AppUser.Instance.CurrentLevelXp;
			if (newQuantity >= levelXP && UserLevelUp != null)
			{
				UserLevelUp(oldQuantity, newQuantity, (int)AppUser.Instance.Level, (int)AppUser.Instance.Level + 1);
			}
		}

		void Destroy()
		{
			// Releases the end icon and the flash image, then this GameObject, which ends the
			// animation.
			if (endIcon != null)
			{
				Destroy(endIcon.gameObject);
			}
			if (flashIcon != null)
			{
				Destroy(flashIcon.gameObject);
			}
			Destroy(gameObject);
		}
	}
}
