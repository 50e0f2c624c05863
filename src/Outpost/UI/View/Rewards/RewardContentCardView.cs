/*
 * Animates a single reward card into place and, for a new mercenary, plays a timed reveal
 * sequence. Either Init overload sets up the card at zero scale; Animate then builds a GoTweenFlow
 * that moves and grows the card, and for mercenary cards appends the reveal. At about 6.1 s the
 * reveal fires OnMercenaryRevealed and starts the starburst spin in Update; when the whole flow
 * ends, the starburst shrinks and OnRevealFlowComplete fires.
 */
using Pellabex.Parzival.UI;
using Pellabex.Parzival.UI.View;
using UnityEngine;
using JetBrains.Annotations;
using Pellabex.Parzival.Animation;
using UnityEngine.UI;
using TMPro;

namespace Pellabex.Outpost.UI.View.Rewards
{
    public class RewardContentCardView : BaseUIView
    {
        [SerializeField]
        private Image rarityStarburst;

        [SerializeField]
        private Image cardImage;

        [SerializeField]
        private Image revealCardImage;

        [SerializeField]
        private TMP_Text text;


        /// <summary>
        /// All durations are in seconds.
        /// </summary>
        private const float positionTweenDuration   = 1.0f;
        private const float scaleTweenDuration      = 0.5f;
        private const float shakeTweenDuration      = 2.0f;
        private const float revealTweenDuration     = 5.0f;
        private const float revealPunchDuration     = 0.05f;
        private const float starburstScaleDuration  = 0.1f;

        private GoTweenFlow goTweenFlow;
        private bool isNewMercenary = false;

        public delegate void OnMercenaryRevealedDelegate(RewardContentCardView rewardContentCardView);
        public delegate void OnRevealFlowCompleteDelegate(RewardContentCardView rewardContentCardView);

        /// <summary>
        /// Public delegate fields, each invoked with this card; only mercenary cards ever raise
        /// them.
        /// </summary>
        public OnMercenaryRevealedDelegate OnMercenaryRevealed;
        public OnRevealFlowCompleteDelegate OnRevealFlowComplete;

        /// <summary>
        /// Set by the reveal-complete handler and cleared when the flow completes; Update rotates
        /// the starburst only while it is true.
        /// </summary>
        private bool spinRarityStarburst = false;

        /// <summary>
        /// Amount card: shows "+amount" with the reveal overlay hidden and isNewMercenary false, so
        /// Animate adds no reveal sequence.
        /// </summary>
        public void Init(string id, BaseUIView parent, Sprite sprite, uint amount)
        {
            base.Init(id, parent);

            isNewMercenary = false;
            spinRarityStarburst = false;

            if (sprite != null)
            {
                cardImage.sprite = sprite;
            }

            revealCardImage.gameObject.SetActive(false);

            text.text = string.Format("+{0}", amount);

            // Zero scale hides the card until Animate's scale tween grows it to one.
            transform.localScale = Vector3.zero;
        }

        /// <summary>
        /// Mercenary card: the sprite goes on both the card and the reveal overlay, the starburst
        /// is tinted with the rarity colour, and the amount text is empty.
        /// </summary>
        public void Init(string id, BaseUIView parent, Sprite sprite, Color rarityColor)
        {
            base.Init(id, parent);

            isNewMercenary = true;
            spinRarityStarburst = false;

            if (sprite != null)
            {
                cardImage.sprite        = sprite;
                revealCardImage.sprite  = sprite;
                // The reveal overlay is only activated when a sprite is given.
                revealCardImage.gameObject.SetActive(true);
            }

            // The starburst starts at zero scale and stays hidden until starburstGrow runs at 6 s.
            rarityStarburst.transform.localScale    = Vector3.zero;
            rarityStarburst.gameObject.SetActive(true);
            rarityStarburst.color                   = rarityColor;

            text.text = string.Empty;

            transform.localScale = Vector3.zero;
        }

        public void Animate(Vector3 initialPosition, Vector3 targetPosition)
        {
            // The start is set as an anchored position, but the tween below drives the world
            // "position" property towards targetPosition.
            rectTransform.anchoredPosition3D = initialPosition;

            goTweenFlow = new GoTweenFlow();

            var positionTween = Go.to(transform,
            positionTweenDuration,
            new GoTweenConfig()
                .vector3Prop("position", targetPosition)
                .setEaseType(GoEaseType.QuadOut));

            var scaleTween = Go.to(transform,
            scaleTweenDuration, new GoTweenConfig()
                .vector3Prop("localScale", Vector3.one)
                .setEaseType(GoEaseType.BackOut));

            // Both tweens start at time 0, so the card moves for 1 s while growing to full size in
            // the first 0.5 s.
            goTweenFlow.insert(0, positionTween);
            goTweenFlow.insert(0, scaleTween);

            if (isNewMercenary)
            {
                AddNewMercenaryRevealFlow(goTweenFlow);
            }

            // Lets Go drop the flow once it completes.
            goTweenFlow.autoRemoveOnComplete = true;
            goTweenFlow.play();
        }

