/*
 * Shows the end-of-game result panel and moves the player through it. Init fills the header,
 * duration, both team rosters, the mode and the rewards from GameResultPanelData, then slides the
 * header and body in from off-screen with the buttons disabled. When the slide-in tween finishes,
 * the state becomes Results and input is re-enabled. AcceptButtonClick then either opens a reward
 * page (state Rewards) or closes; WatchButtonClick always closes. Every close raises Closed with a
 * watch flag and destroys the panel, and OnDestroy clears all Closed subscribers and the static
 * Instance.
 */
using System;
using Pellabex.Outpost.Model.Config;
using Pellabex.Outpost.Model.Game;
using Pellabex.Parzival.Assets;
using Pellabex.Parzival.Date;
using Pellabex.Parzival.Localisation;
using Pellabex.Parzival.UI.View;
using Pellabex.Parzival.UnityObject;
using JetBrains.Annotations;
using TMPro;
using Pellabex.Senso.Model;
using UnityEngine;
using UnityEngine.UI;

namespace Pellabex.Outpost.Game.View.UI
{
    public class GameResultPanelView : BaseUIView
    {
        #region Delegates

        /// <summary>
        /// watch is true only when the panel closes through WatchButtonClick; every close from
        /// AcceptButtonClick passes false.
        /// </summary>
        public delegate void ClosedEventHandler(GameResultPanelView source, bool watch);

        #endregion

        [SerializeField] private GameObject headerGameObject;
        [SerializeField] private RectTransform headerRectTransform;
        [SerializeField] private GameObject headerWinGameObject;
        [SerializeField] private GameObject headerLoseGameObject;
        [SerializeField] private GameObject headerPlainGameObject;
        [SerializeField] private TMP_Text headerText;
        [SerializeField] private GameObject bodyGameObject;
        [SerializeField] private RectTransform bodyRectTransform;
        [SerializeField] private TMP_Text gameDurationText;
        [SerializeField] private GameObject topTeamGameObject;
        [SerializeField] private Transform topTeamMercenaryContainer;
        [SerializeField] private GameObject bottomTeamGameObject;
        [SerializeField] private TMP_Text resultText;
        [SerializeField] private TMP_Text bottomTeamNameText;
        [SerializeField] private Transform bottomTeamMercenaryContainer;
        [SerializeField] private GameObject rewardGameObject;
        [SerializeField] private TMP_Text gameModeText;
        [SerializeField] private TMP_Text rewardLabelText;
        [SerializeField] private TMP_Text medalText;
        [SerializeField] private TMP_Text medalIncrementText;
        [SerializeField] private GameObject[] victoryRewardGameObjects;
        [SerializeField] private TMP_Text victoryRewardPointText;
        [SerializeField] private TMP_Text softCurrencyText;
        [SerializeField] private TMP_Text softCurrencyIncrementText;
        [SerializeField] private GameObject rewardContainerGameObject;
        [SerializeField] private Image rewardImage;
        [SerializeField] private TMP_Text rewardNameText;
        [SerializeField] private Button acceptButton;
        [SerializeField] private TMP_Text acceptButtonText;
        [SerializeField] private Button watchButton;
        [SerializeField] private TMP_Text watchButtonText;
        /// <summary>
        /// Instantiated once per mercenary by AddTeamMemberView, into the top or bottom container
        /// depending on the team.
        /// </summary>
        [SerializeField] private GameObject gameResultTeamMemberPrefabGameobject;

        #region Statics

        /// <summary>
        /// Assigned in Awake and set to null in OnDestroy.
        /// </summary>
        public static GameResultPanelView Instance;

        #endregion

        /// <summary>
        /// Changed only through SwitchState. It becomes Results when the intro tween completes, and
        /// Rewards after the first accept when rewards are shown.
        /// </summary>
        private GameResultPanelState State;
        private GameResultPanelData gameResultPanelData;
        /// <summary>
        /// Kept so that AcceptButtonClick can show the watch button again on the reward page.
        /// </summary>
        private bool enableWatchButton;
        /// <summary>
        /// These are the on-screen layout positions captured in Awake, and Init uses them as the
        /// tween targets.
        /// </summary>
        private Vector2 initialHeaderAnchoredPosition;
        private Vector2 initialBodyAnchoredPosition;

        #region Events

        public event ClosedEventHandler Closed;

        #endregion

        #region UIView implementation

