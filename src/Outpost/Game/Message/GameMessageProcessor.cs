/*
 * Static handlers turn game-flow messages from a BinaryReader into model, view and UI changes,
 * each reading its fields in the order they appear in the message. The matchmaking-complete
 * handler stores Survival deploy data in static fields that the game-start handler later shows on
 * the map. Game start disables the user's input, and the resume handler enables it again and marks
 * the game Playing. The result and end handlers parse JSON into user updates and a panel built by
 * CreateGameResultPanelData, shown through coroutines whose close handlers exit the game. Several
 * handlers finish by dispatching one of the public event names.
 */
namespace Pellabex.Outpost.Game.Message
{
	using System.Collections;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using Pellabex.Outpost.Game.View;
	using Pellabex.Outpost.Game.View.UI;
	using Pellabex.Outpost.Model;
	using Pellabex.Outpost.Model.Config;
	using Pellabex.Outpost.Model.Game;
	using Pellabex.Outpost.Net;
	using Pellabex.Parzival.Coroutines;
	using Pellabex.Parzival.Event;
	using Pellabex.Parzival.Localisation;
	using Pellabex.Parzival.Reflection;
	using Pellabex.Parzival.UI;
	using Pellabex.Parzival.UI.Components;
	using Pellabex.Senso.Math;
	using Pellabex.Senso.Model;
	using Pellabex.Senso.Model.Bushido;
	using Pellabex.Senso.Model.Net;
	using Pellabex.Senso.Utils;
	using UnityEngine;

	public class GameMessageProcessor
	{
		/// <summary>
		/// Event names passed to EventManager.Dispatch by the handlers below; listeners subscribe
		/// by these exact strings.
		/// </summary>
		public const string EventGameCancel = "GameMessageProcessor.GameCancel";
		public const string EventMatchmakingComplete = "GameMessageProcessor.MatchmakingComplete";
		public const string EventGameStart = "GameMessageProcessor.GameStart";
		public const string EventGameResult = "GameMessageProcessor.GameResult";
		public const string EventGameEnd = "GameMessageProcessor.GameEnd";

		/// <summary>
		/// Survival deploy data, written by ProcessMatchmakingCompleteMessage and read by
		/// ProcessGameStartMessage. Being static, these values outlive a single game and start at
		/// zero until first set.
		/// </summary>
		private static Point deployPathOriginPosition;
		private static Point deployPathTargetPosition;
		private static float deployPathRadius;
		private static float deployTime;

		/// <summary>
		/// Initializes a new instance of the <see cref="Pellabex.Outpost.Game.Message.GameMessageProcessor"/> class.
		/// </summary>
		public GameMessageProcessor()
		{
		}
		#region Message Processing
		/// <summary>
		/// Processes the Cancel message.
		/// </summary>
		/// <param name="binaryReader">Binary reader.</param>
		/// <param name="gameController">Game controller.</param>
		/// <param name="game">Game.</param>
		/// <param name="gameView">Game view.</param>
		/// <param name="gameUIView">Game UI view.</param>
		public static void ProcessCancelMessage(BinaryReader binaryReader, GameController gameController, Pellabex.Senso.Model.Game game, GameView gameView, GameUIView gameUIView)
		{
			// Controller cancel comes before the event, so listeners already see the cancelled
			// controller state.
			gameController.Cancel();
			EventManager.Dispatch(null, EventGameCancel);
		}

