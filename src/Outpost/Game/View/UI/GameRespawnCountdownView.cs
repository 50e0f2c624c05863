/*
 * Counts down whole seconds until the player respawns, then announces completion and destroys
 * itself. Init adds one to the given duration, shows it and hooks the one-second timer. Each tick
 * decrements and redraws the count. When the count reaches zero, the EventComplete event is
 * dispatched and the GameObject is destroyed. OnDestroy unhooks the timer.
 */
namespace Pellabex.Outpost.Game.View.UI {
using Pellabex.Parzival.Event;
using Pellabex.Parzival.Localisation;
using Pellabex.Parzival.UI.View;
using Pellabex.Parzival.Time;
using TMPro;

public class GameRespawnCountdownView : BaseUIView {
  /// <summary>
  /// Event name dispatched with this view as the sender when the countdown ends.
  /// </summary>
  public const string EventComplete = "GameRespawnCountdownView.Complete";

  private const string LocaleId = "game_respawn_countdown";

  [UnityEngine.SerializeField]
  private TMP_Text text;

  [UnityEngine.SerializeField]
  private TMP_Text durationText;

  private uint duration;

  private bool observed;

  #region Initialisation

  public void Init(string id, BaseUIView parent, uint duration) {
    base.Init(id, parent);
    // Adding one means a duration of 3 shows 4, then 3, 2 and 1, and the fourth tick dispatches
    // the event.
    this.duration = duration + 1u;

    // Update UI
    UpdateText();

    TimeManager.RegisterTimerCallback(
      TimeManager.OneSecondTimer,
      TimeManagerOnOneSecondTimer);
  }

  private void TimeManagerOnOneSecondTimer(string timerId, float intervalSeconds) {
    duration--;

    if (duration == 0) {
      // Publish completed event
      EventManager.Dispatch(this, EventComplete);
      // The event is dispatched before the destroy, so listeners still see the view; OnDestroy
      // then removes the timer callback.
      Destroy(gameObject);
    } else {
      // Update the display
      UpdateText();
    }
  }

  /// <summary>
  /// Updates UI
  /// </summary>
  private void UpdateText() {
    LocalisationManager.ApplyLocaleId(text, LocaleId);
    LocalisationManager.ApplyLiteral(durationText, duration.ToString());
  }

  #endregion /* Initialisation */

  #region Cleanup

  protected override void OnDestroy() {
    base.OnDestroy();
    TimeManager.UnregisterTimerCallback(
      TimeManager.OneSecondTimer,
      TimeManagerOnOneSecondTimer);
  }

  #endregion /* Cleanup */
}
}