        protected override void Awake()
        {
            base.Awake();

            // The layout positions must be captured before the panels are moved away, or the
            // slide-in would tween back to the off-screen spot.
            initialHeaderAnchoredPosition = headerRectTransform.anchoredPosition;
            initialBodyAnchoredPosition = bodyRectTransform.anchoredPosition;
            // Both panels are moved left by Screen.height anchored units, so they start hidden
            // until Init slides them back.
            headerRectTransform.anchoredPosition = new Vector2(-Screen.height, 0.0f);
            bodyRectTransform.anchoredPosition = new Vector2(-Screen.height, 0.0f);

            Instance = this;
        }

        #endregion

        #region BaseUIView implementation

        /// <summary>
        /// Init must run after Awake, because its tweens target the positions Awake captured.
        /// </summary>
        public void Init(string id, BaseUIView parent, GameResultPanelData gameResultPanelData,
            bool enableWatchButton)
        {
            base.Init(id, parent);

            this.gameResultPanelData = gameResultPanelData;
            this.enableWatchButton = enableWatchButton;

            // Defaults to the defeat wording and only Win switches it, so Lose, Draw and None all
            // use the defeat time key.
            string gameDurationLocaleId = "game_result_defeat_time";

            // The team 0 result chooses the header art: win art, lose art, or plain art for Draw
            // and None. None also blanks the header text.
            switch (gameResultPanelData.Team0GameResult)
            {
                case GameResult.Lose:
                    headerWinGameObject.SetActive(false);
                    headerLoseGameObject.SetActive(true);
                    headerPlainGameObject.SetActive(false);
                    LocalisationManager.ApplyLocaleId(headerText, "game_result_lose");
                    break;
                case GameResult.Draw:
                    headerWinGameObject.SetActive(false);
                    headerLoseGameObject.SetActive(false);
                    headerPlainGameObject.SetActive(true);
                    LocalisationManager.ApplyLocaleId(headerText, "game_result_draw");
                    break;
                case GameResult.Win:
                    headerWinGameObject.SetActive(true);
                    headerLoseGameObject.SetActive(false);
                    headerPlainGameObject.SetActive(false);
                    LocalisationManager.ApplyLocaleId(headerText, "game_result_win");
                    gameDurationLocaleId = "game_result_victory_time";
                    break;
                case GameResult.None:
                    headerWinGameObject.SetActive(false);
                    headerLoseGameObject.SetActive(false);
                    headerPlainGameObject.SetActive(true);
                    headerText.text = string.Empty;
                    break;
            }

            // GameDuration is read as seconds. For example, 125 becomes a TimeSpan of 2 minutes 5
            // seconds before DateUtils formats it.
            LocalisationManager.ApplyFormattedLocaleId(gameDurationText, gameDurationLocaleId,
                (DateUtils.TimespanToFormattedString(TimeSpan.FromSeconds(gameResultPanelData.GameDuration))));

            // Each team 0 mercenary goes into the top container and receives team 0's result,
            // which picks its victory or defeat animation.
            foreach (var teamMember in gameResultPanelData.Team0Mercenaries)
            {
                AddTeamMemberView(teamMember, 0, gameResultPanelData.Team0GameResult);
            }

            foreach (var teamMember in gameResultPanelData.Team1Mercenaries)
            {
                AddTeamMemberView(teamMember, 1, gameResultPanelData.Team1GameResult);
            }

            // A team block is hidden when its mercenary list is empty.
            topTeamGameObject.SetActive(gameResultPanelData.Team0Mercenaries.Count > 0);
            bottomTeamGameObject.SetActive(gameResultPanelData.Team1Mercenaries.Count > 0);

            // resultText reflects only team 1's result, because the header already shows team 0's.
            switch (gameResultPanelData.Team1GameResult)
            {
                case GameResult.Lose:
                    LocalisationManager.ApplyLocaleId(resultText, "game_result_lose");
                    break;
                case GameResult.Draw:
                    LocalisationManager.ApplyLocaleId(resultText, "game_result_draw");
                    break;
                case GameResult.Win:
                    LocalisationManager.ApplyLocaleId(resultText, "game_result_win");
                    break;
                case GameResult.None:
                    resultText.text = string.Empty;
                    break;
            }

            // The bottom team name is always cleared.
            bottomTeamNameText.text = string.Empty;

            switch (gameResultPanelData.GameMode)
            {
                case GameMode.None:
                    gameModeText.text = string.Empty;
                    break;
                case GameMode.Supply:
                    LocalisationManager.ApplyLocaleId(gameModeText, "supply_mode");
                    break;
                case GameMode.Survival:
                    LocalisationManager.ApplyLocaleId(gameModeText, "survival_mode");
                    break;
            }

            LocalisationManager.ApplyLocaleId(rewardLabelText, "game_result_rewards");

            // With ShowRewards, the medal, victory point, currency and reward item fields are
            // filled. Without it, the texts are blanked and the point icons are hidden.
            if (gameResultPanelData.ShowRewards)
            {
                medalText.text = gameResultPanelData.Medals.ToString();

                // Positive increments get an explicit "+" (12 becomes "+12"). Negative ones
                // already carry a minus sign and are tinted red (-5 shows as red "-5"). Zero shows
                // nothing.
                if (gameResultPanelData.MedalIncrement > 0)
                {
                    medalIncrementText.text = string.Format("+{0}", gameResultPanelData.MedalIncrement);
                }
                else if (gameResultPanelData.MedalIncrement < 0)
                {
                    medalIncrementText.text = string.Format("{0}", gameResultPanelData.MedalIncrement);
                    medalIncrementText.faceColor = Color.red;
                }
                else
                {
                    medalIncrementText.text = string.Empty;
                }

                // One icon is turned on per point, in order. With 3 icons, 2 points light the
                // first two, and 5 points light all three.
                for (int i = 0; i < victoryRewardGameObjects.Length; i++)
                {
                    victoryRewardGameObjects[i].SetActive(i < gameResultPanelData.VictoryRewardPoints);
                }

                victoryRewardPointText.text = string.Format("+{0}", gameResultPanelData.VictoryRewardPoints);

                softCurrencyText.text = gameResultPanelData.SoftCurrency.ToString();

                // The currency increment is shown only when it is positive; zero or a negative
                // value leaves the text empty.
                if (gameResultPanelData.SoftCurrencyIncrement > 0)
                {
                    softCurrencyIncrementText.text = string.Format("+{0}", gameResultPanelData.SoftCurrencyIncrement);
                }
                else
                {
                    softCurrencyIncrementText.text = string.Empty;
                }

                if (!string.IsNullOrEmpty(gameResultPanelData.RewardModelId))
                {
                    var reward = ConfigManager.ConfigModel.GetRewardById(gameResultPanelData.RewardModelId);

                    if (reward != null)
                    {
                        // The "<AssetId>_sprite" asset is tried first, then the bare AssetId. If
                        // neither exists, rewardImage keeps its current sprite and color.
                        var sprite = AssetManager.GetObject<Sprite>(string.Format("{0}_sprite", reward.AssetId));
                        if (sprite == null)
                        {
                            sprite = AssetManager.GetObject<Sprite>(string.Format("{0}", reward.AssetId));
                        }

                        if (sprite != null)
                        {
                            rewardImage.sprite = sprite;
                            // Setting the color to white shows the sprite untinted.
                            rewardImage.color = Color.white;
                        }

                        LocalisationManager.ApplyLocaleId(rewardNameText, reward.LocaleId);
                    }
                    else
                    {
                        rewardNameText.text = string.Empty;
                    }
                }
                else
                {
                    rewardNameText.text = string.Empty;
                }
            }
            else
            {
                medalText.text = string.Empty;
                medalIncrementText.text = string.Empty;

                for (int i = 0; i < victoryRewardGameObjects.Length; i++)
                {
                    victoryRewardGameObjects[i].SetActive(false);
                }

                victoryRewardPointText.text = string.Empty;
                softCurrencyText.text = string.Empty;
                softCurrencyIncrementText.text = string.Empty;
            }

            // The reward page stays hidden until AcceptButtonClick moves the panel to Rewards.
            rewardGameObject.SetActive(false);

            LocalisationManager.ApplyLocaleId(acceptButtonText, "game_result_accept_button_label");
            LocalisationManager.ApplyLocaleId(watchButtonText, "game_result_watch_button_label");

            // On the first page the watch button appears only when there are no rewards. With
            // rewards, AcceptButtonClick reveals it on the reward page instead.
            if (!gameResultPanelData.ShowRewards && enableWatchButton)
            {
                watchButton.gameObject.SetActive(true);
            }
            else
            {
                watchButton.gameObject.SetActive(false);
            }

            // The buttons are locked during the slide-in, so no click can act before the state
            // reaches Results.
            Disable(true);

            // The chain plays the header tween and then the body tween, 0.5 s each.
            // OnInitTweenComplete therefore fires about 1 s after Init.
            var tweenChain = new GoTweenChain();
            var headerTween = Go.to(headerRectTransform, 0.5f,
                new GoTweenConfig().vector2Prop("anchoredPosition", initialHeaderAnchoredPosition)
                    .setEaseType(GoEaseType.CircOut));
            var bodyTween = Go.to(bodyRectTransform, 0.5f,
                new GoTweenConfig().vector2Prop("anchoredPosition", initialBodyAnchoredPosition)
                    .setEaseType(GoEaseType.CircOut));

            tweenChain.append(headerTween);
            tweenChain.append(bodyTween);

            tweenChain.setOnCompleteHandler(OnInitTweenComplete);

            tweenChain.play();
        }