		/// <summary>
		/// Processes the MatchmakingComplete message.
		/// </summary>
		/// <param name="binaryReader">Binary reader.</param>
		/// <param name="gameController">Game controller.</param>
		/// <param name="game">Game.</param>
		/// <param name="gameView">Game view.</param>
		/// <param name="gameUIView">Game UI view.</param>
		public static void ProcessMatchmakingCompleteMessage(BinaryReader binaryReader, GameController gameController, Pellabex.Senso.Model.Game game, GameView gameView, GameUIView gameUIView)
		{
			// Data processing.
			bool invertScaleValue = binaryReader.ReadBoolean();
			// The Ready reply below is sent after these two fields are read and before the
			// Survival fields are read.
			byte startTimeSeconds = binaryReader.ReadByte();

			// Send back cached Ready message.
			gameController.TatamiClient.SendBinaryCacheMessage(CachedMessageKey.Ready);

			// Supply Drop pre-game data.
			if (gameController.GameMode == GameMode.Survival && gameController.GameUserMode != GameUserMode.Observer)
			{
				// Only Survival non-observers receive these four values. In any other case the
				// fields keep whatever they held before, and that deployTime is what is passed to
				// the model below.
				deployPathOriginPosition = binaryReader.ReadPoint();
				deployPathTargetPosition = binaryReader.ReadPoint();
				deployPathRadius = binaryReader.ReadSingle();
				deployTime = binaryReader.ReadSingle();
			}

			// Apply data.
			game.ProcessMatchmakingComplete(gameController.GameMap, invertScaleValue, startTimeSeconds, deployTime);

			// Apply UI.
			gameUIView.ShowGameStartCountdown(startTimeSeconds, gameController.GameUserMode == GameUserMode.Observer && invertScaleValue);

			// The inversion flag travels with the event so listeners can mirror their own layout.
			EventManager.Dispatch(null, EventMatchmakingComplete, invertScaleValue);
		}

		/// <summary>
		/// Processes the GameStart message.
		/// </summary>
		/// <param name="binaryReader">Binary reader.</param>
		/// <param name="gameController">Game controller.</param>
		/// <param name="game">Game.</param>
		/// <param name="gameView">Game view.</param>
		/// <param name="gameUIView">Game UI view.</param>
		public static void ProcessGameStartMessage(BinaryReader binaryReader, GameController gameController, Pellabex.Senso.Model.Game game, GameView gameView, GameUIView gameUIView)
		{
			// Data processing.
			byte secondsRemaining = binaryReader.ReadByte();

			// Mercenary data.
			int mercenariesCount = game.Mercenaries.Count;
			// The message carries one record per mercenary already in the model, and the count
			// comes from the model rather than from the stream. Each record is an Int32 id, a
			// Point, then a Single rotation, read in that order.
			int[] mercenaryIds = new int[mercenariesCount];
			Point[] mercenaryPositions = new Point[mercenariesCount];
			float[] mercenaryRotations = new float[mercenariesCount];

			for (int i = 0; i < mercenariesCount; i++)
			{
				mercenaryIds[i] = binaryReader.ReadInt32();
				mercenaryPositions[i] = binaryReader.ReadPoint();
				mercenaryRotations[i] = binaryReader.ReadSingle();
			}


			// Apply data.
			const int gameStartTurn = 0;
			// Turn 0 places every mercenary at its received position and rotation as the starting
			// state.
			game.StartGameInPositions(mercenaryIds, mercenaryPositions, mercenaryRotations, gameStartTurn);

			// The game scene is shown before the matchmaking cutscene is hidden, and mercenary
			// views are refreshed once the model positions are applied.
			gameView.ShowGameScene();
			gameView.HideMatchmakingCutscene();
			gameView.UpdateMercenaries(true);

			// A zero byte means the countdown is already over, so no countdown is shown. Unlike
			// the matchmaking call, the observer flag here is not combined with scale inversion.
			if (secondsRemaining > 0f)
			{
				gameUIView.ShowGameStartCountdown(secondsRemaining, gameController.GameUserMode == GameUserMode.Observer);
			}

			gameUIView.MatchmakingStatusView.Hide(false, true);
			gameUIView.ShowEntityStatusView();

			if (gameController.GameMode == GameMode.Survival)
			{
				// With a user mercenary, the score is that team's frags and the count of living
				// enemies. Without one, such as for an observer, dead is 0 and left is every
				// living mercenary. For example, 2 frags and 5 enemies alive gives a score of (2,
				// 5).
				uint numDead = (uint)(gameController.HasUserMercenary ? game.TeamFragCount(gameController.UserMercenary.TeamIndex) : 0);
				uint numLeft = (uint)(gameController.HasUserMercenary ? game.AliveEnemyCount(gameController.UserMercenary.TeamIndex) : game.AliveMercenaryCount());
				gameUIView.SetSurvivalScore(numDead, numLeft);

				if (gameController.GameUserMode != GameUserMode.Observer)
				{
					// Uses the static deploy data stored by the matchmaking-complete handler, so
					// that handler must have run earlier in the same game.
					gameUIView.ShowMapDeployPanel(deployPathOriginPosition, deployPathTargetPosition, deployPathRadius, deployTime);
				}
			}

			if (gameController.HasUserMercenary)
			{
				// Input stays off through the start countdown. ProcessGameResumeMessage is what
				// enables it again.
				gameController.GameInputManager.Disable();
			}

			EventManager.Dispatch(null, EventGameStart);
		}