        private void AddNewMercenaryRevealFlow(GoTweenFlow goTweenFlow)
        {
            var revealCardFillTween = Go.to(revealCardImage,
            revealTweenDuration,
            new GoTweenConfig()
                .floatProp("fillAmount", 0)
                .setEaseType(GoEaseType.QuadIn));

            var shakeTween1 = Go.to(this.transform,
            shakeTweenDuration,
            new GoTweenConfig()
                .shake(new Vector3(1, 1, 0), GoShakeType.Position));

            var shakeTween2 = Go.to(this.transform,
            shakeTweenDuration, new GoTweenConfig()
                .shake(new Vector3(2, 2, 0), GoShakeType.Position));

            var shakeTween3 = Go.to(this.transform,
            shakeTweenDuration, new GoTweenConfig()
                .shake(new Vector3(3, 3, 0), GoShakeType.Position));

            var shakeTween4 = Go.to(this.transform,
            shakeTweenDuration, new GoTweenConfig()
                .shake(new Vector3(4, 4, 0), GoShakeType.Position));

            // Timeline in seconds: the overlay's fillAmount drains to 0 from 1 to 6, while shakes
            // of growing strength 1 to 4 start at 2, 3, 4 and 5, each lasting 2 s, so the last
            // ends at 7.
            goTweenFlow.insert(1, revealCardFillTween);
            goTweenFlow.insert(2, shakeTween1);
            goTweenFlow.insert(3, shakeTween2);
            goTweenFlow.insert(4, shakeTween3);
            goTweenFlow.insert(5, shakeTween4);

            var punchConfig = new GoTweenConfig();
            punchConfig.scale(new Vector3(1.5f, 1.5f, 0));
            punchConfig.easeType = GoEaseType.QuadInOut;
            punchConfig.loopType = GoLoopType.PingPong;
            // Scales by 1.5 and back over two ping-pong passes of 0.05 s, about 0.1 s in all.
            punchConfig.iterations = 2;

            GoTween punch = Go.to(this.transform,
            revealPunchDuration,
            punchConfig);

            // When the punch completes, about 6.1 s into the flow, the starburst fades in and
            // begins spinning, and OnMercenaryRevealed fires.
            punch.setOnCompleteHandler(OnNewMercenaryRevealComplete);

            goTweenFlow.insert(6.0f, punch);

            var starburstGrow = Go.to(rarityStarburst.transform,
            starburstScaleDuration,
            new GoTweenConfig()
                .vector3Prop("localScale", Vector3.one)
                .setEaseType(GoEaseType.QuadOut));

            goTweenFlow.insert(6.0f, starburstGrow);

            // Delay final callback
            var delay = Go.to(this.transform, 3.0f, new GoTweenConfig());
            // An empty 3 s tween starting at 6.1 s stretches the flow to about 9.1 s, so
            // OnRevealFlowComplete fires roughly three seconds after the reveal.
            goTweenFlow.insert(6.1f, delay);

            // Only mercenary flows get a completion handler, so amount cards never raise
            // OnRevealFlowComplete.
            goTweenFlow.setOnCompleteHandler(OnNewMercenaryFlowComplete);
        }

        private void OnNewMercenaryRevealComplete(AbstractGoTween tween)
        {
            // Fades the starburst to full alpha over 2 s, ignoring the time scale.
            rarityStarburst.CrossFadeAlpha(1.0f, 2.0f, true);
            spinRarityStarburst = true;

            tween?.destroy();

            OnMercenaryRevealed?.Invoke(this);
        }

        private void OnNewMercenaryFlowComplete(AbstractGoTween tween)
        {
            tween?.destroy();

            spinRarityStarburst = false;

            var starburstShrink = Go.to(rarityStarburst.transform,
            1.0f,
            new GoTweenConfig()
                .vector3Prop("localScale", Vector3.zero)
                .setEaseType(GoEaseType.QuadOut));

            starburstShrink.play();

            OnRevealFlowComplete?.Invoke(this);
        }

        void Update()
        {
            if (spinRarityStarburst)
            {
                // Turns one degree per frame, so the spin speed follows the frame rate.
                rarityStarburst.transform.Rotate(0, 0, 1);
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Stops the flow when the card is destroyed mid-animation, so its tweens stop acting
            // on this card's transforms.
            goTweenFlow?.destroy();
        }
    }
}