        private void SwitchState(GameResultPanelState state)
        {
            State = state;
        }

        /// <summary>
        /// A teamIndex of 0 selects the top container; any other value selects the bottom one.
        /// </summary>
        private void AddTeamMemberView(GameResulMercenaryData gameResulMercenaryData, uint teamIndex,
            GameResult gameResult)
        {
            var mercenaryView = UnityObjectUtils.InstantiateGameObjectWithComponent<GameResultTeamMemberView>(
                gameResultTeamMemberPrefabGameobject, "GameResultTeamMemberView",
                teamIndex == 0 ? topTeamMercenaryContainer : bottomTeamMercenaryContainer, false);

            // The child view's id is the name given to the instantiated object.
            mercenaryView.Init(mercenaryView.gameObject.name, this, gameResulMercenaryData, gameResult);
            AddChildrenUIView(mercenaryView);
        }

        /// <summary>
        /// This handler is the only place the state moves to Results and the buttons become
        /// interactable after Init.
        /// </summary>
        private void OnInitTweenComplete(AbstractGoTween tween)
        {
            SwitchState(GameResultPanelState.Results);
            Enable(true);
        }

        #region IActivatable implementation

        /// <summary>
        /// Besides the base behavior, this sets both buttons' interactable flag, so clicks are
        /// ignored while the panel is disabled.
        /// </summary>
        public override void Enable(bool recursively = true)
        {
            base.Enable(recursively);
            acceptButton.interactable = true;
            watchButton.interactable = true;
        }