		/// <summary>
		/// Processes the GameResume message.
		/// </summary>
		/// <param name="binaryReader">Binary reader.</param>
		/// <param name="gameController">Game controller.</param>
		/// <param name="game">Game.</param>
		/// <param name="gameView">Game view.</param>
		/// <param name="gameUIView">Game UI view.</param>
		public static void ProcessGameResumeMessage(BinaryReader binaryReader, GameController gameController, Pellabex.Senso.Model.Game game, GameView gameView, GameUIView gameUIView)
		{
			// Controller state, input and model state all change together to begin live play,
			// mirroring the disable done at game start.
			gameController.SetState(GameControllerState.Started);

			if (gameController.HasUserMercenary)
			{
				gameController.GameInputManager.Enable();
			}

			game.State = GameState.Playing;
		}

		/// <summary>
		/// Processes the SupplyTeamItemCount message.
		/// </summary>
		/// <param name="binaryReader">Binary reader.</param>
		/// <param name="gameController">Game controller.</param>
		/// <param name="game">Game.</param>
		/// <param name="gameView">Game view.</param>
		/// <param name="gameUIView">Game UI view.</param>
		public static void ProcessSupplyTeamItemCountMessage(BinaryReader binaryReader, GameController gameController, Pellabex.Senso.Model.Game game, GameView gameView, GameUIView gameUIView)
		{
			// Data processing.
			byte teamIndex = binaryReader.ReadByte();
			// All three bytes are always read, even outside Supply mode, so the reader ends at the
			// same position either way.
			byte itemCount = binaryReader.ReadByte();
			byte supplyTargetNum = binaryReader.ReadByte();

			if (gameController.GameMode == GameMode.Supply)
			{
				// Player and Ghost put the user's own team on the left, while Observer puts team 0
				// on the left and every other index on the right. The fill ratio is itemCount over
				// the target, for example 3 of 10 gives 0.3. A zero target gives Infinity, or NaN
				// when the count is also zero, under float division.
				switch (gameController.GameUserMode)
				{
					case GameUserMode.Player:
					case GameUserMode.Ghost:
						if (GameController.Instance.IsUserMercenaryTeam(teamIndex))
						{
							gameUIView.SetSupplyLeftScore(itemCount, (float)itemCount / (float)supplyTargetNum);
						}
						else
						{
							gameUIView.SetSupplyRightScore(itemCount, (float)itemCount / (float)supplyTargetNum);
						}
						break;
					case GameUserMode.Observer:
						if (teamIndex == 0)
						{
							gameUIView.SetSupplyLeftScore(itemCount, (float)itemCount / (float)supplyTargetNum);
						}
						else
						{
							gameUIView.SetSupplyRightScore(itemCount, (float)itemCount / (float)supplyTargetNum);
						}
						break;
				}
			}
		}

