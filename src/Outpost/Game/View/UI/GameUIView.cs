/*
 * Drives the in-match HUD: it owns the matchmaking, observer, score, control and frag child views,
 * the exit button, the bad-connection icon and two entity-status canvases, and decides which of
 * them are visible. LateAwake publishes the static Instance, registers the children and hides them
 * all. Init then picks the score view for the game mode, subscribes to GameController.StateChanged
 * and runs Refresh. From then on Refresh derives visibility from the controller state and from
 * whether the local user is a player. Other methods build short-lived panels and countdowns from
 * prefabs on the foreground canvas, and forward score, frag and compass updates to the child
 * views.
 */
using Pellabex.Outpost.Model.Game;
using Pellabex.Outpost.UI.View;
using Pellabex.Parzival.Event;
using Pellabex.Parzival.Localisation;
using Pellabex.Parzival.UI;
using Pellabex.Parzival.UI.View;
using Pellabex.Parzival.UnityObject;
using Pellabex.Senso.Math;
using Pellabex.Senso.Model;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

namespace Pellabex.Outpost.Game.View.UI
{
	public class GameUIView : BaseUIView
	{
		/// <summary>
		/// Name of the event sent through EventManager just before GameController.Exit, once the
		/// user accepts the exit popup.
		/// </summary>
		public const string EventExit = "GameUIView.Exit";
		
		[SerializeField] private Button exitButton;
		[SerializeField] private MatchmakingStatusView matchmakingStatusView;
		[SerializeField] private ObserverView observerView;
		[SerializeField] private SupplyScoreView supplyScoreView;
		[SerializeField] private SurvivalScoreView survivalScoreView;
		[SerializeField] private ControlView controlView;
		[SerializeField] private FragView fragView;
		[SerializeField] private GameObject badConnectionIconGameObject;
		
		[SerializeField] private RectTransform entityStatusContainerRectTransform;
		[SerializeField] private RectTransform mercenaryStatusContainerRectTransform;
		/// <summary>
		/// Each status container has its own Canvas, so ShowEntityStatusView and
		/// HideEntityStatusView switch them by enabling the canvas rather than by activating
		/// GameObjects.
		/// </summary>
		[SerializeField] private Canvas entityStatusContainerCanvas;
		[SerializeField] private Canvas mercenaryStatusContainerCanvas;
        
		/// <summary>
		/// Assigned in LateAwake and not reset anywhere in this class; if there are several
		/// instances, the last one to run LateAwake wins.
		/// </summary>
		public static GameUIView Instance;
        
		public MatchmakingStatusView MatchmakingStatusView
		{
			get { return matchmakingStatusView; }
		}

		public ObserverView ObserverView
		{
			get { return observerView; }
		}

		public SupplyScoreView SupplyScoreView
		{
			get { return supplyScoreView; }
		}
        
		public SurvivalScoreView SurvivalScoreView
		{
			get { return survivalScoreView; }
		}
        
		public ControlView ControlView
		{
			get { return controlView; }
		}

		public FragView FragView
		{
			get { return fragView; }
		}

		public RectTransform EntityStatusContainerRectTransform
		{
			get { return entityStatusContainerRectTransform; }
		}

		public RectTransform MercenaryStatusContainerRectTransform
		{
			get { return mercenaryStatusContainerRectTransform; }
		}

		private GameMode gameMode;

		/// <summary>
		/// Points at the same object as one of the typed score fields, so Refresh can show or hide
		/// the active score view without checking the mode again.
		/// </summary>
		private BaseUIView scoreView;

		protected override void LateAwake ()
		{
			base.LateAwake ();

			Instance = this;

			AddChildrenUIView (matchmakingStatusView);
			AddChildrenUIView (observerView);
			AddChildrenUIView (supplyScoreView);
			AddChildrenUIView (survivalScoreView);
			AddChildrenUIView (controlView);
            AddChildrenUIView(fragView);

            // Every child starts hidden without animation (first argument false), so nothing shows
            // before Init and the first Refresh set the real state.
            matchmakingStatusView.Hide (false, true);
			observerView.Hide (false, true);
			supplyScoreView.Hide (false, true);
			survivalScoreView.Hide (false, true);
			controlView.Hide (false, true);
            fragView.Hide(false, true);

            // The shrink compass and the background vignette are prepared once at wake, ahead of
            // any ShowShrinkWarning call.
            survivalScoreView.InitShrinkCompass ();
            UIManager.InitVignette (UILayer.Backgroud);
		}

