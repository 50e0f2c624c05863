/*
 * Plays a reward-opening sequence one step at a time. After Init, a delayed call and then each
 * background tap run ProcessNext, which moves through soft currency, hard currency and then each
 * mercenary entry in the reward. Each step that has something to show spawns a card through
 * ProcessCard and fills the name, rarity, level and XP texts. A step with nothing to give falls
 * straight through to the next one. When the mercenary list runs out, Complete reveals the close
 * button, and clicking it raises Closed and destroys the panel along with the render-texture
 * renderer created in Init.
 */
using System.Collections.Generic;
using System.Linq;
using Pellabex.Parzival.Assets;
using Pellabex.Parzival.Graphics;
using Pellabex.Parzival.Localisation;
using Pellabex.Parzival.UI;
using Pellabex.Parzival.UI.View;
using Pellabex.Parzival.UnityObject;
using Pellabex.Senso.Model.Bushido;
using Pellabex.Senso.Model.Net;
using Pellabex.Outpost.Model;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;


using JetBrains.Annotations;

namespace Pellabex.Outpost.UI.View.Rewards
{
    public class RewardOpenPanelView : BaseUIView
    {
        [SerializeField]
        private Button closeButton;

        [SerializeField]
        private TMP_Text closeButtonText;
 
        [SerializeField]
        private GameObject cardGameObject;

        [SerializeField]
        private TMP_Text nameText;

        [SerializeField]
        private TMP_Text rarityText;

        [SerializeField]
        private TMP_Text levelText;

        [SerializeField]
        private GameObject progressGameObject;

        [SerializeField]
        private TMP_Text xpLabelText;
        
        [SerializeField]
        private TMP_Text xpText;

        [SerializeField]
        private GumSlider xpFillSlider;

        [SerializeField]
        private GameObject upgradableGameObject;

        [SerializeField]
        private GameObject maxLevelGameObject;

        [SerializeField]
        private GameObject remainingContainerGameObject;

        [SerializeField]
        private TMP_Text remainingText;

        [SerializeField]
        private RawImage rewardImage;

        [SerializeField]
        private GameObject rewardContentCardPrefabGameObject;

        [SerializeField]
        private GameObject mercenaryHolder;
        
        [SerializeField]
        private RawImage mercenaryImage;
        
        /// <summary>
        /// Stage of the sequence already shown. ProcessNext reads it to pick the following stage,
        /// and each Process method sets it before deciding whether it has anything to show.
        /// </summary>
        private RewardOpenPanelState state;

        private RewardContentData rewardContentData;

        /// <summary>
        /// Working copy of the reward's mercenaries, made with ToList so that removing entries
        /// leaves rewardContentData untouched. Entries are taken off the front one per step, and
        /// the count feeds the remaining badge.
        /// </summary>
        private List<RewardMercenaryData> rewardMecenaryDataList;

        private Reward reward;

        /// <summary>
        /// Created in Init and destroyed in OnDestroy; ProcessCard plays its tap animation for each
        /// card spawned.
        /// </summary>
        private RenderTextureRenderer renderTextureRenderer;

        private UserMercenary userMercenary;
        
        /// <summary>
        /// Counts the cards spawned so far, so that ProcessCard can fan each new card out from the
        /// previous one.
        /// </summary>
        private int nextCardIndex;

        public delegate void ClosedEventHandler(RewardOpenPanelView source);

        public event ClosedEventHandler Closed;