		/// <summary>
		/// Processes the SupplyVictoryTimerStart message.
		/// </summary>
		/// <param name="binaryReader">Binary reader.</param>
		/// <param name="gameController">Game controller.</param>
		/// <param name="game">Game.</param>
		/// <param name="gameView">Game view.</param>
		/// <param name="gameUIView">Game UI view.</param>
		public static void ProcessSupplyVictoryTimerStartMessage(BinaryReader binaryReader, GameController gameController, Pellabex.Senso.Model.Game game, GameView gameView, GameUIView gameUIView)
		{
			// Both fields are read from the stream, and nothing is displayed from them.
			byte teamIndex = binaryReader.ReadByte();
			float remainingTime = binaryReader.ReadSingle();
		}

		/// <summary>
		/// Processes the SupplyVictoryTimerStop message.
		/// </summary>
		/// <param name="binaryReader">Binary reader.</param>
		/// <param name="gameController">Game controller.</param>
		/// <param name="game">Game.</param>
		/// <param name="gameView">Game view.</param>
		/// <param name="gameUIView">Game UI view.</param>
		public static void ProcessSupplyVictoryTimerStopMessage(BinaryReader binaryReader, GameController gameController, Pellabex.Senso.Model.Game game, GameView gameView, GameUIView gameUIView)
		{
			// Stopping only affects the supply score flag animations; scores are left as they are.
			gameUIView.SupplyScoreView.StopFlagAnimations();
		}

		/// <summary>
		/// Processes the GameResult message.
		/// </summary>
		/// <param name="binaryReader">Binary reader.</param>
		/// <param name="gameController">Game controller.</param>
		/// <param name="game">Game.</param>
		/// <param name="gameView">Game view.</param>
		/// <param name="gameUIView">Game UI view.</param>
		public static void ProcessGameResultMessage(BinaryReader binaryReader, GameController gameController, Pellabex.Senso.Model.Game game, GameView gameView, GameUIView gameUIView)
		{
			// Collects every failure path so that a single error popup is shown at the end,
			// instead of one per step.
			bool hasAnyError = false;

			// Process data.
			bool success = binaryReader.ReadBoolean();
			// The JSON string is present only when success is true. The observer flag and the
			// timer follow in both cases.
			string requestResultResponseDataJSON = success ? binaryReader.ReadString() : string.Empty;
			bool stayAsObserver = binaryReader.ReadBoolean();
			float gameTimerSeconds = binaryReader.ReadSingle();

			AppUser user = AppUser.Instance;

			// Apply data and UI.
			if (success)
			{
				if (!string.IsNullOrEmpty(requestResultResponseDataJSON))
				{
					// The JSON is deserialized to GameResultResponse. A result that is null or of
					// another type takes the error branch below.
					GameResultResponse gameResultResponse = ReflectionUtils.JsonUtilityFromJsonByType(typeof(GameResultResponse), requestResultResponseDataJSON) as GameResultResponse;
					if (gameResultResponse != null)
					{
						// The local user's entry updates the profile, medals for each mercenary
						// class the user owns, and granted rewards. Entries for classes the user
						// lacks are skipped.
						UserGameResultResponseData userGameResultResponseData = gameResultResponse.GetUserGameResultResponseDataForUser(user.Id);
						if (userGameResultResponseData != null)
						{
							user.ProcessUserUpdateData(userGameResultResponseData.UserUpdateData);

							if (userGameResultResponseData.Mercenaries != null)
							{
								foreach (MercenaryMedalData m in userGameResultResponseData.Mercenaries)
								{
									UserMercenary mercenary = user.GetMercenaryByClassId(m.ClassId);
									if (mercenary == null) continue;
									mercenary.SetMedals(m.Medals);
								}
							}

							if (userGameResultResponseData.Rewards != null)
							{
								foreach (RewardData r in userGameResultResponseData.Rewards)
								{
									user.AddReward(Reward.FromRewardData(r));
								}
							}
						}

						// No winner is known yet at this point, so 255 is passed, the value
						// CreateGameResultPanelData treats as no winner. The timer is floored, so
						// 93.8 seconds becomes 93.
						GameResultPanelData gameResultPanelData = CreateGameResultPanelData(
							gameResultResponse, false, gameController,
							(uint)Mathf.FloorToInt(gameTimerSeconds), 255
						);

						if (gameResultPanelData != null)
						{
							float delay = 0f;
							// A zero delay skips the wait, and the panel opens on the coroutine's
							// first step.
							CoroutineManager.Instance.StartExternalCoroutine(ShowGameResultPanelDelayed(gameController, gameUIView, gameResultPanelData, stayAsObserver, delay));
						}
						else
						{
							Debug.LogError("[GameMessageProcessor.ProcessGameResultMessage] null gameResultPanelData");
							hasAnyError = true;
						}
					}
					else
					{
						Debug.LogError("[GameMessageProcessor.ProcessGameResultMessage] null gameResultResponse");
						hasAnyError = true;
					}
				}
			}
			else
			{
				Debug.LogError("[GameMessageProcessor.ProcessGameResultMessage] failure");
				hasAnyError = true;
			}

			// The switch to Ghost mode happens even after an error, so a user who stays keeps
			// watching.
			if (stayAsObserver)
			{
				gameController.SwitchToGhostGameUserMode();
			}

			if (hasAnyError)
			{
				PopupView popupView = UIManager.ShowErrorPopup(
					"general_error_title".ToLocale(),
					"game_result_error_body".ToLocale(),
					"option_accept".ToLocale()
				);

				// Only a user who is leaving gets exit handlers, so either closing the popup or
				// choosing its option ends the game. A user who stays as observer just dismisses
				// it.
				if (!stayAsObserver)
				{
					popupView.Closed += (PopupView source) =>
					{
						gameController.Exit();
					};

					popupView.OptionSelected += (PopupView source, uint index) =>
					{
						gameController.Exit();
					};
				}
			}

			// The event carries the raw success flag, not whether any error was found later.
			EventManager.Dispatch(null, EventGameResult, success);
		}