		/// <summary>
		/// Must run after LateAwake and while GameController.Instance exists, because it subscribes
		/// to that controller and Refresh reads its state at once; score views that don't match the
		/// mode are deactivated at GameObject level, and Refresh never shows them.
		/// </summary>
		public void Init (string id, BaseUIView parent, GameMode gameMode)
		{
			Init (id, parent);
			this.gameMode = gameMode;
			// Only the score view that matches the mode stays active. For any other mode scoreView
			// is left unassigned, and Refresh skips it in every state.
			switch (this.gameMode)
			{
				case GameMode.Supply:
					scoreView = supplyScoreView;
					survivalScoreView.gameObject.SetActive(false);
					break;
                case GameMode.Survival:
					scoreView = survivalScoreView;
                    supplyScoreView.gameObject.SetActive(false);
					break;
                default:
                    survivalScoreView.gameObject.SetActive(false);
                    supplyScoreView.gameObject.SetActive(false);
					break;
            }
			
			// Removed again in OnDestroy.
			GameController.Instance.StateChanged += GameControllerOnStateChanged;
			
			// Applies the state the controller is already in, for which no StateChanged event
			// would arrive.
			Refresh ();
		}

		/// <summary>
		/// Ignores both arguments; Refresh reads GameController.Instance again.
		/// </summary>
		private void GameControllerOnStateChanged(GameController gameController, GameControllerState state)
		{
			Refresh();
		}

		public override void Show (bool animated = false, bool recursively = true)
		{
			base.Show (animated, recursively);

			EnableCanvas ();
		}

		public override void Hide (bool animated = false, bool recursively = true)
		{
			base.Hide (animated, recursively);

			DisableCanvas ();
		}

		/// <summary>
		/// Sets visibility for every child on each call, so the result depends only on the current
		/// State and GameUserMode and not on earlier calls; a state not listed here leaves
		/// everything as it was. The exit button goes to non-player users in Initial, Matchmaking,
		/// Matched, Started and Finished, and is hidden for everyone in None, Cancelled and
		/// Destroyed.
		/// </summary>
		public void Refresh()
		{
			GameUserMode gameUserMode = GameController.Instance.GameUserMode;
			bool isPlayer = gameUserMode == GameUserMode.Player;

			switch (GameController.Instance.State)
			{
				case GameControllerState.None:
					HideExitButton();
					matchmakingStatusView.Hide (false, true);
                    // In None, Initial and Matchmaking the observer view is hidden non-recursively
                    // (second argument false), while Cancelled, Finished and Destroyed hide it
                    // recursively.
                    observerView.Hide(false, false);
					scoreView?.Hide (false, true);
					controlView.Hide (false, true);
                    fragView.Hide(false, true);
					HideEntityStatusView();
					break;
				case GameControllerState.Initial:
					exitButton.gameObject.SetActive (!isPlayer);
					matchmakingStatusView.Hide (false, true);
					observerView.Hide (false, false);
					scoreView?.Hide (false, true);
					controlView.Hide (false, true);
                    fragView.Hide(false, true);
					HideEntityStatusView();
					break;
				case GameControllerState.Matchmaking:
					exitButton.gameObject.SetActive (!isPlayer);
					matchmakingStatusView.Hide (false, true);
                    observerView.Hide(false, false);
					scoreView?.Hide (false, true);
					controlView.Hide (false, true);
                    fragView.Hide(false, true);
					HideEntityStatusView();
					break;
				case GameControllerState.Matched:
					exitButton.gameObject.SetActive (!isPlayer);
					// Matched splits by role: a non-player gets the observer view with the team
					// bet view hidden and the bet panel shown, and a player gets the matchmaking
					// status instead.
					if (!isPlayer)
					{
						matchmakingStatusView.Hide (false, true);
						observerView.Show (false, true);
						observerView.TeamBetView.Hide(false, true);
						observerView.ShowBetPanel();
					}
					else
					{
						matchmakingStatusView.Show (false, true);
						observerView.Hide (false, false);
					}
					scoreView?.Hide (false, true);
					controlView.Hide (false, true);
					// Besides hiding the control view, this also hides the special-weapon button
					// and both joysticks one by one.
					controlView.HideSpecialWeaponButtonView();
					controlView.HideJoystick();
					controlView.HideSecondaryJoystick();
                    fragView.Hide(false, true);
					HideEntityStatusView();
					break;
				case GameControllerState.Cancelled:
					HideExitButton();
					matchmakingStatusView.Hide (false, true);
					observerView.Hide (false, true);
					scoreView?.Hide (false, true);
					controlView.Hide (false, true);
                    fragView.Hide(false, true);
					HideEntityStatusView();
					break;
				// Started is the only state that shows scoreView and the frag view, and the only
				// one that doesn't call HideEntityStatusView, so the status canvases keep their
				// last setting and are shown only through ShowEntityStatusView.
				case GameControllerState.Started:
					exitButton.gameObject.SetActive (!isPlayer);
					matchmakingStatusView.Hide (false, true);
					if (!isPlayer)
					{
						// Non-players keep the observer view (shown non-recursively) but lose the
						// team bet view once play starts.
						observerView.Show (false, false);
						observerView.TeamBetView.Hide(false, true);
					}
					scoreView?.Show (false, true);
					// Only a player gets the controls and both joysticks.
					if (isPlayer)
					{
						controlView.Show (false, true);
						controlView.ShowJoystick();
						controlView.ShowSecondaryJoystick();
					}
					else
					{
						controlView.Hide (false, true);
					}
                    fragView.Show(false, true);
					break;
				case GameControllerState.Finished:
					exitButton.gameObject.SetActive (!isPlayer);
					matchmakingStatusView.Hide (false, true);
					observerView.Hide (false, true);
					scoreView?.Hide (false, true);
					controlView.Hide (false, true);
                    fragView.Hide(false, true);
					HideEntityStatusView();
					break;
				case GameControllerState.Destroyed:
					HideExitButton();
					matchmakingStatusView.Hide (false, true);
					observerView.Hide (false, true);
					scoreView?.Hide (false, true);
					controlView.Hide (false, true);
                    fragView.Hide(false, true);
					HideEntityStatusView();
					break;
			}
		}

