/*
 * Runs the client side of one match in a Unity scene. It waits for the app's scene-change event,
 * reads the scene data, wires up input, network and matchmaking events, and then moves through
 * GameControllerState values, each of which turns groups of input on or off. Server messages
 * arrive through TatamiClient and are dispatched by message code to static processor methods,
 * which receive this controller, the model Game and both views. User stick, pointer and button
 * input becomes binary messages to the server, with optional local movement prediction. LateUpdate
 * steps the model at the server update rate, and for a team 0 player in Supply mode the
 * coordinates and angles are mirrored.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using Pellabex.Outpost.Game.Camera;
using Pellabex.Outpost.Game.Input;
using Pellabex.Outpost.Game.Message;
using Pellabex.Outpost.Game.View;
using Pellabex.Outpost.Game.View.UI;
using Pellabex.Outpost.Model.Config;
using Pellabex.Outpost.Model.Net;
using Pellabex.Outpost.Model.Persistence;
using Pellabex.Outpost.Net;
using Pellabex.Outpost.Utils;
using Pellabex.Parzival.Coroutines;
using Pellabex.Parzival.Event;
using Pellabex.Parzival.Input;
using Pellabex.Parzival.UI;
using Pellabex.Senso.Model;
using Pellabex.Senso.Model.Config;
using Pellabex.Senso.Model.Net;
using Pellabex.Senso.Math;
using Pellabex.Senso.Utils;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Pellabex.Outpost.Game {
	public class GameController : MonoBehaviour {
		/// <summary>
		/// Assigned in Awake, so it holds the most recently awakened controller.
		/// </summary>
		public static GameController Instance;

		[SerializeField] private GameView gameView;
		[SerializeField] private GameUIView gameUIView;
		[SerializeField] private GameInputManager gameInputManager;

		private MatchmakingManager matchmakingManager;
		public GameInputManager GameInputManager => gameInputManager;

		/// <summary>
		/// Only UpdateFire checks this flag, and only while a pointer or secondary stick is
		/// dragging. StartFire sends its update under a different condition.
		/// </summary>
		public bool SendInputFireUpdateMessage;

		public GameMode GameMode { get; private set; }
		public GameUserMode GameUserMode { get; private set; }

		public Senso.Model.Game Game { get; private set; }
		public Senso.Model.Map GameMap { get; private set; }

		public delegate void StateChangedEventHandler(GameController gameController, GameControllerState state);

		public event StateChangedEventHandler StateChanged;

		public GameControllerState State { get; private set; }
		/// <summary>
		/// Stays -1 until matchmaking completes in Player mode. UserMercenary is set separately
		/// through SetUserMercenary, so the id can be known before the mercenary object exists.
		/// </summary>
		public int UserMercenaryId { get; private set; } = -1;
		public Mercenary UserMercenary { get; private set; }
		public bool HasUserMercenary => UserMercenary != null;
		/// <summary>
		/// Is -1 while no user mercenary is set, as for observers or before the mercenary arrives.
		/// </summary>
		public int UserTeamIndex => UserMercenary?.TeamIndex ?? -1;

		public bool IsSpecialFireActive { get; private set; }
		public bool IsDeathBetActive { get; private set; }
		public Vector2 DropAlertPosition { get; private set; }
		/// <summary>
		/// -1 means there is no alert, which is what HasDropAlert tests. ClearDropAlert restores
		/// this value.
		/// </summary>
		public int DropAlertEntityId { get; private set; } = -1;

		public bool HasDropAlert => DropAlertEntityId != -1;
		public byte BetTeamIndex { get; private set; }

		/// <summary>
		/// True only in Supply mode for a non-observer whose mercenary is on team 0. The
		/// ProcessMirror methods flip values only when this holds and State is at or past Matched.
		/// </summary>
		public bool IsMirrored
			=> GameMode == GameMode.Supply && GameUserMode != GameUserMode.Observer && HasUserMercenary &&
			   UserMercenary.TeamIndex == 0;

		public TatamiClient TatamiClient { get; private set; }

		public delegate void MessageProcessor(BinaryReader binaryReader, GameController gameController,
			Senso.Model.Game game, GameView gameView,
			GameUIView gameUIView);

		/// <summary>
		/// Shared by every controller instance. TatamiClientOnMessageReceived skips any code
		/// missing from this table without reading its payload.
		/// </summary>
		private static readonly Dictionary<ServerMessageCode, MessageProcessor> messageProcessorMap =
			new Dictionary<ServerMessageCode, MessageProcessor> {
				{ServerMessageCode.Cancel, GameMessageProcessor.ProcessCancelMessage},
				{ServerMessageCode.MatchmakingComplete, GameMessageProcessor.ProcessMatchmakingCompleteMessage},
				{ServerMessageCode.GameStart, GameMessageProcessor.ProcessGameStartMessage},
				{ServerMessageCode.GameResume, GameMessageProcessor.ProcessGameResumeMessage},
				{ServerMessageCode.SupplyTeamItemCountUpdate, GameMessageProcessor.ProcessSupplyTeamItemCountMessage},
				{ServerMessageCode.SupplyVictoryTimerStart, GameMessageProcessor.ProcessSupplyVictoryTimerStartMessage},
				{ServerMessageCode.SupplyVictoryTimerStop, GameMessageProcessor.ProcessSupplyVictoryTimerStopMessage},
				{ServerMessageCode.GameResult, GameMessageProcessor.ProcessGameResultMessage},
				{ServerMessageCode.GameEnd, GameMessageProcessor.ProcessGameEndMessage},
				{ServerMessageCode.BetResult, GameMessageProcessor.ProcessBetResultMessage},

				{ServerMessageCode.TileDestroyed, MapMessageProcessor.ProcessTileDestroyedMessage},
				{ServerMessageCode.TileRegenerated, MapMessageProcessor.ProcessTileRegeneratedMessage},

				{ServerMessageCode.MercenaryIn, MercenaryMessageProcessor.ProcessMercenaryInMessage},
				{ServerMessageCode.MercenaryOut, MercenaryMessageProcessor.ProcessMercenaryOutMessage},
				{ServerMessageCode.MercenaryUpdate, MercenaryMessageProcessor.ProcessMercenaryUpdateMessage},
				{ServerMessageCode.MercenaryDead, MercenaryMessageProcessor.ProcessMercenaryDeadMessage},
				{ServerMessageCode.MercenaryEffect, MercenaryMessageProcessor.ProcessMercenaryEffectTriggeredMessage},
				{ServerMessageCode.MercenarySetTeam, MercenaryMessageProcessor.ProcessMercenarySetTeamMessage},
				{ServerMessageCode.MercenaryRespawn, MercenaryMessageProcessor.ProcessMercenaryRespawnMessage},
				{ServerMessageCode.StartGuidingProjectile, MercenaryMessageProcessor.ProcessMercenaryStartGuidingProjectileMessage},
				{ServerMessageCode.StopGuidingProjectile, MercenaryMessageProcessor.ProcessMercenaryStopGuidingProjectileMessage},
				{ServerMessageCode.MercenaryFlareStatusChange, MercenaryMessageProcessor.ProcessMercenaryFlareStatusChangeMessage},

				{ServerMessageCode.ProjectileIn, ProjectileMessageProcessor.ProcessProjectileInMessage},
				{ServerMessageCode.ProjectileOut, ProjectileMessageProcessor.ProcessProjectileOutMessage},
				{ServerMessageCode.ProjectileUpdate, ProjectileMessageProcessor.ProcessProjectileUpdateMessage},
				{ServerMessageCode.ProjectileImpact, ProjectileMessageProcessor.ProcessProjectileImpactMessage},
				{ServerMessageCode.ProjectileSetTarget, ProjectileMessageProcessor.ProcessProjectileSetTargetMessage},

				{ServerMessageCode.ItemIn, ItemMessageProcessor.ProcessItemInMessage},
				{ServerMessageCode.ItemOut, ItemMessageProcessor.ProcessItemOutMessage},
				{ServerMessageCode.ItemUpdate, ItemMessageProcessor.ProcessItemUpdateMessage},

				{ServerMessageCode.MercenaryItemCountUpdate,
					MercenaryMessageProcessor.ProcessMercenaryItemCountUpdateMessage},

				{ServerMessageCode.WeaponFire, WeaponMessageProcessor.ProcessWeaponFireMessage},
				{ServerMessageCode.WeaponIn, WeaponMessageProcessor.ProcessWeaponInMessage},
				{ServerMessageCode.WeaponOut, WeaponMessageProcessor.ProcessWeaponOutMessage},
				{ServerMessageCode.WeaponUpdate, WeaponMessageProcessor.ProcessWeaponUpdateMessage},
				{ServerMessageCode.WeaponSetTarget, WeaponMessageProcessor.ProcessWeaponSetTargetMessage},
				{ServerMessageCode.WeaponStartFiring, WeaponMessageProcessor.ProcessWeaponStartFiringMessage},
				{ServerMessageCode.WeaponStopFiring, WeaponMessageProcessor.ProcessWeaponStopFiringMessage},

				{ServerMessageCode.EntityVisibility, EntityMessageProcessor.ProcessEntityVisibilityMessage},
				{ServerMessageCode.ExplosionIn, EntityMessageProcessor.ProcessExplosionInMessage},
				{ServerMessageCode.ExplosionImpact, EntityMessageProcessor.ProcessExplosionImpactMessage},
				
				{ServerMessageCode.Chat, ObserverMessageProcessor.ProcessChatMessage},
				{ServerMessageCode.TeamBet, ObserverMessageProcessor.ProcessTeamBetMessage},
				{ServerMessageCode.ActivateDeathBet, ObserverMessageProcessor.ProcessActivateDeathBetMessge},
				{ServerMessageCode.DeathBet, ObserverMessageProcessor.ProcessDeathBetMessage},
				{ServerMessageCode.DeathBetResult, ObserverMessageProcessor.ProcessDeathBetResultMessage},

				{ServerMessageCode.ShrinkWarning, ShrinkMessageProcessor.ProcessShrinkWarningMessage},
				{ServerMessageCode.Shrink, ShrinkMessageProcessor.ProcessShrinkMessage},
				{ServerMessageCode.ShrinkImpact, ShrinkMessageProcessor.ProcessShrinkImpactMessage},

				{ServerMessageCode.CrateIn, CrateMessageProcessor.ProcessCrateInMessage},
				{ServerMessageCode.CrateOut, CrateMessageProcessor.ProcessCrateOutMessage},
				{ServerMessageCode.CrateUpdate, CrateMessageProcessor.ProcessCrateUpdateMessage},
				{ServerMessageCode.CrateEnergyUpdate, CrateMessageProcessor.ProcessCrateEnergyUpdateMessage},
				{ServerMessageCode.DropAlertIn, CrateMessageProcessor.ProcessDropAlertInMessage},
				{ServerMessageCode.DropAlertOut, CrateMessageProcessor.ProcessDropAlertOutMessage}
			};

		/// <summary>
		/// Read from config in Init. It sets the fixed step length and the distance that prediction
		/// moves the mercenary per step. A value of zero would make targetDeltaTime infinite, and
		/// LateUpdate would then never step.
		/// </summary>
		private int serverUpdateFrequency;
		/// <summary>
		/// Reused as the out target of each table lookup. It holds no state that matters between
		/// messages.
		/// </summary>
		private MessageProcessor messageProcessor;

		/// <summary>
		/// Seconds per server step, for example 0.05 at 20 updates per second. remainingTime
		/// collects frame time that has not yet been spent on steps.
		/// </summary>
		private float targetDeltaTime;
		private float remainingTime;

		/// <summary>
		/// The last camera tile-area position sent to the server. It starts at the zero vector, so
		/// the first check compares against the origin.
		/// </summary>
		private Vector3 lastVisibleTileAreaPosition;
		/// <summary>
		/// Observer drag state: whether a drag is active, and the mouse position and camera target
		/// captured when the drag began.
		/// </summary>
		private bool mapDragging;
		private Vector3 mapDraggingMousePosition;
		private Vector3 mapDraggingCameraTargetPosition;
		private Mercenary cameraFollowedMercenary;

		/// <summary>
		/// Init depends on OutpostModel.LoadSceneData, so it is not called here. It is deferred to
		/// the OutpostApp.SceneChange event, registered through EventManager.Once. The UI view is
		/// hidden until Init shows it again.
		/// </summary>
		private void Awake() {
			Instance = this;
			SetState(GameControllerState.Initial);

			EventManager.Once("OutpostApp.SceneChange", OnAppSceneChange);

			gameUIView.Hide(animated: true);
		}

		private void OnAppSceneChange(object source, object data0, object data1) {
			Init();
		}

		private void Init() {
			// The cast throws if the loaded scene data is not a GameSceneData.
			GameSceneData gameSceneData = (GameSceneData)OutpostModel.LoadSceneData;
			GameMode = gameSceneData.GameMode;
			GameUserMode = gameSceneData.GameUserMode;

			// Handlers are attached before gameInputManager.Init, so they are already present for
			// any event that Init raises.
			gameInputManager.ButtonUpdate += GameInputManagerOnButtonUpdate;
			gameInputManager.PointerUpdate += GameInputManagerOnPointerUpdate;
			gameInputManager.JoystickUpdate += GameInputManagerOnJoystickUpdate;
			gameInputManager.JoystickStartDrag += GameInputManagerOnJoystickStartDrag;
			gameInputManager.JoystickStopDrag += GameInputManagerOnJoystickStopDrag;
			gameInputManager.Init(GameMode, GameUserMode);

			// TatamiClient exists only after Init. The joystick handler, CloseConnection and
			// OnDestroy all use it without a null check.
			TatamiClient = new TatamiClient(Encoding.UTF8);
			TatamiClient.Error += TatamiClientOnError;
			TatamiClient.Disconnected += TatamiClientOnDisconnected;
			TatamiClient.MessageReceived += TatamiClientOnMessageReceived;
			TatamiClient.MessageBatchStarted += TatamiClientOnMessageBatchStarted;
			TatamiClient.MessageBatchFinished += TatamiClientOnMessageBatchFinished;
			TatamiClient.HighLatencyStarted += TatamiClientOnHighLatencyStarted;
			TatamiClient.HighLatencyFinished += TatamiClientOnHighLatencyFinished;

			matchmakingManager = new MatchmakingManager();
			matchmakingManager.MatchmakingError += MatchmakingManagerOnMatchmakingError;
			matchmakingManager.MatchmakingComplete += MatchmakingManagerOnMatchmakingComplete;

			matchmakingManager.Init(GameMode, GameUserMode);

			serverUpdateFrequency = ConfigManager.Config.ServerUpdateFrequency;
			// Example: a frequency of 20 gives a step length of 0.05 seconds.
			targetDeltaTime = 1f / serverUpdateFrequency;

			// Only Player and Observer show a loading panel here. Any other user mode shows none.
			switch (GameUserMode) {
				case GameUserMode.Player:
					UIManager.ShowLoadingPanel("looking for games");
					break;
				case GameUserMode.Observer:
					UIManager.ShowLoadingPanel("looking for games to observe");
					break;
			}

			gameUIView.Show(animated: true);
			// Matchmaking disables all input until the match is found.
			SetState(GameControllerState.Matchmaking);
		}

		public void SetUserMercenary(Mercenary mercenary) {
			UserMercenary = mercenary;
		}

		public void SetBetTeamIndex(byte betTeamIndex) {
			BetTeamIndex = betTeamIndex;
		}

		/// <summary>
		/// Only reliable batches bracket map tile processing. MapMessageProcessor collects changes
		/// between StartBatch and EndBatch(gameView).
		/// </summary>
		private void TatamiClientOnMessageBatchStarted(TatamiClient source, int messageCount, bool reliable) {
			if (reliable) {
				MapMessageProcessor.StartBatch();
			}
		}

		private void TatamiClientOnMessageBatchFinished(TatamiClient source, bool reliable) {
			if (reliable) {
				MapMessageProcessor.EndBatch(gameView);
			}
		}

		private void TatamiClientOnHighLatencyStarted(TatamiClient source) {
			gameUIView.ShowBadConnection();
		}

		private void TatamiClientOnHighLatencyFinished(TatamiClient source) {
			gameUIView.HideBadConnection();
		}

		/// <summary>
		/// Any matchmaking error cancels the match and returns to the Main scene. The error type is
		/// not inspected.
		/// </summary>
		private void MatchmakingManagerOnMatchmakingError(MatchmakingManager source,
			MatchmakingErrorType errorType) {
			Cancel();
		}

		private void MatchmakingManagerOnMatchmakingComplete(MatchmakingManager source,
			MatchmakingGameConfig matchmakingGameConfig) {
			// The state changes before Game is created. StateChanged listeners therefore run while
			// Game still holds its earlier value, which is null on the first match. LateUpdate and
			// Update guard against that null.
			SetState(GameControllerState.Matched);

			var gameConfig = new GameConfig {
				TeamCount = matchmakingGameConfig.TeamCount,
				MercenaryCount = matchmakingGameConfig.MercenaryCount,
				World = new World(matchmakingGameConfig.GameMapName, matchmakingGameConfig.MatchmakingMap,
					matchmakingGameConfig.TeamCount, false, 0),
				ConfigModel = ConfigManager.ConfigModel,
				GameMode = GameMode,
				MaxItemsPerEntity = -1,
				BeginCountdown = 0,
				ServerUpdateFrequency = serverUpdateFrequency
			};

			Game = new Senso.Model.Game(gameConfig);
			GameMap = matchmakingGameConfig.GameMap;

			// Observers keep UserMercenaryId at -1.
			if (GameUserMode == GameUserMode.Player) {
				UserMercenaryId = matchmakingGameConfig.UserMercenaryId;
			}

			gameView.Init(Game);
			gameUIView.Init(gameUIView.gameObject.name, null, GameMode);

			// The loading panel is hidden through a coroutine after a one-second delay, not at
			// once.
			CoroutineManager.Instance.StartExternalCoroutine(UIManager.DelayedHideLoadingPanel(1f));
		}

		private void TatamiClientOnError(TatamiClient tatamiClient, string error) {
		}

		/// <summary>
		/// A disconnect during any live or pre-game state cancels the match and switches scene.
		/// Cancelled, Finished and Destroyed ignore it, so no second scene switch starts from those
		/// states.
		/// </summary>
		private void TatamiClientOnDisconnected(TatamiClient tatamiClient) {
			switch (State) {
				case GameControllerState.None:
				case GameControllerState.Initial:
				case GameControllerState.Matchmaking:
				case GameControllerState.Matched:
				case GameControllerState.Started:
					Cancel();
					break;
				case GameControllerState.Cancelled:
				case GameControllerState.Finished:
				case GameControllerState.Destroyed:
					break;
			}
		}

		private void TatamiClientOnMessageReceived(TatamiClient tatamiClient, ushort type,
			BinaryReader binaryReader) {
			// Messages are dropped once the match is cancelled or destroyed. Finished still
			// processes them.
			if (State == GameControllerState.Cancelled || State == GameControllerState.Destroyed) {
				return;
			}

			var serverMessageCode = (ServerMessageCode)type;

			if (messageProcessorMap.TryGetValue(serverMessageCode, out messageProcessor)) {
				messageProcessor.Invoke(binaryReader, this, Game, gameView, gameUIView);
			}
		}

		private void GameInputManagerOnButtonUpdate(GameInputManager source, UserControl userControl,
			UserControlState userControlState) {
			// Special fire toggles on button release. Down and any other state are ignored.
			// Turning it off here passes consume false, so the button shows Inactive rather than
			// Consume.
			switch (userControl) {
				case UserControl.SpecialFireButton:
					if (userControlState == UserControlState.Up)
					{
						if (!IsSpecialFireActive)
						{
							ActivateSpecialFire();
						}
						else
						{
							DeactivateSpecialFire(false);
						}
					}
					break;
			}
		}

		private void GameInputManagerOnPointerUpdate(GameInputManager source, UserControl userControl,
			UserControlState userControlState, int index, Vector3 screenPosition, Vector3 worldPosition) {
			// Pointer input is ignored until the user mercenary is known. This also covers
			// observers, who never get one.
			if (UserMercenary == null) {
				return;
			}

			switch (userControl) {
				case UserControl.Pointer:
					// Down shows the fire helper, Drag moves it, and Up sends the fire message.
					switch (userControlState) {
						case UserControlState.Down:
							StartFire(worldPosition);
							break;
						case UserControlState.Up:
							EndFire(worldPosition);
							break;
						case UserControlState.Drag:
							UpdateFire(worldPosition);
							break;
					}

					break;
			}
		}

		private void GameInputManagerOnJoystickUpdate(GameInputManager source, UserControl userControl,
			UserControlState userControlState, int index, float angle, float value) {
			if (userControl == UserControl.Joystick) {
				// The angle is mirrored first and then quantized to a byte as angle / 360 * 256,
				// rounded. Example: 90 gives 64. A mirrored 270 becomes 450, which gives 320, and
				// the cast to byte wraps it to 64. Deflection is reduced to full or none at a 0.05
				// threshold.
				angle = ProcessMirrorAngle(angle);
				var binaryAngle = (byte)Mathf.RoundToInt(angle / 360f * 256f);
				var binaryForwardMovement = value > 0.05f ? (byte)255 : (byte)0;

				// The control message is sent before every check below. The server therefore
				// receives stick updates even when prediction is off, input is disabled or the
				// state is wrong.
				TatamiClient.SendBinary(TatamiMessage.GetUserJoystickControlUpdateMessage((byte)userControl,
					(byte)userControlState, binaryAngle, binaryForwardMovement));

				// From here on out, we simulate the motion locally until the server corrects us
				if (!GameInputManager.InputEnabled) {
					return;
				}

				if (State != GameControllerState.Matched && State != GameControllerState.Started) {
					return;
				}

				if (!ConfigManager.Config.Prediction || !GameInputManager.IsMoving) {
					return;
				}

				if (UserMercenary == null || value <= 0.05f) {
					return;
				}

				// Converts the byte back to an angle measured from the other axis. Example: byte
				// 64 gives 0, byte 0 gives 64 * 360 / 255, about 90.35, and byte 128 gives about
				// -90.35, which the check below turns into 269.65.
				float correctedAngle = (64 - binaryAngle) * 360f / 255f;

				if (correctedAngle >= 360f) {
					correctedAngle -= 360f;
				}

				if (correctedAngle < 0f) {
					correctedAngle += 360f;
				}

				// The distance covered in one server step. Example: a forward speed of 5 at 20
				// updates per second gives 0.25 per predicted update.
				float movement = UserMercenary.CmClass.ForwardSpeed / serverUpdateFrequency;
				UserMercenary.PredictedUpdate(correctedAngle, movement);
				// To here
			} else if (userControl == UserControl.SecondaryJoystick && source.IsSecondaryJoystickDragging) {
				UpdateFire(GetSecondaryJoystickFireTargetPosition(angle, value));
			}
		}

		private void GameInputManagerOnJoystickStartDrag(GameInputManager source, UserControl userControl,
			int index, float angle, float value) {
			if (userControl == UserControl.SecondaryJoystick) {
				// Deflection below 0.25 does not start firing or show the helper. The stop-drag
				// handler has no such threshold and still calls EndFire.
				if (value < 0.25f) {
					return;
				}

				StartFire(GetSecondaryJoystickFireTargetPosition(angle, value));
			}
		}

		private void GameInputManagerOnJoystickStopDrag(GameInputManager source, UserControl userControl,
			int index, float angle, float value) {
			if (userControl == UserControl.SecondaryJoystick) {
				EndFire(GetSecondaryJoystickFireTargetPosition(angle, value));
			}
		}

		/// <summary>
		/// Maps a secondary-stick angle and deflection to a ground point around the user mercenary's
		/// view, which stands at its mirrored position, like a tap on the ground. Angle 0 points
		/// along +z and 90 along +x, and full deflection reaches the projectile range of the weapon
		/// that will fire, or 1 unit when no range is found. Expects UserMercenary to be set.
		/// </summary>
		private Vector3 GetSecondaryJoystickFireTargetPosition(float angle, float value) {
			Vector3 point = ProcessMirrorCoordinates(UserMercenary.Collider.Position.ToVector3());
			Weapon weapon = IsSpecialFireActive
				? UserMercenary.SpecialWeapon
				: UserMercenary.Weapon;

			float range = weapon?.CmWeapon?.Projectile?.Range ?? 1f;

			// Example: angle 90, value 0.5 and range 8 move the point 4 units along +x and about 0
			// along z.
			point.y = 0f;
			point.x += Mathf.Sin(angle * Mathf.Deg2Rad) * value * range;
			point.z += Mathf.Cos(angle * Mathf.Deg2Rad) * value * range;

			return point;
		}

		private void StartFire(Vector3 worldPosition) {
			// A dead mercenary shows no fire helper.
			if (!UserMercenary.Alive) {
				return;
			}

			if (IsSpecialFireActive) {
				gameView.ShowUserMercenaryFireHelper(UserMercenary, worldPosition,
					UserMercenary.HasFlare ? FireHelperType.Flare : FireHelperType.Special);
			} else {
				gameView.ShowUserMercenaryFireHelper(UserMercenary, worldPosition);
			}

			// The fire update goes out at press only when the special weapon has the Shield flag.
			// It carries the point without mirroring and the current special-fire flag.
			if (UserMercenary.SpecialWeapon.CmWeapon.Shield) {
				TatamiClient.SendBinary(
					TatamiMessage.GetUserInputFireUpdateMessage(IsSpecialFireActive, worldPosition.ToPoint()));
			}
		}

		private void EndFire(Vector3 worldPosition) {
			// The helper is hidden even when no fire message follows, for example when the
			// mercenary is dead or cannot fire.
			gameView.HideUserMercenaryFireHelper(UserMercenary);

			// Firing requires that the selected weapon can fire, but a mercenary with a flare
			// passes either way.
			if (!UserMercenary.CanFireWeapon(IsSpecialFireActive) && !UserMercenary.HasFlare) {
				return;
			}

			Point point = worldPosition.ToPoint();
			// The target is mirrored back into server coordinates before sending.
			point = ProcessMirrorCoordinates(point);

			TatamiClient.SendBinary(TatamiMessage.GetUserInputFireMessage(IsSpecialFireActive, point));

			// Special fire is used up by one shot, and the button shows Consume.
			if (IsSpecialFireActive) {
				DeactivateSpecialFire(true);
			}
		}

		private void UpdateFire(Vector3 worldPosition) {
			if (!UserMercenary.Alive) {
				gameView.HideUserMercenaryFireHelper(UserMercenary);
				return;
			}

			// Same helper choice as StartFire. When enabled, the update message carries the point
			// without mirroring, whereas EndFire mirrors it.
			if (IsSpecialFireActive) {
				gameView.ShowUserMercenaryFireHelper(UserMercenary, worldPosition,
					UserMercenary.HasFlare ? FireHelperType.Flare : FireHelperType.Special);
			} else {
				gameView.ShowUserMercenaryFireHelper(UserMercenary, worldPosition);
			}

			if (SendInputFireUpdateMessage) {
				TatamiClient.SendBinary(
					TatamiMessage.GetUserInputFireUpdateMessage(IsSpecialFireActive, worldPosition.ToPoint()));
			}
		}

		/// <summary>
		/// Compares by id. The overload below compares by object reference.
		/// </summary>
		public bool IsUserMercenary(int entityId) {
			return UserMercenary != null && UserMercenary.Id == entityId;
		}

		public bool IsUserMercenary(Mercenary mercenary) {
			return HasUserMercenary && ReferenceEquals(mercenary, UserMercenary);
		}

		public bool IsUserMercenaryTeam(int teamIndex) {
			// A team index of 255 always returns false, even before the user mercenary is checked.
			if (teamIndex == 255) {
				return false;
			}

			return HasUserMercenary && UserMercenary.TeamIndex == teamIndex;
		}

		/// <summary>
		/// Runs the model at a fixed step through an accumulator. Example with a 0.05 step: 0.03
		/// left over plus a 0.04 frame makes 0.07, which runs one step and leaves 0.02. A 0.12
		/// frame from zero runs two steps and leaves 0.02. Because the test is strict, exactly 0.05
		/// waits one more frame. Visibility is refreshed once per frame, and only when at least one
		/// step ran.
		/// </summary>
		private void LateUpdate() {
			if (State != GameControllerState.Matched && State != GameControllerState.Started) {
				return;
			}

			if (Game == null) {
				return;
			}

			remainingTime += Time.deltaTime;

			bool updateVisibility = false;

			while (remainingTime > targetDeltaTime) {
				Game.UpdateEntities();

				remainingTime -= targetDeltaTime;
				updateVisibility = true;
			}

			if (updateVisibility) {
				gameView.UpdateVisibility();
			}

			ProcessCamera();
		}

		/// <summary>
		/// Any non-Player mode, including Ghost after SwitchToGhostGameUserMode, is driven by
		/// observer mouse input.
		/// </summary>
		private void Update() {
			if (State != GameControllerState.Matched && State != GameControllerState.Started) {
				return;
			}

			if (Game == null) {
				return;
			}

			if (GameUserMode != GameUserMode.Player) {
				ProcessObserverInput();
			}
		}

		private void ProcessObserverInput() {
			// A followed mercenary that dies drops the camera target, so the camera does not stay
			// on a dead view.
			if (cameraFollowedMercenary != null && !cameraFollowedMercenary.Alive) {
				cameraFollowedMercenary = null;
				mapDragging = false;
				GameCamera.Instance.ClearTarget();
			}

			if (UnityEngine.Input.GetMouseButtonDown(0)) {
				var ray = GameCamera.Instance.UnityCamera.ScreenPointToRay(UnityEngine.Input.mousePosition);

				// A click on a mercenary view makes the camera follow it. While a death bet is
				// armed, the click also places the bet on that mercenary, but only when its view
				// does not already carry one. Placing the bet disarms it. The early return stops
				// the same click from also starting a map drag.
				if (Physics.Raycast(ray, out RaycastHit raycastHit)) {
					Transform hitTransform = raycastHit.transform;
					var mercenaryView = hitTransform.GetComponent<MercenaryView>();

					if (mercenaryView != null) {
						Mercenary mercenary = mercenaryView.Mercenary;

						cameraFollowedMercenary = mercenary;
						mapDragging = false;
						GameCamera.Instance.SetTarget(raycastHit.transform);

						if (IsDeathBetActive && !mercenaryView.HasDeathBet) {
							IsDeathBetActive = false;
							gameUIView.ObserverView.HideDeathBetButton();
							TatamiClient.SendBinary(TatamiMessage.GetDeathBetMessage(mercenary.Id));
						}

						return;
					}
				}

				// Clicks over UI never start a drag. A drag captures the starting mouse position
				// and the camera target, and later frames measure from those.
				if (!UIUtils.IsPointerOverUIObject(UnityEngine.Input.mousePosition)) {
					mapDragging = true;
					GameCamera.Instance.ClearTarget();
					mapDraggingMousePosition = UnityEngine.Input.mousePosition;
					mapDraggingCameraTargetPosition = GameCamera.Instance.TargetPosition;
				}
			} else if (UnityEngine.Input.GetMouseButtonUp(0)) {
				mapDragging = false;
			}

			if (!mapDragging) {
				return;
			}

			// The drag applies only while the pointer projects onto the XZ plane. The hit position
			// itself is discarded.
			if (InputUtils.GetXZPlaneInputWorldPosition(
				new Vector3(UnityEngine.Input.mousePosition.x, UnityEngine.Input.mousePosition.y, 0f),
				out Vector3 _, GameCamera.Instance.UnityCamera)) {
				// Screen y becomes world z, and 50 pixels equal one world unit. The camera then
				// closes a fifth of the remaining gap each frame. Example: moving the mouse 100
				// pixels left gives delta.x = 100, so the goal is the start target plus 2 units on
				// x, and the first frame moves up to 0.4 of that.
				Vector3 delta = mapDraggingMousePosition - UnityEngine.Input.mousePosition;

				delta.z = delta.y;
				delta.y = 0f;

				Vector3 position = GameCamera.Instance.TargetPosition;
				position += (mapDraggingCameraTargetPosition + delta / 50f - GameCamera.Instance.TargetPosition) / 5f;

				GameCamera.Instance.UpdateTargetPosition(position);
				GameCamera.Instance.UpdatePosition(applyDamping: false);
			}
		}

		private void ProcessCamera() {
			// The server hears about camera movement only when the visible tile area has moved
			// more than one unit since the last report. This limits how many messages are sent.
			float visibleTileAreaPositionDistance =
				(lastVisibleTileAreaPosition - GameCamera.Instance.VisibleTileAreaPosition).magnitude;

			if (visibleTileAreaPositionDistance > 1f) {
				lastVisibleTileAreaPosition = GameCamera.Instance.VisibleTileAreaPosition;

				TatamiClient.SendBinary(
					TatamiMessage.GetCameraTargetPositionMessage(lastVisibleTileAreaPosition.x,
						lastVisibleTileAreaPosition.z));
			}
		}

		public void SetState(GameControllerState newState) {
			// Setting the current state again logs a warning and returns without firing
			// StateChanged. Cancel and Exit check first to avoid this.
			if (State == newState) {
				Debug.LogWarning($"[GameController.SetState] {newState} should be different to current state {State}");
				return;
			}

			State = newState;

			switch (State) {
				case GameControllerState.None:
				case GameControllerState.Initial:
				case GameControllerState.Matchmaking:
				case GameControllerState.Destroyed:
					gameInputManager.Disable();
					break;
				case GameControllerState.Cancelled:
				case GameControllerState.Finished:
					gameInputManager.Disable();
					break;
				// Matched allows movement but not fire or special fire. Started enables all three.
				case GameControllerState.Matched:
					gameInputManager.EnableMovement();
					gameInputManager.DisableFire();
					gameInputManager.DisableSpecialFire();
					break;
				case GameControllerState.Started:
					gameInputManager.EnableMovement();
					gameInputManager.EnableFire();
					gameInputManager.EnableSpecialFire();
					break;
			}

			if (StateChanged == null) {
				return;
			}

			StateChanged.Invoke(this, State);
		}

		public void ProcessEntityInfo(BinaryReader binaryReader, Entity entity, bool interpolate,
			bool setAlive = false) {
			// All four values are read before the null check. The reader therefore stays aligned
			// with the message even when the entity is unknown.
			float time = binaryReader.ReadSingle();
			Point position = binaryReader.ReadPoint();
			Point rotation = binaryReader.ReadPoint();
			float age = binaryReader.ReadSingle();

			if (entity == null) {
				return;
			}

			entity.ExternalUpdate(position, rotation, time, age, setAlive);
		}

		/// <summary>
		/// Mirroring maps x to Width - 1 - x. Example: with width 40, 0 becomes 39 and 10.5 becomes
		/// 28.5, and applying it twice gives the original value back. The test State &gt;= Matched
		/// relies on the declared order of GameControllerState, and GameMap is assigned when
		/// Matched is entered.
		/// </summary>
		public int ProcessMirrorCoordinateX(int input) {
			return (IsMirrored && State >= GameControllerState.Matched) ? GameMap.Width - 1 - input : input;
		}

		public float ProcessMirrorCoordinateX(float input) {
			return (IsMirrored && State >= GameControllerState.Matched) ? GameMap.Width - 1 - input : input;
		}

		public int ProcessMirrorCoordinateZ(int input) {
			return (IsMirrored && State >= GameControllerState.Matched) ? GameMap.Height - 1 - input : input;
		}

		public float ProcessMirrorCoordinateZ(float input) {
			return (IsMirrored && State >= GameControllerState.Matched) ? GameMap.Height - 1 - input : input;
		}

		/// <summary>
		/// Mirrors x and z. y passes through unchanged.
		/// </summary>
		public Vector3 ProcessMirrorCoordinates(Vector3 input) {
			if (!IsMirrored || State < GameControllerState.Matched) {
				return input;
			}

			input.x = GameMap.Width - 1 - input.x;
			input.z = GameMap.Height - 1 - input.z;
			return input;
		}

		public Point ProcessMirrorCoordinates(Point input) {
			if (!IsMirrored || State < GameControllerState.Matched) {
				return input;
			}

			input.X = GameMap.Width - 1 - input.X;
			input.Z = GameMap.Height - 1 - input.Z;
			return input;
		}

		public float ProcessMirrorAngle(float input) {
			// The result is not wrapped into 0 to 360. The joystick handler's byte cast absorbs
			// the overflow.
			return (IsMirrored && State >= GameControllerState.Matched) ? input + 180f : input;
		}

		/// <summary>
		/// Calling this again does nothing. Special-fire input is disabled while the mode is
		/// active, and the button shows Active.
		/// </summary>
		public void ActivateSpecialFire() {
			if (IsSpecialFireActive) {
				return;
			}

			IsSpecialFireActive = true;
			gameInputManager.DisableSpecialFire();

			gameUIView.ControlView.UpdateSpecialWeaponButtonViewState(SpecialWeaponButtonViewState.Active);
		}

		/// <summary>
		/// consume is true after a shot was sent, which shows Consume. It is false when the user
		/// toggles the mode off, which shows Inactive.
		/// </summary>
		public void DeactivateSpecialFire(bool consume) {
			if (!IsSpecialFireActive) {
				return;
			}

			IsSpecialFireActive = false;
			gameUIView.ControlView.UpdateSpecialWeaponButtonViewState(consume
				? SpecialWeaponButtonViewState.Consume
				: SpecialWeaponButtonViewState.Inactive);
		}

		/// <summary>
		/// The armed bet is used up by the next observer click on a mercenary without a bet.
		/// </summary>
		public void ActivateDeathBet() {
			IsDeathBetActive = true;
		}

		public void DeactivateDeathBet() {
			IsDeathBetActive = false;
		}

		/// <summary>
		/// The input manager is re-initialized for Ghost and then fully disabled. Because Ghost is
		/// not Player, Update then routes to observer input.
		/// </summary>
		public void SwitchToGhostGameUserMode() {
			GameUserMode = GameUserMode.Ghost;
			GameInputManager.Init(GameMode, GameUserMode);
			GameInputManager.Disable();
			gameUIView.Refresh();
			gameView.ShowMercenaries();
		}

		public void SetDropAlert(int dropAlertEntityId, Vector2 dropAlertPosition) {
			DropAlertEntityId = dropAlertEntityId;
			DropAlertPosition = dropAlertPosition;
		}

		public void ClearDropAlert() {
			DropAlertEntityId = -1;
			DropAlertPosition = Vector2.zero;
		}

		public void CloseConnection() {
			// Close is skipped when the client is already disconnected.
			if (TatamiClient.State != TatamiClientState.Disconnected) {
				TatamiClient.Close();
			}
		}

		/// <summary>
		/// Cancel and Exit differ only in the exit mode handed to the Main scene. The Cancelled
		/// guard prevents a second scene switch, for example from a disconnect during teardown.
		/// </summary>
		public void Cancel() {
			if (State == GameControllerState.Cancelled) {
				return;
			}

			SetState(GameControllerState.Cancelled);
			OutpostApp.Instance.SwitchScene(OutpostScene.Main,
				new MainSceneData(GameControllerExitMode.Cancel));
		}

		public void Exit() {
			if (State == GameControllerState.Cancelled) {
				return;
			}

			SetState(GameControllerState.Cancelled);
			OutpostApp.Instance.SwitchScene(OutpostScene.Main,
				new MainSceneData(GameControllerExitMode.Default));
		}

		private void OnDestroy() {
			// Destroyed is set before the connection closes, so the message handler drops anything
			// that arrives afterward. If Close raises Disconnected, the handler is still attached
			// but sees Destroyed and does nothing.
			SetState(GameControllerState.Destroyed);

			gameInputManager.ButtonUpdate -= GameInputManagerOnButtonUpdate;
			gameInputManager.PointerUpdate -= GameInputManagerOnPointerUpdate;
			gameInputManager.JoystickUpdate -= GameInputManagerOnJoystickUpdate;
			gameInputManager.JoystickStartDrag -= GameInputManagerOnJoystickStartDrag;
			gameInputManager.JoystickStopDrag -= GameInputManagerOnJoystickStopDrag;

			CloseConnection();
			TatamiClient.Error -= TatamiClientOnError;
			TatamiClient.Disconnected -= TatamiClientOnDisconnected;
			TatamiClient.MessageReceived -= TatamiClientOnMessageReceived;
			TatamiClient.MessageBatchStarted -= TatamiClientOnMessageBatchStarted;
			TatamiClient.MessageBatchFinished -= TatamiClientOnMessageBatchFinished;
			TatamiClient.HighLatencyStarted -= TatamiClientOnHighLatencyStarted;
			TatamiClient.HighLatencyFinished -= TatamiClientOnHighLatencyFinished;
		}

		/// <summary>
		/// Calls to these methods, including evaluation of their arguments, are removed unless
		/// GAME_CONTROLLER_LOGS is defined.
		/// </summary>
		[Conditional("GAME_CONTROLLER_LOGS")]
		public static void Log(object message) {
			Debug.Log(message);
		}

		[Conditional("GAME_CONTROLLER_LOGS")]
		public static void LogWarning(object message) {
			Debug.LogWarning(message);
		}

		[Conditional("GAME_CONTROLLER_LOGS")]
		public static void LogError(object message) {
			Debug.LogError(message);
		}
	}
}