		/// <summary>
		/// Waits the given delay, shows the result panel, then hooks its close. A leaving user
		/// exits on any close; an observer exits only when closing with watch false.
		/// </summary>
		private static IEnumerator ShowGameResultPanelDelayed(GameController gameController, GameUIView gameUIView, GameResultPanelData gameResultPanelData, bool stayAsObserver, float delay)
		{
			if (delay > 0f)
			{
				yield return new WaitForSeconds(delay);
			}

			GameResultPanelView gameResultPanelView = gameUIView.ShowGameResultPanel(gameResultPanelData, stayAsObserver);

			if (!stayAsObserver)
			{
				gameResultPanelView.Closed += (GameResultPanelView a, bool b) =>
				{
					gameController.Exit();
				};
			}
			else
			{
				gameResultPanelView.Closed += (GameResultPanelView source, bool watch) =>
				{
					if (!watch)
					{
						gameController.Exit();
					}
				};
			}
		}

		/// <summary>
		/// Processes the GameEnd message.
		/// </summary>
		/// <param name="binaryReader">Binary reader.</param>
		/// <param name="gameController">Game controller.</param>
		/// <param name="game">Game.</param>
		/// <param name="gameView">Game view.</param>
		/// <param name="gameUIView">Game UI view.</param>
		public static void ProcessGameEndMessage(BinaryReader binaryReader, GameController gameController, Pellabex.Senso.Model.Game game, GameView gameView, GameUIView gameUIView)
		{
			// Same error handling as the result handler; here any error also triggers a cancel
			// after cleanup.
			bool hasAnyError = false;

			// Process data.
			bool success = binaryReader.ReadBoolean();
			string requestResultResponseDataJSON = success ? binaryReader.ReadString() : string.Empty;
			string userBetResultResponseDataJSON = success ? binaryReader.ReadString() : string.Empty;
			// 255 stands for no winner when success is false. It is then passed to the mercenary
			// views and means a draw in CreateGameResultPanelData.
			byte winnerTeamIndex = success ? binaryReader.ReadByte() : (byte)255;
			float gameTimerSeconds = binaryReader.ReadSingle();

			AppUser user = AppUser.Instance;

			// Apply data and UI.
			if (success)
			{
				if (!string.IsNullOrEmpty(requestResultResponseDataJSON))
				{
					GameResultResponse gameResultResponse = ReflectionUtils.JsonUtilityFromJsonByType(typeof(GameResultResponse), requestResultResponseDataJSON) as GameResultResponse;
					if (gameResultResponse != null)
					{
						UserGameResultResponseData userGameResultResponseData = gameResultResponse.GetUserGameResultResponseDataForUser(user.Id);
						if (userGameResultResponseData != null)
						{
							user.ProcessUserUpdateData(userGameResultResponseData.UserUpdateData);

							if (userGameResultResponseData.Mercenaries != null)
							{
								foreach (MercenaryMedalData m in userGameResultResponseData.Mercenaries)
								{
									UserMercenary mercenary = user.GetMercenaryByClassId(m.ClassId);
									if (mercenary == null) continue;
									mercenary.SetMedals(m.Medals);
								}
							}

							if (userGameResultResponseData.Rewards != null)
							{
								foreach (RewardData r in userGameResultResponseData.Rewards)
								{
									user.AddReward(Reward.FromRewardData(r));
								}
							}
						}

						GameResultPanelData gameResultPanelData = CreateGameResultPanelData(
							gameResultResponse, true, gameController,
							(uint)Mathf.FloorToInt(gameTimerSeconds), winnerTeamIndex
						);

						if (gameResultPanelData != null)
						{
							// If a panel is already open from an earlier result message, it is
							// reused by adding an exit-on-close handler, and no second panel is
							// opened.
							if (GameResultPanelView.Instance == null)
							{
								float delay = 0f;
								CoroutineManager.Instance.StartExternalCoroutine(ShowGameEndPanelDelayed(gameController, gameUIView, gameResultPanelData, delay));
							}
							else
							{
								GameResultPanelView.Instance.Closed += (GameResultPanelView a, bool b) =>
								{
									gameController.Exit();
								};
							}
						}
						else
						{
							Debug.LogError("[GameMessageProcessor.ProcessGameEndMessage] null gameResultPanelData");
							hasAnyError = true;
						}
					}
					else
					{
						Debug.LogError("[GameMessageProcessor.ProcessGameEndMessage] null gameResultResponse");
						hasAnyError = true;
					}
				}

				// Bet results are applied separately from the game result, and only to the user
				// profile data.
				if (!string.IsNullOrEmpty(userBetResultResponseDataJSON))
				{
					UserBetResultResponseData userBetResultResponseData = ReflectionUtils.JsonUtilityFromJsonByType(typeof(UserBetResultResponseData), userBetResultResponseDataJSON) as UserBetResultResponseData;
					if (userBetResultResponseData != null)
					{
						user.ProcessUserUpdateData(userBetResultResponseData.UserUpdateData);
					}
				}
			}
			else
			{
				Debug.LogError("[GameMessageProcessor.ProcessGameEndMessage] failure");
				hasAnyError = true;
			}

			// The teardown runs on success and on failure alike. The state becomes Finished before
			// the connection closes, and projectile views are cleared before mercenaries play
			// their end-of-game handling.
			gameController.SetState(GameControllerState.Finished);
			gameController.CloseConnection();

			gameView.ClearEntityViews<ProjectileView>();
			gameView.ProcessMercenaryGameEnd(winnerTeamIndex);

			if (hasAnyError)
			{
				// Cancel runs after teardown, so on error the controller has already been finished
				// and disconnected.
				gameController.Cancel();
			}

			// The event carries the raw success flag, not whether any error was found.
			EventManager.Dispatch(null, EventGameEnd, success);
		}