        public override void Disable(bool recursively = true)
        {
            base.Disable(recursively);
            acceptButton.interactable = false;
            watchButton.interactable = false;
        }

        #endregion

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // NOTE: This resolves an Editor issue where Closed Events were also being invoked on the next Battle.
            if (Closed != null)
            {
                // GetInvocationList returns an array copy, so removing handlers inside the loop
                // does not disturb the iteration.
                foreach (ClosedEventHandler invocation in Closed.GetInvocationList())
                {
                    Closed -= invocation;
                }
            }

            // Instance is cleared whichever panel is being destroyed.
            Instance = null;
        }

        #endregion

        #region UI actions

        [UsedImplicitly]
        public void AcceptButtonClick()
        {
            // Clicks are ignored while the panel is disabled, for example during the slide-in.
            if (!Active)
            {
                return;
            }

            switch (State)
            {
                // Initial: the intro has not finished, so nothing happens.
                case GameResultPanelState.Initial:
                    break;
                case GameResultPanelState.Results:
                    // With rewards, the first accept turns the view into the reward page: neutral
                    // header, bottom team hidden, reward block shown. The next accept, in Rewards,
                    // closes the panel.
                    if (gameResultPanelData.ShowRewards)
                    {
                        headerWinGameObject.SetActive(false);
                        headerLoseGameObject.SetActive(false);
                        headerPlainGameObject.SetActive(true);

                        bottomTeamGameObject.SetActive(false);
                        rewardGameObject.SetActive(true);
                        SwitchState(GameResultPanelState.Rewards);

                        if (enableWatchButton)
                        {
                            watchButton.gameObject.SetActive(true);
                        }
                    }
                    else
                    {
                        // Closed is raised before the destroy, so subscribers receive a panel that
                        // still exists.
                        Closed?.Invoke(this, false);

                        this.SafeDestroy();
                    }

                    break;
                case GameResultPanelState.Rewards:
                    Closed?.Invoke(this, false);

                    this.SafeDestroy();
                    break;
            }
        }

        [UsedImplicitly]
        public void WatchButtonClick()
        {
            // There is no Active or State check here, so the panel closes at once with watch set
            // to true.
            Closed?.Invoke(this, true);

            this.SafeDestroy();
        }

        #endregion
    }
}