        /// <summary>
        /// These bypass the role rule in Refresh; the next Refresh overwrites whatever they set.
        /// </summary>
        public void ShowExitButton()
        {
            exitButton.gameObject.SetActive(true);
        }
        
        public void HideExitButton()
        {
            exitButton.gameObject.SetActive(false);
        }

        /// <summary>
        /// Outside Supply mode Init deactivates the supply view, so these updates are not visible
        /// there.
        /// </summary>
        public void SetSupplyLeftScore(uint score, float fill)
		{
			supplyScoreView.SetLeftScore(score, fill);
		}

		public void SetSupplyRightScore(uint score, float fill)
		{
			supplyScoreView.SetRightScore(score, fill);
		}

		public void SetSurvivalScore (uint frags, uint survival)
		{
			survivalScoreView.SetScore(frags, survival);
		}

        public void AddFragView (Mercenary mercenary0, Mercenary mercenary1)
        {
            // Passes mercenary0's name first, together with whether mercenary0's team is the
            // user's team; the frag view decides how the pair is shown.
            fragView.AddFrag(mercenary0.Name, mercenary1.Name, GameController.Instance.IsUserMercenaryTeam(mercenary0.TeamIndex));
        }

		/// <summary>
		/// Each call loads the prefab and creates a new panel under the foreground canvas,
		/// initialised with the current map and the game's total mercenary count cast to uint. This
		/// class keeps no reference to it, so the caller owns the returned view and its removal.
		/// </summary>
		public MapDeployPanelView ShowMapDeployPanel(Point deployPathOriginPosition, Point deployPathTargetPosition, float deployPathRadius, float duration)
		{
			GameObject prefab = UnityObjectUtils.LoadPrefab<GameObject>("Prefabs/BattleUI/SurvivalMode/PanelMapDeploy");
			MapDeployPanelView mapDeployPanelView = UnityObjectUtils.InstantiateGameObjectWithComponent<MapDeployPanelView>(prefab, "MapDeployPanelView", UIManager.GetCanvas (UILayer.Foreground));
			
			Senso.Model.Game game = GameController.Instance.Game;
			Senso.Model.Map map = GameController.Instance.GameMap;
			
			mapDeployPanelView.Init(mapDeployPanelView.gameObject.name, null, null, map, (uint)game.TotalMercenaryCount);
			mapDeployPanelView.SetPath(deployPathOriginPosition, deployPathTargetPosition, deployPathRadius, duration);
			
            return mapDeployPanelView;
        }

        /// <summary>
        /// Same pattern as ShowMapDeployPanel: a new instance on each call, owned by the caller,
        /// with observed passed on to the countdown's Init.
        /// </summary>
        public GameStartCountdownView ShowGameStartCountdown(uint countdownTime, bool observed)
        {
            GameObject prefab = UnityObjectUtils.LoadPrefab<GameObject>("Prefabs/GenericUI/Game/GameStartCountdown");
            GameStartCountdownView gameStartCountdownView = UnityObjectUtils.InstantiateGameObjectWithComponent<GameStartCountdownView>(prefab, "GameStartCountdownView", UIManager.GetCanvas (UILayer.Foreground));
			gameStartCountdownView.Init(gameStartCountdownView.gameObject.name, null, countdownTime, observed);
            return gameStartCountdownView;
        }