		/// <summary>
		/// Like ShowGameResultPanelDelayed, but there is no observer option: the panel always opens
		/// with false, and any close exits the game.
		/// </summary>
		private static IEnumerator ShowGameEndPanelDelayed(GameController gameController, GameUIView gameUIView, GameResultPanelData gameResultPanelData, float delay)
		{
			if (delay > 0f)
			{
				yield return new WaitForSeconds(delay);
			}

			GameResultPanelView gameResultPanelView = gameUIView.ShowGameResultPanel(gameResultPanelData, false);
			gameResultPanelView.Closed += (GameResultPanelView a, bool b) =>
			{
				gameController.Exit();
			};
		}

		/// <summary>
		/// Builds the data for the result panel. It returns null for GameMode.None, and in Survival
		/// for any non-end message where no panel can be built. Medal, currency and reward values
		/// are zero or empty when the user has no entry. Only the first reward's id is used.
		/// </summary>
		private static GameResultPanelData CreateGameResultPanelData(GameResultResponse gameResultResponse, bool isGameEndMessage, GameController gameController, uint gameDuration, byte winnerTeamIndex)
		{
			AppUser appUser = AppUser.Instance;
			UserGameResultResponseData userGameResultResponseData = gameResultResponse.GetUserGameResultResponseDataForUser(appUser.Id);
			bool validUserGameResultResponseData = userGameResultResponseData != null;
			uint previousMedals = validUserGameResultResponseData ? appUser.Medals : 0;
			int medalsToAdd = validUserGameResultResponseData ? userGameResultResponseData.MedalIncrement : 0;
			uint victoryRewardPointsToAdd = validUserGameResultResponseData ? userGameResultResponseData.VictoryRewardPointIncrement : 0;
			uint previousSoftCurrency = validUserGameResultResponseData ? appUser.SoftCurrency : 0;
			uint softCurrencyToAdd = validUserGameResultResponseData ? userGameResultResponseData.SoftCurrencyIncrement : 0;
			string rewardId = validUserGameResultResponseData && userGameResultResponseData.Rewards != null && userGameResultResponseData.Rewards.Length > 0 ? userGameResultResponseData.Rewards[0].RewardId : string.Empty;

			GameResult gameResult = GameResult.None;
			GameResult opponentGameResult = GameResult.None;

			List<GameResulMercenaryData> teamMates = new List<GameResulMercenaryData>();
			List<GameResulMercenaryData> opponents = new List<GameResulMercenaryData>();

			switch (gameController.GameMode)
			{
				case GameMode.None:
					Debug.LogError("[GameMessageProcessor.CreateGameResultPanelData] Wrong case");
					return null;
				case GameMode.Supply:
					// Supply splits players by team, using the winning team as the reference for
					// observers and the user's team otherwise. With winner 255, an observer has no
					// matching team, so every entry lands in opponents.
					int teamIndex = gameController.GameUserMode == GameUserMode.Observer ? winnerTeamIndex : gameController.UserTeamIndex;

					foreach (UserGameResultResponseData data in gameResultResponse.Results)
					{
						if (data.TeamIndex == teamIndex)
						{
							teamMates.Add(GameResulMercenaryData.FromUserGameResultResponseData(data));
						}
						else
						{
							opponents.Add(GameResulMercenaryData.FromUserGameResultResponseData(data));
						}
					}

					// Outcomes are set only for end messages; result messages keep None for both.
					// For example, winner 1 with user team 0 gives Lose for the user's side and
					// Win for the opponents.
					if (isGameEndMessage)
					{
						if (winnerTeamIndex == 255)
						{
							gameResult = GameResult.Draw;
							opponentGameResult = GameResult.Draw;
						}
						else
						{
							gameResult = winnerTeamIndex == teamIndex ? GameResult.Win : GameResult.Lose;
							opponentGameResult = winnerTeamIndex != teamIndex ? GameResult.Win : GameResult.Lose;
						}
					}

					break;
				case GameMode.Survival:
					// Survival observers get only the winning team's entries, and only on the end
					// message. A result message for an observer returns null.
					if (gameController.GameUserMode == GameUserMode.Observer)
					{
						if (isGameEndMessage)
						{
							foreach (UserGameResultResponseData data in gameResultResponse.Results)
							{
								if (data.TeamIndex == winnerTeamIndex)
								{
									teamMates.Add(GameResulMercenaryData.FromUserGameResultResponseData(data));
								}
							}

							if (winnerTeamIndex == 255)
							{
								gameResult = GameResult.Draw;
							}
							else
							{
								gameResult = GameResult.Win; // This means observer's winnerTeamIndex won.
							}
						}
						else
						{
							Debug.LogError("[GameMessageProcessor.CreateGameResultPanelData] observer should not receive game result message");
							return null;
						}
					}
					else
					{
						// A player with their own entry gets the server's GameResult and is the
						// only teammate listed. Without an entry, the end message falls back to
						// listing the winning team.
						if (validUserGameResultResponseData)
						{
							gameResult = (GameResult)userGameResultResponseData.GameResult;

							teamMates.Add(GameResulMercenaryData.FromUserGameResultResponseData(userGameResultResponseData));
						}
						else if (isGameEndMessage)
						{
							foreach (UserGameResultResponseData data in gameResultResponse.Results)
							{
								if (data.TeamIndex == winnerTeamIndex)
								{
									teamMates.Add(GameResulMercenaryData.FromUserGameResultResponseData(data));
								}
							}

							if (winnerTeamIndex == 255)
							{
								gameResult = GameResult.Draw;
							}
							else
							{
								gameResult = GameResult.Win; // This means player's teamIndex won.
							}
						}
						else
						{
							Debug.LogError("[GameMessageProcessor.CreateGameResultPanelData] player should not receive game result message with null userGameResultResponseData");
							return null;
						}
					}

					break;
			}

			// The local user is moved to the front of whichever list contains them, teammates
			// checked first. If the user is in neither list, both keep their order.
			GameResulMercenaryData userMercenary = teamMates.FirstOrDefault(mercenary => mercenary.UserId == appUser.Id);
			if (userMercenary != null)
			{
				teamMates.Remove(userMercenary);
				teamMates.Insert(0, userMercenary);
			}
			else
			{
				userMercenary = opponents.FirstOrDefault(mercenary => mercenary.UserId == appUser.Id);
				if (userMercenary != null)
				{
					opponents.Remove(userMercenary);
					opponents.Insert(0, userMercenary);
				}
			}

			return new GameResultPanelData(gameController.GameMode,
				gameResult, opponentGameResult, gameDuration, teamMates, opponents, validUserGameResultResponseData,
				previousMedals, medalsToAdd, victoryRewardPointsToAdd, previousSoftCurrency, softCurrencyToAdd, rewardId
			);
		}