        /// <summary>
        /// Must be called once before use. The panel starts disabled so taps are ignored, and
        /// Invoke schedules the first ProcessNext after 1.5 seconds. Invoke finds the method by its
        /// name string, so renaming ProcessNext means changing this string too.
        /// </summary>
        public void Init(string id, BaseUIView parent, RewardContentData rewardContentData, Reward reward)
        {
            base.Init(id, parent);

            this.rewardContentData = rewardContentData;
            this.reward = reward;
            rewardMecenaryDataList = rewardContentData.Mercenaries.ToList();

            LocalisationManager.ApplyLocaleId(closeButtonText, "reward_panel_close_button");

            // Set while the remaining container is still hidden, so the count is ready when the
            // first mercenary step shows it.
            remainingText.text = rewardMecenaryDataList.Count.ToString();

            HideContents();

            // Stays hidden until Complete; Enable and Disable only change whether it is
            // interactable.
            closeButton.gameObject.SetActive(false);
            
            Canvas.ForceUpdateCanvases();
            Rect rect = mercenaryImage.rectTransform.rect;
            
            renderTextureRenderer = RenderTextureRenderer.CreateRewardRenderer(reward, rewardImage, 512, 512);

            Disable(true);
            Invoke("ProcessNext", 1.5f);
        }

        /// <summary>
        /// Keeps the close button's interactability in step with the panel; ProcessNext calls this
        /// on every step.
        /// </summary>
        public override void Enable(bool recursively = true)
        {
            base.Enable(recursively);

            closeButton.interactable = true;
        }

        public override void Disable(bool recursively = true)
        {
            base.Disable(recursively);

            closeButton.interactable = false;
        }

        /// <summary>
        /// Blanks the card texts and hides the XP and remaining widgets; each Process method then
        /// turns back on only what its step needs.
        /// </summary>
        private void HideContents()
        {
            nameText.text = string.Empty;
            rarityText.text = string.Empty;
            levelText.text = string.Empty;

            progressGameObject.SetActive(false);
            remainingContainerGameObject.SetActive(false);
        }

        /// <summary>
        /// Advances one stage. A stage with nothing to show calls back here, so one call can pass
        /// through several stages. For a reward with no currency and two mercenaries, the first
        /// call goes Initial, SoftCurrency, HardCurrency and stops on the first mercenary.
        /// </summary>
        private void ProcessNext()
        {
            Enable(true);

            switch (state)
            {
                case RewardOpenPanelState.Initial:
                    ProcessSoftCurrency();
                    break;
                case RewardOpenPanelState.SoftCurrency:
                    ProcessHardCurrency();
                    break;
                // HardCurrency and Mercenaries both lead to the next mercenary. Complete matches
                // no case, so in that state the call only re-enables the panel.
                case RewardOpenPanelState.HardCurrency:
                    ProcessNextMercenary();
                    break;
                case RewardOpenPanelState.Mercenaries:
                    ProcessNextMercenary();
                    break;
            }
        }

        /// <summary>
        /// Sets the state before the amount check so that the fall-through ProcessNext moves on to
        /// hard currency instead of repeating this step.
        /// </summary>
        private void ProcessSoftCurrency()
        {
            state = RewardOpenPanelState.SoftCurrency;

            if (rewardContentData.SoftCurrency > 0)
            {
                // Looks for a sprite asset with the _sprite suffix first and falls back to the
                // bare id; hard currency and mercenary portraits use the same lookup.
                Sprite sprite = AssetManager.GetObject<Sprite>("reward_soft_currency_sprite");
                if (sprite == null)
                {
                    sprite = AssetManager.GetObject<Sprite>("reward_soft_currency");
                }

                ProcessCard(sprite, rewardContentData.SoftCurrency);

                LocalisationManager.ApplyFormattedLocaleId(nameText, "soft_currency_price", rewardContentData.SoftCurrency);
                rarityText.text = string.Empty;
                levelText.text = string.Empty;

                progressGameObject.gameObject.SetActive(false);
            }
            else
            {
                ProcessNext();
            }
        }

        /// <summary>
        /// Mirrors ProcessSoftCurrency for the hard currency amount, then hands off to the
        /// mercenary stage.
        /// </summary>
        private void ProcessHardCurrency()
        {
            state = RewardOpenPanelState.HardCurrency;

            if (rewardContentData.HardCurrency > 0)
            {
                Sprite sprite = AssetManager.GetObject<Sprite>("reward_hard_currency_sprite");
                if (sprite == null)
                {
                    sprite = AssetManager.GetObject<Sprite>("reward_hard_currency");
                }

                ProcessCard(sprite, rewardContentData.HardCurrency);

                LocalisationManager.ApplyFormattedLocaleId(nameText, "hard_currency_price", rewardContentData.HardCurrency);
                rarityText.text = string.Empty;
                levelText.text = string.Empty;

                progressGameObject.gameObject.SetActive(false);
            }
            else
            {
                ProcessNext();
            }
        }

