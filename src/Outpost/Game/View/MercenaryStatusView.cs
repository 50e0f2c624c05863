/*
 * Draws a floating status bar above one mercenary: its health, its weapon energy, its supply and
 * battery counts and its user name. The view starts inactive from Awake, and Init then binds it to
 * a MercenaryView. From then on, Update keeps the bar at a fixed screen offset above that
 * mercenary every frame. Health drops play a GoKit tween flow whose update handler redraws the bar
 * from the tweened properties. Health rises and first values are drawn at once. Every live
 * instance is kept in one static SortedSet, ordered top to bottom by screen y, and UpdatePosition
 * removes and re-adds a view around each move.
 */
using System.Collections.Generic;
using Pellabex.Outpost.Game.View.UI;
using Pellabex.Parzival.UI.View;
using Pellabex.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Pellabex.Outpost.Game.View
{
    /// <summary>
    /// The view is driven from outside through Init, UpdateVisiblity and the Update* setters. It
    /// holds no game state beyond the last health values it was given.
    /// </summary>
    public class MercenaryStatusView : BaseUIView
    {
        [SerializeField] private GameObject mercenaryHealthBarGO;
        [SerializeField] private GameObject mercenaryDamageWarningBarGO;
        [SerializeField] private GameObject weaponEnergyBarGO;
        [SerializeField] private GameObject supplyItemCounterBarGO;
        [SerializeField] private GameObject batteryItemCounterBarGO;
        [SerializeField] private Image mercenaryHealthBarDamageFill;
        [SerializeField] private Image mercenaryHealthBarHighlight;
        [SerializeField] private Image mercenaryDamageWarningHighlight;
        [SerializeField] private Image supplyItemCounterImage;
        [SerializeField] private Image batteryItemCounterImage;
        [SerializeField] private TextMeshProUGUI mercenaryHealthText;
        [SerializeField] private TextMeshProUGUI supplyItemCounterText;
        [SerializeField] private TextMeshProUGUI batteryItemCounterText;
        [SerializeField] private TextMeshProUGUI userNameText;
        [SerializeField] private GumSlider mercenaryHealthBarFillSlider;
        [SerializeField] private GumSlider mercenaryHealthBarDamageFillSlider;
        [SerializeField] private GumSlider mercenaryWarningHighlightFillSlider;
        [SerializeField] private GumSlider weaponEnergyBarFillSlider;
        [SerializeField] private GumSlider weaponEnergyBarFillBGSlider;
        [SerializeField] private Sprite teamHPBarSprite;
        [SerializeField] private Sprite enemyHPBarSprite;
        [SerializeField] private Sprite enemyDamageBGSprite;
        [SerializeField] private Sprite teamDamageBGSprite;
        [SerializeField] private LayoutElement healthBarLayoutElement;
        [SerializeField] private TMP_ColorGradient teamColorPreset;
        [SerializeField] private TMP_ColorGradient enemyColorPreset;
        [SerializeField] private float playerNameSizeIncrease = 2f;
        [SerializeField] private DeathBetMarkerView deathBetMarkerView;

        /// <summary>
        /// This is the vertical gap above the mercenary's anchored position, divided by the UI
        /// aspect-ratio factor before use.
        /// </summary>
        private const float YOffset = 110f;
        /// <summary>
        /// This and the width reduction below are subtracted from the recorded initial sizes only
        /// for views that are not the user's own mercenary.
        /// </summary>
        private const float OtherPlayerHealthBarHeightReduction = 2f;
        private const float OtherPlayerHealthBarWidthReduction = 8f;
        private const float scaleSizeDamage = 1.5f;
        
        /// <summary>
        /// This is the most recent health passed in, and it is what the numeric label shows.
        /// healthMax divides every fill, so a fill of 1 means healthTarget equals healthMax.
        /// </summary>
        private float healthTarget;
        private float healthMax;
        /// <summary>
        /// While this is true, health increases only store the new target. The tween's completion
        /// then snaps the bar to whatever the target is at that moment.
        /// </summary>
        private bool healthBarTweenInProgress = false;
        /// <summary>
        /// The first health value is drawn instantly, so the bar does not animate down from zero.
        /// </summary>
        private bool firstUpdate = true;
        private MercenaryView mercenaryView;
        private Image mercenaryHealthBarFillImage;
        private Sprite defaultHealthBarSprite;
        private GumPulse supplyCounterBarGumPulse;
        private GumPulse batteryCounterBarGumPulse;
        private float initialHealthHeight;
        private float initialHealthWidth;
        private float initialNameSize;
        private float initialHealthSize;

        /// <summary>
        /// This set is static and shared by every instance. A view joins it in Init and leaves it
        /// in OnDestroy.
        /// </summary>
        public static SortedSet<MercenaryStatusView> SortedSet { get; } =
            new SortedSet<MercenaryStatusView>(new MercenaryStatusViewComparer());

        /// <summary>
        /// This and the four properties below are set by the tween flow through their names, which
        /// are given as strings in BeginHealthTween. A rename has to be matched there.
        /// </summary>
        public float healthTemp { get; set; }

        public float healthTempBack { get; set; }

        public float scaleTemp { get; set; }

        public float alphaTemp { get; set; }

        public float warningAlphaTemp { get; set; }

        /// <summary>
        /// This holds the one running health flow, if there is any. ClearTween destroys it before a
        /// new flow starts and when the view is destroyed.
        /// </summary>
        private GoTweenFlow tweenFlow;

        protected override void Awake()
        {
            base.Awake();

            // Both counter pulses start off. They are enabled only by a non-zero count in
            // UpdateSupplyItemCounter or UpdateBatteryItemCounter.
            supplyCounterBarGumPulse = supplyItemCounterBarGO.GetComponent<GumPulse>();
            supplyCounterBarGumPulse.enabled = false;
            batteryCounterBarGumPulse = batteryItemCounterBarGO.GetComponent<GumPulse>();
            batteryCounterBarGumPulse.enabled = false;

            mercenaryHealthBarFillImage = mercenaryHealthBarFillSlider.gameObject.GetComponent<Image>();
            // The fill image's starting sprite is kept so that AdjustPlayerUI can restore it when
            // the view shows the user's own mercenary.
            defaultHealthBarSprite = mercenaryHealthBarFillImage.sprite;
            
            HideDeathBetMarker();
            
            // The view stays hidden until Init activates it.
            gameObject.SetActive(false);
        }

        public void Init(string id, BaseUIView parent, MercenaryView mercenaryView)
        {
            base.Init(id, parent);
            this.mercenaryView = mercenaryView;

            // The base sizes are read from the layout at each Init. AdjustPlayerUI derives both
            // the user sizes and the reduced sizes from them, so UpdateVisiblity is only
            // meaningful after Init.
            initialHealthHeight = healthBarLayoutElement.minHeight;
            initialHealthWidth = healthBarLayoutElement.minWidth;
            initialNameSize = userNameText.fontSize;
            
            // The view is added to the set before the first UpdatePosition, because that method
            // removes and re-adds the view while it is not disposed.
            SortedSet.Add(this);
            UpdatePosition();
            
            gameObject.SetActive(true);
        }

        protected override void InitReset()
        {
            base.InitReset();

            mercenaryView = null;
            supplyCounterBarGumPulse.enabled = false;
            initialHealthHeight = 0;
            initialNameSize = 0;
            
            HideDeathBetMarker();
        }

        public override void Show(bool animated = false, bool recursively = true)
        {
            base.Show(animated, recursively);

            gameObject.SetActive(true);
        }

        public override void Hide(bool animated = false, bool recursively = true)
        {
            base.Hide(animated, recursively);

            gameObject.SetActive(false);
        }

        public void UpdateVisiblity(bool showMercenaryEnergyBar, bool isUserMercenaryView, bool showSupplyItemCounterBar,
            bool showBatteryItemCounterBar, bool showUserName, bool showAsSecondaryTeam)
        {
            // Each flag switches one GameObject. The weapon bar follows isUserMercenaryView rather
            // than a separate flag.
            mercenaryHealthBarGO.gameObject.SetActive(showMercenaryEnergyBar);
            weaponEnergyBarGO.gameObject.SetActive(isUserMercenaryView);
            supplyItemCounterBarGO.gameObject.SetActive(showSupplyItemCounterBar);
            batteryItemCounterBarGO.gameObject.SetActive(showBatteryItemCounterBar);
            userNameText.gameObject.SetActive(showUserName);

            AdjustPlayerUI(isUserMercenaryView, showAsSecondaryTeam);
        }

        private void AdjustPlayerUI(bool isUser, bool showAsSecondaryTeam)
        {
            // The damage backing sprite depends only on the team flag, and this holds for the
            // user's view too.
            mercenaryHealthBarDamageFill.sprite = showAsSecondaryTeam ? enemyDamageBGSprite : teamDamageBGSprite;

            if (isUser)
            {
                // The active state is checked before it is set, so the call is made only when the
                // state actually changes.
                if (!mercenaryDamageWarningBarGO.gameObject.activeSelf)
                {
                    mercenaryDamageWarningBarGO.gameObject.SetActive(true);
                }
                
                userNameText.enableVertexGradient = false;
                // The user's name is drawn playerNameSizeIncrease larger than initialNameSize. The
                // non-user branch resets it to initialNameSize.
                userNameText.fontSize = initialNameSize + playerNameSizeIncrease;
                healthBarLayoutElement.minHeight = initialHealthHeight;
                healthBarLayoutElement.minWidth = initialHealthWidth;
                mercenaryHealthBarFillImage.sprite = defaultHealthBarSprite;
            }
            else 
            {
                if (mercenaryDamageWarningBarGO.gameObject.activeSelf)
                {
                    mercenaryDamageWarningBarGO.gameObject.SetActive(false);   
                }
                
                userNameText.enableVertexGradient = true;
                userNameText.colorGradientPreset = showAsSecondaryTeam ? enemyColorPreset : teamColorPreset;
                mercenaryHealthBarFillImage.sprite = showAsSecondaryTeam ? enemyHPBarSprite : teamHPBarSprite;
                mercenaryHealthBarFillImage.sprite = showAsSecondaryTeam ? enemyHPBarSprite : teamHPBarSprite;
                userNameText.fontSize = initialNameSize;
                // For example, a recorded height of 20 and width of 100 give 18 by 92 here.
                healthBarLayoutElement.minHeight =  initialHealthHeight - OtherPlayerHealthBarHeightReduction;
                healthBarLayoutElement.minWidth = initialHealthWidth - OtherPlayerHealthBarWidthReduction;
            }
        }

        private void UpdateMercenaryHealthUI(bool instant)
        {
            // An instant update puts all three sliders at healthTarget/healthMax. For example, 80
            // of 100 gives a fill of 0.8.
            if (instant)
            {
                mercenaryHealthBarFillSlider.SetFill(healthTarget / healthMax, false, false);
                mercenaryHealthBarDamageFillSlider.SetFill(healthTarget / healthMax, false, false);
                mercenaryWarningHighlightFillSlider.SetFill(healthTarget / healthMax, false, false);
            }
            else
            {
                // During a tween, the front bar follows healthTemp and both the damage backing and
                // the warning highlight follow healthTempBack, which lags behind.
                mercenaryHealthBarFillSlider.SetFill(healthTemp / healthMax, false, false);
                mercenaryHealthBarDamageFillSlider.SetFill(healthTempBack / healthMax, false, false);
                mercenaryWarningHighlightFillSlider.SetFill(healthTempBack / healthMax, false, false);
            }
            
            // The label always shows the rounded target, so during a tween the text jumps straight
            // to the new value while the bars catch up.
            mercenaryHealthText.text = Mathf.RoundToInt(healthTarget).ToString();
        }

        public void UpdateMercenaryHealth(float energy, float maxEnergy)
        {
            // The comparison uses the previous target, so it must be taken before healthTarget is
            // overwritten.
            bool reduce = energy < healthTarget;
            healthTarget = energy;
            healthMax = maxEnergy;

            // The first call snaps the bars whether the value went up or down, and it seeds both
            // tweened values.
            if (firstUpdate)
            {
                UpdateMercenaryHealthUI(true);
                healthTemp = healthTarget;
                healthTempBack = healthTarget;
                firstUpdate = false;
                return;
            }
            
            // Every decrease restarts the animation from the current healthTemp and
            // healthTempBack, even when a tween is still running.
            if (reduce)
            {
                BeginHealthTween();
            }
            else if (!healthBarTweenInProgress)
            {
                // An increase with no tween running is drawn at once and reseeds both tweened
                // values. For example, a rise from 50 to 70 of 100 sets all fills to 0.7.
                UpdateMercenaryHealthUI(true);
                healthTemp = healthTarget;
                healthTempBack = healthTarget;
            }
        }
        
        private void BeginHealthTween()
        {
            // Any running flow is destroyed first, so only one flow writes the tweened properties
            // at a time.
            ClearTween();

            tweenFlow = new GoTweenFlow();
            
            // The bar pops to 1.5 scale. The update handler then eases it back toward 1 through
            // scaleTemp.
            mercenaryHealthBarGO.transform.localScale = new Vector3(scaleSizeDamage, scaleSizeDamage, scaleSizeDamage);
            scaleTemp = scaleSizeDamage;
            alphaTemp = 0.6f;
            warningAlphaTemp = scaleSizeDamage;

            GoTweenConfig healthTempTween = new GoTweenConfig();
            // For one second, scale eases to 1, while the highlight alpha fades from 0.6 and the
            // warning alpha fades from the value set above, both down to 0.
            healthTempTween.floatProp("scaleTemp", 1f);
            healthTempTween.floatProp("alphaTemp", 0f);
            healthTempTween.floatProp("warningAlphaTemp", 0f);
            healthTempTween.easeType = GoEaseType.CircOut;

            GoTweenConfig barConfig = new GoTweenConfig();
            // The front bar reaches the target in 0.5 seconds.
            barConfig.floatProp("healthTemp", healthTarget);
            barConfig.easeType = GoEaseType.CircOut;
            
            GoTweenConfig bgConfig = new GoTweenConfig();
            bgConfig.easeType = GoEaseType.Linear;
            bgConfig.floatProp("healthTempBack", healthTarget);
            
            // The backing tween starts 0.3 seconds into the flow and ends at 0.8 seconds. For
            // example, a drop from 100 to 80 first shows the front bar shrinking to 0.8, and the
            // damage backing then follows it down to the same width.
            tweenFlow.insert(0f, Go.to(this, 1f, healthTempTween));
            tweenFlow.insert(0f, Go.to(this, 0.5f, barConfig));
            tweenFlow.insert(0.3f, Go.to(this, 0.5f, bgConfig));
            // Both handlers are attached to the flow as a whole, so the bars redraw on every step
            // of any child tween, and completion fires once after the 1-second child ends.
            tweenFlow.setOnUpdateHandler(OnHealthTweenUpdate);
            tweenFlow.setOnCompleteHandler(OnHealthTweenComplete);
            tweenFlow.play();

            healthBarTweenInProgress = true;
        }
        
        private void OnHealthTweenComplete(AbstractGoTween tween)
        {
            // Completion clears the flag and snaps everything to healthTarget. This picks up any
            // increase that arrived while the tween ran and was only stored.
            tween.destroy();
            healthBarTweenInProgress = false;
            UpdateMercenaryHealthUI(true);
            healthTemp = healthTarget;
            healthTempBack = healthTarget;
        }

        private void OnHealthTweenUpdate(AbstractGoTween tween)
        {
            UpdateMercenaryHealthUI(false);
            // Scale and both alphas are applied from the tweened properties on every step.
            mercenaryHealthBarGO.transform.localScale = new Vector3(scaleTemp, scaleTemp, scaleTemp);
            
            ColorUtils.SetImageTransparency(mercenaryHealthBarHighlight, alphaTemp);

            ColorUtils.SetImageTransparency(mercenaryDamageWarningHighlight, warningAlphaTemp);
        }

        public void UpdateWeaponEnergyBarFill(float fill)
        {
            // The front slider is given whole thirds. For example, a fill of 0.7 gives floor(2.1)
            // = 2 of 3, while the background slider gets the exact 0.7.
            int iFill = Mathf.FloorToInt((fill * 3));
            weaponEnergyBarFillSlider.SetFill(iFill, 3, false, false);
            weaponEnergyBarFillBGSlider.SetFill(fill, false, false);
        }
        
        public void UpdateSupplyItemCounter(int supplytemCount)
        {
            supplyItemCounterText.text = supplytemCount.ToString();
            Color currentImageColor = supplyItemCounterImage.color;
            // A count of zero shows no text, dims the icon to 0.2 alpha, shrinks it to 0.8 scale
            // and stops the pulse. The icon keeps its RGB in both branches.
            if (supplytemCount == 0)
            {
                supplyItemCounterText.text = string.Empty;
                supplyItemCounterImage.color = new Color (currentImageColor.r, currentImageColor.g, currentImageColor.b, 0.2f);;
                supplyItemCounterImage.transform.localScale = new Vector3(0.8f, 0.8f, 0.8f);
                supplyCounterBarGumPulse.enabled = false;
            }
            else 
            {
                supplyItemCounterImage.color = new Color (currentImageColor.r, currentImageColor.g, currentImageColor.b, 1f);;
                supplyItemCounterImage.transform.localScale = Vector3.one;
                supplyCounterBarGumPulse.enabled = true;
            }
        }

        public void UpdateBatteryItemCounter(int batteryItemCount)
        {
            // This follows the same rules as the supply counter, applied to the battery icon, text
            // and pulse.
            batteryItemCounterText.text = batteryItemCount.ToString();
            Color currentImageColor = batteryItemCounterImage.color;
            if (batteryItemCount == 0)
            {
                batteryItemCounterText.text = string.Empty;
                batteryItemCounterImage.color = new Color (currentImageColor.r, currentImageColor.g, currentImageColor.b, 0.2f);;
                batteryItemCounterImage.transform.localScale = new Vector3(0.8f, 0.8f, 0.8f);
                batteryCounterBarGumPulse.enabled = false;
            }
            else 
            {
                batteryItemCounterImage.color = new Color (currentImageColor.r, currentImageColor.g, currentImageColor.b, 1f);;
                batteryItemCounterImage.transform.localScale = Vector3.one;
                batteryCounterBarGumPulse.enabled = true;
            }
        }

        public void SetUserNameText(string userNameText)
        {
            this.userNameText.text = userNameText;
        }

        public void ShowDeathBetMarker(string userName, uint deathTime)
        {
            // The marker is initialised with its own GameObject name as its id and this view as
            // its parent.
            deathBetMarkerView.Init(deathBetMarkerView.gameObject.name, this, userName, deathTime);
            deathBetMarkerView.gameObject.SetActive(true);
        }
        
        public void HideDeathBetMarker()
        {
            deathBetMarkerView.gameObject.SetActive(false);
        }
        
        // keep sprites on folloow positions
        private void Update()
        {
            UpdatePosition();
        }

        public void UpdatePosition()
        {
            // Unity's overloaded Equals catches a MercenaryView whose GameObject has already been
            // destroyed, but whose C# reference is not null.
            if (mercenaryView == null || mercenaryView.gameObject.Equals(null))
            {
                return;
            }
            
            // The target is recomputed every frame, so the bar follows the mercenary's current
            // anchored position plus the scaled offset.
            Vector2 target = mercenaryView.AnchoredPosition + new Vector2(0, YOffset / Parzival.UI.UIManager.AspectRatioFactor);

            // An unchanged position returns before the set is touched, so a still bar costs no
            // re-sort.
            if (Mathf.Approximately(target.x, rectTransform.anchoredPosition.x) && Mathf.Approximately(target.y, rectTransform.anchoredPosition.y))
            {
                return;
            }
            
            var anchorPos = rectTransform.anchoredPosition;

            if (mercenaryView.IsUserMercenaryView)
            {
                // For the user's mercenary, a gap larger than 5 units snaps the bar straight to
                // the target. Other mercenaries' bars always snap.
                if ((anchorPos - target).magnitude > 5f)
                {
                    anchorPos = target;
                }
                else
                {
                    // A small gap closes by 1/1.5 of its size each frame. For example, a gap of 3
                    // moves the bar by 2 and leaves 1 for the next frame.
                    anchorPos.x += (target.x - anchorPos.x) / scaleSizeDamage;
                    anchorPos.y += (target.y - anchorPos.y) / scaleSizeDamage;
                }
            }
            else
            {
                anchorPos = target;
            }
            
            // The set does not re-sort when a key changes, so the view is removed while its stored
            // y still holds, then moved, and then added again.
            if (!Disposed)
            {
                SortedSet.Remove(this);
            }

            rectTransform.anchoredPosition = anchorPos;
            
            // re-insert at the correct spot in the sorted set
            if (!Disposed)
            {
                SortedSet.Add(this);
            }
        }
        
        private void ClearTween()
        {
            if (tweenFlow != null)
            {
                tweenFlow.destroy();
                tweenFlow = null;
            }
        }

        protected override void OnDestroy()
        {
            ClearTween();

            base.OnDestroy();

            // The view is taken out of the shared set last, after the tween and the base teardown,
            // so the set holds no destroyed view.
            SortedSet.Remove(this);
        }
    }
    
    /// <summary>
    /// The comparer orders views by world-space transform y, not by the anchored position that
    /// UpdatePosition writes.
    /// </summary>
    public class MercenaryStatusViewComparer : IComparer<MercenaryStatusView>
    {
        public int Compare(MercenaryStatusView item0, MercenaryStatusView item1)
        {
            // Views at the same y are ordered by instance id so that SortedSet keeps both. Items
            // higher on screen sort first, e.g. y 300 before y 120.
            int result = item1.transform.position.y.CompareTo(item0.transform.position.y);
            if (result != 0)
            {
                return result;
            }
            return item0.GetInstanceID().CompareTo(item1.GetInstanceID());
        }
    }
}