		/// <summary>
		/// Processes the BetResult message.
		/// </summary>
		/// <param name="binaryReader">Binary reader.</param>
		/// <param name="gameController">Game controller.</param>
		/// <param name="game">Game.</param>
		/// <param name="gameView">Game view.</param>
		/// <param name="gameUIView">Game UI view.</param>
		public static void ProcessBetResultMessage(BinaryReader binaryReader, GameController gameController, Pellabex.Senso.Model.Game game, GameView gameView, GameUIView gameUIView)
		{
			// The JSON string is read only when success is true. A false flag produces no popup
			// and no log.
			AppUser appUser = AppUser.Instance;

			bool success = binaryReader.ReadBoolean();
			if (success)
			{
				string userBetResultResponseDataJSON = binaryReader.ReadString();

				if (!string.IsNullOrEmpty(userBetResultResponseDataJSON))
				{
					UserBetResultResponseData userBetResultResponseData = ReflectionUtils.JsonUtilityFromJsonByType(typeof(UserBetResultResponseData), userBetResultResponseDataJSON) as UserBetResultResponseData;
					if (userBetResultResponseData != null)
					{
						// The popup body depends only on TeamBet: true shows the success text,
						// false the failure text.
						UIManager.ShowPopup(
							"bet_result_title".ToLocale(),
							userBetResultResponseData.TeamBet ? "bet_result_success_body".ToLocale() : "bet_result_failure_body".ToLocale(),
							new[] { "option_accept".ToLocale() }
						);
					}
					else
					{
						Debug.LogError("[GameMessageProcessor.ProcessBetResultMessage] null betResultResponse");
					}
				}
			}
		}
		#endregion
	}
}
