/*
 * Floating health bar for one turret. It holds a health slider, a number and a team-coloured fill
 * sprite, and follows the turret's anchored UI position every frame. It stays inactive from Awake
 * until Init links it to a TurretView and switches it on.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Pellabex.Parzival.UI.View;

namespace Pellabex.Outpost.Game.View
{
	public class TurretStatusView : BaseUIView
    {
		[SerializeField] private Image healthBarFillImage;
		[SerializeField] private GumSlider healthBarFillSlider;
		[SerializeField] private TextMeshProUGUI healthText;
        [SerializeField] private Sprite teamHPBarSprite;
        [SerializeField] private Sprite enemyHPBarSprite;

        private const float YOffset = 55f;

        private TurretView turretView;

        protected override void Awake()
        {
            base.Awake();

            gameObject.SetActive(false);
        }

        public void Init(string id, BaseUIView parent, TurretView turretView, bool showAsSecondaryTeam)
        {
            base.Init(id, parent);

            this.turretView = turretView;
			// Secondary-team turrets get the enemy sprite; all others get the team sprite.
			healthBarFillImage.sprite = showAsSecondaryTeam ? enemyHPBarSprite : teamHPBarSprite;
            UpdatePosition();

			gameObject.SetActive(true);
        }

        protected override void InitReset()
        {
            base.InitReset();

            turretView = null;
            rectTransform.localScale = Vector3.one;
        }

        public override void Show (bool animated = false, bool recursively = true)
        {
            base.Show (animated, recursively);
            gameObject.SetActive(true);
        }

        public override void Hide (bool animated = false, bool recursively = true)
        {
            base.Hide (animated, recursively);
            gameObject.SetActive(false);
        }

        public override void Reset ()
        {
            // Only stops the slider's running tween.
            healthBarFillSlider.ClearTween();
        }

        public void UpdateHealthBarFill(float fill)
        {
            healthBarFillSlider.SetFill(fill, false, false);
        }

        public void UpdateMercenaryHealthText(float energy)
        {
            // Mathf.RoundToInt sends halves to the even integer: 12.5 shows as 12 and 13.5 as 14.
            healthText.text = Mathf.RoundToInt(energy).ToString();
        }

        private void Update()
        {
            UpdatePosition();
        }

        public void UpdatePosition()
        {
            // The second check covers a turret whose GameObject has been destroyed, which Unity's
            // equality reports as null.
            if (turretView == null || turretView.gameObject.Equals(null))
                return;

            // The 55-unit lift above the turret is divided by AspectRatioFactor; a factor of 1.1
            // gives 50.
            rectTransform.anchoredPosition = turretView.AnchoredPosition + new Vector2(0f, YOffset / Parzival.UI.UIManager.AspectRatioFactor);
        }
    }
}