        public GameRespawnCountdownView ShowRespawnCountdown(uint countdownTime)
        {
            GameObject prefab = UnityObjectUtils.LoadPrefab<GameObject>("Prefabs/GenericUI/Game/GameRespawnCountdown");
			GameRespawnCountdownView gameRespawnCountdownView = UnityObjectUtils.InstantiateGameObjectWithComponent<GameRespawnCountdownView>(prefab, "GameRespawnCountdownView", UIManager.GetCanvas (UILayer.Foreground));
			gameRespawnCountdownView.Init(gameRespawnCountdownView.gameObject.name, null, countdownTime);
            return gameRespawnCountdownView;
        }
        
        public void ShowEntityStatusView()
        {
            entityStatusContainerCanvas.enabled = true;
            mercenaryStatusContainerCanvas.enabled = true;
        }
        
        public void HideEntityStatusView()
        {
            entityStatusContainerCanvas.enabled = false;
            mercenaryStatusContainerCanvas.enabled = false;
        }

        public GameResultPanelView ShowGameResultPanel (GameResultPanelData gameResultPanelData, bool enableWatchButton)
        {   
            GameObject prefab = UnityObjectUtils.LoadPrefab<GameObject>("Prefabs/BattleUI/Universal/PanelGameResult");
            GameResultPanelView panelGameResultPanel = UnityObjectUtils.InstantiateGameObjectWithComponent<GameResultPanelView>(prefab, "GameResultPanelView", UIManager.GetCanvas (UILayer.Foreground));
            panelGameResultPanel.Init(panelGameResultPanel.gameObject.name, null, gameResultPanelData, enableWatchButton);
            return panelGameResultPanel;
        }

        /// <summary>
        /// The countdown gets a ground-plane point built from x and z, with y dropped, while the
        /// compass gets the full Vector3 and the radius; for example (10, 2, -5) becomes (10, -5).
        /// </summary>
        public void ShowShrinkWarning(uint countdownTime, Vector3 shrinkAreaPosition, float radius)
        {
	        survivalScoreView.StartShrinkCountdown (countdownTime, new Vector2(shrinkAreaPosition.x, shrinkAreaPosition.z));
	        survivalScoreView.ShowShrinkCompass(shrinkAreaPosition, radius);
        }

        public void ShowDropAlertCompass(float duration, Vector2 dropAreaPosition)
        {
            survivalScoreView.ShowDropAlertCompass(duration, dropAreaPosition);
        }
        
        public void HideDropAlertCompass()
        {
            survivalScoreView.HideDropAlertCompass();
        }

        public void ShowBadConnection ()
        {
            badConnectionIconGameObject.SetActive (true);
        }
        
        public void HideBadConnection()
        {
            badConnectionIconGameObject.SetActive (false);
        }

        /// <summary>
        /// Unsubscribes so the controller stops calling Refresh on this view;
        /// GameController.Instance must still exist at that point.
        /// </summary>
        protected override void OnDestroy ()
        {
            base.OnDestroy ();
            
            GameController.Instance.StateChanged -= GameControllerOnStateChanged;
        }

        /// <summary>
        /// Indices follow the order of the options array in ExitButtonClick: 0 is cancel and 1 is
        /// accept, so only accepting exits. The event goes out before GameController.Exit runs.
        /// </summary>
        private static void ExitPopupViewOnOptionSelected (uint optionIndex)
        {
            if (optionIndex == 1)
            {
                EventManager.Dispatch (null, EventExit, null);
                GameController.Instance.Exit ();
            }
        }

        /// <summary>
        /// No code in this class calls it, and the attribute keeps it from being flagged as unused;
        /// it shows no popup while this view is not Active.
        /// </summary>
        [UsedImplicitly]
        public void ExitButtonClick ()
        {
            if (!Active)
                return;

            UIManager.ShowPopup (
                                 "exit_game_title".ToLocale (),
                                 "exit_game_body".ToLocale (),
                                 new[]
                                 {
                                     "option_cancel".ToLocale (),
                                     "option_accept".ToLocale ()
                                 },
                                 null,
                                 ExitPopupViewOnOptionSelected);
        }
	}
}