        /// <summary>
        /// Takes the next entry off the front of the list and shows the player's own mercenary of
        /// that class with the entry's XP. Complete runs as soon as the list becomes empty, so the
        /// close button appears together with the last card rather than after another tap.
        /// </summary>
        private void ProcessNextMercenary()
        {
            state = RewardOpenPanelState.Mercenaries;

            if (rewardMecenaryDataList.Count > 0)
            {
                progressGameObject.gameObject.SetActive(true);

                RewardMercenaryData rewardMercenaryData = rewardMecenaryDataList[0];

                rewardMecenaryDataList.RemoveAt(0);
                // Example: with three entries, the badge reads 2 while the first is shown and 0
                // with the last.
                remainingText.text = rewardMecenaryDataList.Count.ToString();
                remainingContainerGameObject.SetActive(true);

                userMercenary = AppUser.Instance.GetMercenaryByClassId(rewardMercenaryData.ClassId);
                if (userMercenary != null)
                {
                    ProcessExistingMercenary(userMercenary, rewardMercenaryData);
                }
                else
                {
                    // An entry whose class the user doesn't own shows nothing. Because state is
                    // already Mercenaries, this call pulls the following entry instead.
                    ProcessNext();
                }

                if (rewardMecenaryDataList.Count == 0)
                {
                    Complete();
                }
            }
            else
            {
                Complete();
            }
        }

        private void ProcessNewMercenary(UserMercenary userMercenary, RewardMercenaryData rewardMercenaryData)
        {
            UIManager.ShowDisableOverlay(UILayer.Uberground, 2, new Color(0, 0, 0, 0));

            HideContents();
            
            rewardImage.CrossFadeAlpha(0, 2, true);
            
            Sprite sprite = AssetManager.GetObject<Sprite>($"{userMercenary.CmClass.PortraitId}_sprite");
            if (sprite == null)
            {
                sprite = AssetManager.GetObject<Sprite>($"{userMercenary.CmClass.PortraitId}");
            }

            string rarityColor = userMercenary.CmClassRarity.RarityColor;

            ProcessCard(sprite, rewardMercenaryData.Xp, true, rarityColor);

            Rect rect = mercenaryImage.rectTransform.rect;
            renderTextureRenderer = RenderTextureRenderer.CreateMercenaryRenderer(userMercenary.CmClass, mercenaryImage, Mathf.CeilToInt(rect.width), Mathf.CeilToInt(rect.height));
            
            Shader.EnableKeyword("SILHOUETTE");
            mercenaryHolder.SetActive(true);
            mercenaryImage.CrossFadeAlpha(1, 3, true);

            LocalisationManager.ApplyLocaleId(nameText, "???");
            LocalisationManager.ApplyLocaleId(rarityText, userMercenary.CmClass.ClassRarity.NameLocaleId);
        }

        /// <summary>
        /// Fills the card for an owned mercenary. Name, rarity and level come from its class and
        /// level, the XP bar comes from the user's current progress values, and the upgradable and
        /// max-level markers follow the mercenary's flags.
        /// </summary>
        private void ProcessExistingMercenary(UserMercenary userMercenary, RewardMercenaryData rewardMercenaryData)
        {
            Sprite sprite = AssetManager.GetObject<Sprite>($"{userMercenary.CmClass.PortraitId}_sprite");
            if (sprite == null)
            {
                sprite = AssetManager.GetObject<Sprite>($"{userMercenary.CmClass.PortraitId}");
            }
            
            ProcessCard(sprite, rewardMercenaryData.Xp);

            LocalisationManager.ApplyLocaleId(nameText, userMercenary.CmClass.NameLocaleId);
            LocalisationManager.ApplyLocaleId(rarityText, userMercenary.CmClass.ClassRarity.NameLocaleId);
            LocalisationManager.ApplyFormattedLocaleId(levelText, "mercenary_level_text", userMercenary.Level);

            LocalisationManager.ApplyLocaleId(xpLabelText, "mercenary_current_progress");
            // Shows XP earned within the current level over that level's requirement, for example
            // 40/100.
            xpText.text = $"{userMercenary.XpFromCurrentLevel}/{userMercenary.CurrentLevelXp}";
            xpFillSlider.SetFill(userMercenary.UpgradeNormalizedProgress, false);

            upgradableGameObject.SetActive(userMercenary.IsUpgradable);
            maxLevelGameObject.SetActive(userMercenary.IsMaxLevel);
        }

