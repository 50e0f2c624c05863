/*
 * Shows one crate's health as a fill slider and a rounded number, kept above the crate's position
 * on the UI canvas. Init links it to a CrateView, positions it and activates it, and Update then
 * repositions it every frame. Show and Hide copy the base visibility onto the GameObject's active
 * state. InitReset clears the tween, the crate link and the scale so that a pooled instance can be
 * reused.
 */
namespace Pellabex.Outpost.Game.View
{
	using UnityEngine;
    using TMPro;
    using Pellabex.Parzival.UI;
    using Pellabex.Parzival.UI.View;

    public class CrateStatusView : BaseUIView {
        [SerializeField]
        private GumSlider healthBarFillSlider;
        [SerializeField]
        private TextMeshProUGUI healthText;

        /// <summary>
        /// Canvas units above the crate. The value is divided by AspectRatioFactor, the same factor
        /// EntityView applies to y.
        /// </summary>
        private const float YOffset = 55f;

        private CrateView crateView;

        /// <summary>
        /// The view starts inactive and only appears once Init links it to a crate.
        /// </summary>
        protected override void Awake() {
            base.Awake();
            gameObject.SetActive(false);
        }

        public void Init(string id, BaseUIView parent, CrateView crateView) {
            base.Init(id, parent);
            this.crateView = crateView;
            UpdatePosition();
            gameObject.SetActive(true);
        }

        protected override void InitReset() {
            base.InitReset();

            if (healthBarFillSlider != null) {
                healthBarFillSlider.ClearTween();
            }

            crateView = null;
            rectTransform.localScale = Vector3.one;
        }

        public override void Show(bool animated = false, bool recursively = true) {
            base.Show(animated, recursively);
            gameObject.SetActive(true);
        }

        public override void Hide(bool animated = false, bool recursively = true) {
            base.Hide(animated, recursively);
            gameObject.SetActive(false);
        }

        public override void Reset() {
            healthBarFillSlider.ClearTween();
        }

        public void UpdateHealthBarFill(float fill) {
            healthBarFillSlider.SetFill(fill, false, false);
        }

        public void UpdateMercenaryHealthText(float energy) {
            // The energy is rounded to the nearest whole number, so 12.6 is shown as 13.
            healthText.text = Mathf.RoundToInt(energy).ToString();
        }

        private void Update() {
            UpdatePosition();
        }

        public void UpdatePosition() {
            // Equals(null) also catches a crate GameObject that Unity has destroyed while the C#
            // reference is still held.
            if (crateView == null || crateView.gameObject.Equals(null))
                return;

            Vector2 pos = crateView.AnchoredPosition + new Vector2(0, YOffset / UIManager.AspectRatioFactor);

            // Skips the write when the position is unchanged within float tolerance.
            if (Mathf.Approximately(pos.x, rectTransform.anchoredPosition.x) && Mathf.Approximately(pos.y, rectTransform.anchoredPosition.y))
                return;

            rectTransform.anchoredPosition = pos;
        }
    }
}
