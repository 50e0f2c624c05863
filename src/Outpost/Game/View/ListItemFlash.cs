/*
 * Animates one UI list item. On reveal it grows from zero to its laid-out size and can also fade a
 * highlight overlay out. On removal it either shrinks while fading its background and text, or
 * slides left, and then raises OutroComplete. The Go tween library drives the public float
 * properties by name, and the update handlers copy those values into the rect's sizeDelta and the
 * image alphas every frame. Reset and OnDestroy stop any flow still running.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Pellabex.Outpost.Game.View
{
    public class ListItemFlash : MonoBehaviour
    {
        [SerializeField]
        private Image bgImage;
        [SerializeField]
        private Image highlightImage;

        [SerializeField]
        private float introTime = 0.3f;
        [SerializeField]
        private float highlightIntensity = 0.5f;

        [SerializeField]
        private float fadeDuration = 1f;

        private RectTransform rectTransform;
        /// <summary>
        /// appearTweenFlow holds the reveal and deathTween holds either removal animation; each is
        /// destroyed and nulled by its Clear method.
        /// </summary>
        private GoTweenFlow appearTweenFlow;
        private GoTweenFlow deathTween;

        private TextMeshProUGUI textBody;
        private TextMeshProUGUI[] textList;

        public event FadeCompleteEventHandler OutroComplete;
        public delegate void FadeCompleteEventHandler(ListItemFlash source);

        /// <summary>
        /// These three properties are the tween targets: their names must match the strings given
        /// to floatProp, or the tweens will not drive them.
        /// </summary>
        public float tempWidth { get; set; }
        public float tempHeight { get; set; }
        public float alphaTarget { get; set; }

        private void Awake()
        {
            // Get a reference to RectTransform
            rectTransform = gameObject.GetComponent<RectTransform>();
            // Initialize our dimensions
            ResetDimensions();
        }

        public void ResetDimensions()
        {
            tempWidth = 0f;
            tempHeight = 0f;
        }

        public void SetTextBody(TextMeshProUGUI textBody)
        {
            this.textBody = textBody;
        }

        public void SetTextList(TextMeshProUGUI[] textList)
        {
            this.textList = textList;
        }

        /// <summary>
        /// The order matters. The layout rebuild gives the rect its final size, and the tween reads
        /// that as its target while zeroing the temps. The fitter is then switched off so it cannot
        /// overwrite the sizeDelta the tween drives. Last, the rect is set to 0×0 at once so the
        /// item starts collapsed.
        /// </summary>
        public void RevealMessage(bool flash = false)
        {
            RefreshLayout();
            CreateAppearTween(flash);
            DisableContentFitter();
            SetRectSizeDelta();
        }

        public void RefreshLayout()
        {
            // The item is rebuilt first and then its parent, so the item needs a parent with a
            // RectTransform.
            LayoutRebuilder.ForceRebuildLayoutImmediate(gameObject.GetComponent<RectTransform>());
            LayoutRebuilder.ForceRebuildLayoutImmediate(transform.parent.gameObject.GetComponent<RectTransform>());
        }

        #region Animation

        private void DisableContentFitter()
        {
            var cSF = gameObject.GetComponent<ContentSizeFitter>();

            // An item without a ContentSizeFitter is left as it is.
            if (cSF != null)
            {
                cSF.enabled = false;
            }
        }

        private void CreateAppearTween(bool flash)
        {
            // Create tween flow
            appearTweenFlow = new GoTweenFlow();

            // Create and insert dimension tween
            CreateSizeTween();

            // Create and insert flash tween
            if (flash)
            {
                CreateFlashTween();
            }

            appearTweenFlow.setOnUpdateHandler(OnAppearTweenUpdate);
            appearTweenFlow.setOnCompleteHandler(OnAppearTweenComplete);
            appearTweenFlow.play();
        }

        private void CreateSizeTween()
        {
            // Starting from zero makes the reveal always grow from nothing; for example, a rect
            // laid out at 300×40 goes from 0×0 to 300×40 over introTime with ExpoOut easing.
            tempWidth = 0f;
            tempHeight = 0f;

            var config = new GoTweenConfig();
            config.easeType = GoEaseType.ExpoOut;
            config.floatProp("tempWidth", rectTransform.rect.width);
            config.floatProp("tempHeight", rectTransform.rect.height);
            appearTweenFlow.insert(0f, Go.to(this, introTime, config));
        }

        private void CreateFlashTween()
        {
            // The overlay starts at highlightIntensity (0.5 by default) and falls linearly to 0.
            // It runs over the same introTime and in parallel with the size tween, since both are
            // inserted at time 0.
            alphaTarget = highlightIntensity;

            var config = new GoTweenConfig();
            config.easeType = GoEaseType.Linear;
            config.floatProp("alphaTarget", 0f);

            appearTweenFlow.insert(0f, Go.to(this, introTime, config));
        }

        private void OnAppearTweenUpdate(AbstractGoTween obj)
        {
            SetRectSizeDelta();
            Pellabex.Utils.ColorUtils.SetImageTransparency(highlightImage, alphaTarget);
        }

        private void SetRectSizeDelta()
        {
            rectTransform.sizeDelta = new Vector2(tempWidth, tempHeight);
        }

        public void OnAppearTweenComplete(AbstractGoTween tween)
        {
            // Once the reveal ends, the highlight image is switched off and the reveal flow is
            // destroyed.
            ClearHighlight();
            ClearTweenFlow();
        }

        public void MoveAndDestroy()
        {
            CreateDeathTweenMove();
        }

        public void FadeAndDestroy()
        {
            CreateDeathTweenFade();
        }

        private void CreateDeathTweenFade()
        {
            if (rectTransform != null)
            {
                // The shrink starts from the item's current size and background alpha, so it
                // continues from where the item is now.
                tempHeight = rectTransform.rect.height;
                tempWidth = rectTransform.rect.width;
                alphaTarget = bgImage.color.a;

                deathTween = new GoTweenFlow();
                GoTweenConfig config = new GoTweenConfig();
                config.easeType = GoEaseType.SineIn;
                config.floatProp("tempWidth", 0);
                config.floatProp("tempHeight", 0);
                // Both tweens wait introTime and then run for fadeDuration; with the defaults that
                // is 0.3 s of stillness, then 1 s in which size eases in to 0×0 and alpha eases
                // out to 0.
                config.delay = introTime;
                
                GoTweenConfig config2 = new GoTweenConfig();
                config2.easeType = GoEaseType.ExpoOut;
                config2.floatProp("alphaTarget", 0f);
                config2.delay = introTime;
                
                deathTween.insert(0, Go.to(this, fadeDuration, config));
                deathTween.insert(0, Go.to(this, fadeDuration, config2));
                deathTween.setOnUpdateHandler(OnDeathTweenScaleUpdate);
                deathTween.setOnCompleteHandler(OnDeathTweenComplete);
                deathTween.play();
            }
        }

        private void CreateDeathTweenMove()
        {
            if (rectTransform != null)
            {
                tempWidth = rectTransform.rect.width;

                deathTween = new GoTweenFlow();
                GoTweenConfig config = new GoTweenConfig();
                config.easeType = GoEaseType.SineIn;
                // The target is three widths to the left of the current x, with y kept and z set
                // to 0; for example, a 200-wide item at x = 0 slides to x = -600. Size and alpha
                // stay as they are.
                config.localPosition(
                    new Vector3(rectTransform.localPosition.x - tempWidth * 3f, rectTransform.localPosition.y,
                        0f));
                deathTween.insert(0, Go.to(rectTransform, fadeDuration, config));
                deathTween.setOnCompleteHandler(OnDeathTweenComplete);
                deathTween.play();
            }
        }

        public void OnDeathTweenScaleUpdate(AbstractGoTween tween)
        {
            SetRectSizeDelta();
            Pellabex.Utils.ColorUtils.SetImageTransparency(bgImage, alphaTarget);


            // Text alpha is max(0, alphaTarget − 0.3) / 2. With alphaTarget at 1 the text is at
            // 0.35, at 0.5 it is 0.1, and at 0.3 or below it is 0, so the text is gone before the
            // background is.
            if (textBody != null)
                textBody.alpha = (Mathf.Max(0, (alphaTarget - 0.3f)) / 2);

            if (textList != null)
            {
                for (int i = 0; i < textList.Length; i++)
                {
                    textList[i].alpha = (Mathf.Max(0, (alphaTarget - 0.3f)) / 2);
                }
            }
        }

        public void OnDeathTweenComplete(AbstractGoTween tween)
        {
            // The finished tween is destroyed before OutroComplete is raised, and both stored
            // flows are cleared after the subscribers have run.
            tween.destroy();
            OutroComplete?.Invoke(this);

            ClearTweenFlow();
            ClearDeathTween();
        }

        private void ClearHighlight()
        {
            if (highlightImage == null || !highlightImage.enabled)
            {
                return;
            }

            highlightImage.enabled = false;
        }

        private void ClearTweenFlow()
        {
            if (appearTweenFlow == null)
            {
                return;
            }

            appearTweenFlow.destroy();
            appearTweenFlow = null;
        }

        private void ClearDeathTween()
        {
            if (deathTween == null)
            {
                return;
            }

            deathTween.destroy();
            deathTween = null;
        }

        /// <summary>
        /// Stops any running tweens. The text references stay, as the owner sets them once for
        /// every pooled use.
        /// </summary>
        public void Reset()
        {
            rectTransform.localScale = Vector3.one;
            ClearTweenFlow();
            ClearDeathTween();
        }

        private void OnDestroy()
        {
            // textList is the caller's array, not a copy, so clearing it also nulls the entries
            // the owner passed in.
            if (textList != null)
                System.Array.Clear(textList, 0, textList.Length);
            ClearTweenFlow();
            ClearDeathTween();
        }

        #endregion

    }
}