        /// <summary>
        /// Spawns a card under this panel with no parent view and animates it between (0, -300, 0)
        /// and a spot offset from cardGameObject. Each earlier card adds 10 to x and takes 10 from
        /// y, so card 0 lands at +100, +40 and card 2 at +120, +20.
        /// </summary>
        private void ProcessCard(Sprite sprite, uint amount, bool isNew = false, string rarityColorHex = "FFFFFFFF")
        {
            RewardContentCardView rewardContentCardView = UnityObjectUtils.InstantiateGameObjectWithComponent<RewardContentCardView>(rewardContentCardPrefabGameObject, "RewardContentCardView", transform, false);

            Vector3 cardPosition = cardGameObject.transform.position + new Vector3(100 + (nextCardIndex * 10), 40 + (-nextCardIndex * 10));

            rewardContentCardView.Init(rewardContentCardView.gameObject.name, null, sprite, amount);

            rewardContentCardView.Animate(new Vector3(0, -300, 0), cardPosition);

            nextCardIndex++;

            if (renderTextureRenderer != null)
            {
                renderTextureRenderer.TriggerRewardTapAnimation();
            }
        }

        private void OnMercenaryRevealed(RewardContentCardView rewardContentCardView)
        {
            Shader.DisableKeyword("SILHOUETTE");

            if (renderTextureRenderer != null)
            {
                renderTextureRenderer.TriggerMercenaryUpgradeAnimation();
            }

            rewardContentCardView.OnMercenaryRevealed -= OnMercenaryRevealed;

            if (userMercenary != null)
            {
                LocalisationManager.ApplyLocaleId(nameText, userMercenary.CmClass.NameLocaleId);
            }
        }

        private void OnRevealFlowComplete(RewardContentCardView rewardContentCardView)
        {
            rewardContentCardView.OnRevealFlowComplete -= OnRevealFlowComplete;

            HideMercenary();
            
            UIManager.HideDisableOverlay();
        }

        private void HideMercenary()
        {
            rewardImage.CrossFadeAlpha(1, 3, true);
            mercenaryImage.CrossFadeAlpha(0, 3, true);
        }

        /// <summary>
        /// Final state: BackgroundPointerDown ignores taps from here on, so only the close button
        /// still acts.
        /// </summary>
        private void Complete()
        {
            state = RewardOpenPanelState.Complete;

            closeButton.gameObject.SetActive(true);
        }

        /// <summary>
        /// Public handler for background taps. It is ignored while the panel is disabled, which
        /// covers the 1.5-second delay after Init, and once the sequence is complete.
        /// </summary>
        [UsedImplicitly]
        public void BackgroundPointerDown()
        {
            if (!Active)
            {
                return;
            }

            if (state == RewardOpenPanelState.Complete)
            {
                return;
            }

            ProcessNext();
        }

        /// <summary>
        /// Raises Closed before destroying the panel, so listeners still get a live view. The
        /// Active guard ignores clicks while the panel is disabled.
        /// </summary>
        [UsedImplicitly]
        public void CloseButtonClick()
        {
            if (!Active)
            {
                return;
            }

            if (Closed != null)
            {
                Closed(this);
            }

            Destroy(gameObject);
        }

        /// <summary>
        /// Destroys the renderer object created in Init together with the panel.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();

            Destroy(renderTextureRenderer.gameObject);
        }
    }
}
