/*
 * Drives the special-weapon button through charging, charged, active and flare layouts. Callers
 * push states through SwitchState, or raise Fill, which turns Charging into Charged once it
 * reaches 1; each real switch records the state it left so that Inactive and RestorePreviousState
 * can return to it. Each layout sets whether the button is clickable, which sprites it shows, and
 * which of the charging and active images are visible.
 */
using Pellabex.Parzival.UI.View;
using UnityEngine;
using UnityEngine.UI;

namespace Pellabex.Outpost.Game.View.UI
{
	public enum SpecialWeaponButtonViewState
	{
		None,
		Charging,
		Charged,
		Active,
		Flare,
		// Requests rather than layouts: Consume (the special shot was fired) starts charging again,
		// Inactive (special fire switched off unused) goes back to the state before Active.
		Consume,
		Inactive
	}

	public class SpecialWeaponButtonView : BaseUIView
	{
		[SerializeField] private Button button;
		[SerializeField] private Image fillImage;
		[SerializeField] private Image normalBG;
		[SerializeField] private Image activeBG;
		[SerializeField] private Image chargingImage;
		[SerializeField] private Image activeImage;
		[SerializeField] private Sprite specialInactiveImage;
		[SerializeField] private Sprite specialActiveImage;
		[SerializeField] private Sprite flareInactiveImage;
		[SerializeField] private Sprite flareActiveImage;
		
		/// <summary>
		/// The state before the last real change; a request for the current state leaves it
		/// untouched.
		/// </summary>
		private SpecialWeaponButtonViewState previousState;

		public SpecialWeaponButtonViewState State { get; private set; }

		public float Fill
		{
			set
			{
				fillImage.fillAmount = Mathf.Clamp01(value);
				// Compares the unclamped value, so 1.2 also completes charging; in other states
				// the fill only redraws.
				if (value >= 1f && State == SpecialWeaponButtonViewState.Charging)
				{
					SwitchState(SpecialWeaponButtonViewState.Charged);
				}
			}

			get { return fillImage.fillAmount; }
		}

		protected override void Awake()
		{
			base.Awake();
			Init(this.gameObject.name, null);
		}

		public override void Init(string id, BaseUIView parent)
		{
			base.Init(id, parent);

			// State starts as None, so this first switch records previousState = None.
			SwitchState(SpecialWeaponButtonViewState.Charging);

			fillImage.fillAmount = 0f;
			activeImage.gameObject.SetActive(false);
		}

		public override void Enable(bool recursively = true)
		{
			base.Enable(recursively);

			button.interactable = true;
		}

		public override void Disable(bool recursively = true)
		{
			base.Disable(recursively);

			button.interactable = false;
		}

		public override void Show(bool animated = false, bool recursively = true)
		{
			base.Show(animated, recursively);
			this.gameObject.SetActive(true);
		}

		public override void Hide(bool animated = false, bool recursively = true)
		{
			base.Hide(animated, recursively);
			this.gameObject.SetActive(false);
		}

		public void SwitchState(SpecialWeaponButtonViewState newState)
		{
			// Consume and Inactive are never stored: from Charged, Active records previousState =
			// Charged; an Inactive request then maps to Charged, and that switch records Active as
			// previous.
			if (newState == SpecialWeaponButtonViewState.Consume)
				newState = SpecialWeaponButtonViewState.Charging;
			if (newState == SpecialWeaponButtonViewState.Inactive)
				newState = previousState;

			// Returning early keeps previousState pointing at the last real change.
			if (State == newState)
				return;

			previousState = State;
			State = newState;

			switch (State)
			{
				case SpecialWeaponButtonViewState.Charging:
					Disable();
					SetButtonSprites(specialInactiveImage, specialActiveImage);
					chargingImage.gameObject.SetActive(true);
					activeImage.gameObject.SetActive(false);
					break;
				case SpecialWeaponButtonViewState.Charged:
					Enable();
					fillImage.fillAmount = 1f;
					SetButtonSprites(specialInactiveImage, specialActiveImage);
					chargingImage.gameObject.SetActive(true);
					activeImage.gameObject.SetActive(true);
					break;
				case SpecialWeaponButtonViewState.Active:
					// Active keeps whichever sprites the state before it set.
					Disable();
					chargingImage.gameObject.SetActive(false);
					activeImage.gameObject.SetActive(true);
					break;
				case SpecialWeaponButtonViewState.Flare:
					Enable();
					fillImage.fillAmount = 1f;
					SetButtonSprites(flareInactiveImage, flareActiveImage);
					chargingImage.gameObject.SetActive(true);
					activeImage.gameObject.SetActive(false);
					break;
			}
		}
		
		private void SetButtonSprites(Sprite inactive, Sprite active)
		{
			chargingImage.sprite = inactive;
			activeImage.sprite = active;
			// Sizes the active image to its sprite's pixel rect.
			activeImage.rectTransform.sizeDelta = new Vector2(active.rect.width, active.rect.height);
		}

		public void RestorePreviousState()
		{
			SwitchState(previousState);
		}
	}
}
