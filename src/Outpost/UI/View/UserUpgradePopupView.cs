/*
 * Plays a level-up animation when the popup opens. Init shows the previous level, hides the OK
 * button and the level-up label, and shrinks the starburst to zero. It then blocks input with a
 * disable overlay and starts one GoTweenFlow. The flow shakes the level text while the starburst
 * grows. When the shake ends, the text switches to the new level and Update starts spinning the
 * starburst. Afterwards the level pops, the gold and crate labels fly in one second apart, and a
 * padding tween delays the flow's end. Then the overlay is removed and the OK button appears, and
 * OnOkClick destroys the view.
 */
using Pellabex.Outpost.Model;
using Pellabex.Parzival.Localisation;
using Pellabex.Parzival.UI;
using Pellabex.Parzival.UI.View;
using Pellabex.Parzival.UnityObject;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Pellabex.Outpost.UI.View
{
	public class UserUpgradePopupView : BaseUIView
	{
		[SerializeField]
		private TMP_Text levelUpText;

		[SerializeField]
		private TMP_Text levelText;

		[SerializeField]
		private Transform levelContainer;

		[SerializeField]
		private GameObject starburst;

		[SerializeField]
		private TMP_Text goldRewardText;

		[SerializeField]
		private TMP_Text crateRewardText;

		[SerializeField]
		private Button okButton;

		[SerializeField]
		private TMP_Text okButtonLabelText;

		/// <summary>
		/// Level before the upgrade, taken as AppUser.Level - 1; the new level is shown as this
		/// plus one.
		/// </summary>
		private uint currentLevel;
		private GoTweenFlow upgradeTweenFlow;
		/// <summary>
		/// Set when the shake finishes and read by Update on every frame to rotate the starburst.
		/// </summary>
		private bool startStarburstSpin;

		/// <summary>
		/// Timeline in seconds: shake and starburst growth run 0–2, the pop-in starts at 2, gold at
		/// 3, crate at 4, and the 0.5 padding tween at 5, so the OK button appears at about 5.5.
		/// </summary>
		private const float shakeDuration = 2.0f;
		private const float popInDuration = 0.1f;
		private const float flyInDuration = 0.5f;
		private const float buttonRevealDelay = 0.5f;
		private const float shakeMagnitude = 10;
		private const float popInScale = 1.5f;

		public override void Init (string id, BaseUIView parent)
		{
			base.Init (id, parent);

			currentLevel = AppUser.Instance.Level - 1;
			startStarburstSpin = false;

			LocalisationManager.ApplyLocaleId (levelUpText, "user_level_up_label");
			LocalisationManager.ApplyLiteral (levelText, currentLevel.ToString ());
			LocalisationManager.ApplyLocaleId (goldRewardText, "user_level_up_gold_label");
			LocalisationManager.ApplyLocaleId (crateRewardText, "user_level_up_reward_label");
			LocalisationManager.ApplyLocaleId (okButtonLabelText, "option_accept");

			// These stay hidden until the shake finishes (label) or the whole flow finishes
			// (button).
			okButton.gameObject.SetActive (false);
			levelUpText.gameObject.SetActive (false);
			// Starting at zero scale lets the scaleTo tween grow the starburst to 0.8 during the
			// shake.
			starburst.transform.localScale = Vector3.zero;

			// Keeps the screen from taking input during the animation; OnUpgradeFlowComplete hides
			// it.
			UIManager.ShowDisableOverlay (UILayer.Foreground, 2);

			StartUpgradeFlow ();
		}

		private void StartUpgradeFlow ()
		{
			upgradeTweenFlow = new GoTweenFlow ();

			var shakeLevelTween = levelText.gameObject.transform.shake (shakeDuration, new Vector3 (shakeMagnitude, shakeMagnitude), GoShakeType.Position, 1, false);
			shakeLevelTween.setOnCompleteHandler (OnLevelShakeComplete);

			var scaleStarburstTween = starburst.transform.scaleTo (shakeDuration, new Vector3 (0.8f, 0.8f), false);

			GoTweenConfig popInLevelConfig = new GoTweenConfig ();
			popInLevelConfig.scale (new Vector3 (popInScale, popInScale), false);
			// Two PingPong iterations scale the level container up to 1.5 and back down again,
			// taking 0.2 seconds in total.
			popInLevelConfig.setIterations (2);
			popInLevelConfig.setEaseType (GoEaseType.CircOut);
			popInLevelConfig.loopType = GoLoopType.PingPong;

			var popinLevelTween = Go.to (levelContainer, popInDuration, popInLevelConfig);

			var goldTransform = goldRewardText.gameObject.transform;
			// Moving the label one reference width left of x 0, with y unchanged, makes it slide
			// in from off screen to x 0.
			goldTransform.localPosition = new Vector3 (-UIManager.ReferenceWidth, goldTransform.localPosition.y);
			var flyInGoldTween = Go.to (goldTransform, flyInDuration, new GoTweenConfig ().vector3Prop ("localPosition", new Vector3 (0, goldTransform.localPosition.y), false).setEaseType (GoEaseType.BounceInOut));

			var crateTransform = crateRewardText.gameObject.transform;
			crateTransform.localPosition = new Vector3 (-UIManager.ReferenceWidth, crateTransform.localPosition.y);
			var flyInCrateTween = Go.to (crateRewardText.gameObject.transform, flyInDuration, new GoTweenConfig ().vector3Prop ("localPosition", new Vector3 (0, crateTransform.localPosition.y), false).setEaseType (GoEaseType.BounceInOut));

			upgradeTweenFlow.insert (0, shakeLevelTween);
			upgradeTweenFlow.insert (0, scaleStarburstTween);
			upgradeTweenFlow.insert (shakeDuration, popinLevelTween);
			upgradeTweenFlow.insert (shakeDuration + 1, flyInGoldTween);
			upgradeTweenFlow.insert (shakeDuration + 2, flyInCrateTween);
			// An empty tween on this transform adds no motion and only pushes the flow's
			// completion, and with it the OK button, back by buttonRevealDelay.
			upgradeTweenFlow.insert (shakeDuration + 3, new GoTween (transform, buttonRevealDelay, new GoTweenConfig (), null));
			upgradeTweenFlow.setOnCompleteHandler (OnUpgradeFlowComplete);

			upgradeTweenFlow.play ();
		}

		private void OnLevelShakeComplete (AbstractGoTween tween)
		{
			tween?.destroy ();

			// From here on the label shows the new level.
			LocalisationManager.ApplyLiteral (levelText, (currentLevel + 1).ToString ());
			levelUpText.gameObject.SetActive (true);

			startStarburstSpin = true;
		}

		private void OnUpgradeFlowComplete (AbstractGoTween tween)
		{
			UIManager.HideDisableOverlay ();

			okButton.gameObject.SetActive (true);

			tween?.destroy ();
		}

		private void Update ()
		{
			if (startStarburstSpin)
			{
				// Rotates one degree per frame, so the spin speed depends on the frame rate.
				starburst.transform.Rotate (0, 0, 1);
			}
		}

		[UsedImplicitly]
		public void OnOkClick ()
		{
			// Clicks are ignored while the view is not Active.
			if (!Active)
			{
				return;
			}

			startStarburstSpin = false;

			this.SafeDestroy ();
		}
	}
}
