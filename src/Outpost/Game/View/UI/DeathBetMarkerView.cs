/*
 * Shows a marker with a user name, a countdown in whole seconds and an image that spins
 * continuously. Init stores the countdown length, hooks a one-second timer and starts the spin.
 * Each tick moves timeCounter toward time and redraws the remaining seconds. When the countdown
 * reaches zero, the timer is unhooked and the GameObject is deactivated. OnDestroy clears the
 * tween and the timer hook whether or not the countdown has finished.
 */
using Pellabex.Outpost.Model;
using Pellabex.Parzival.Date;
using Pellabex.Parzival.Localisation;
using Pellabex.Parzival.Time;
using Pellabex.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Image = UnityEngine.UI.Image;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;
using UnityEngine.EventSystems;
using Pellabex.Parzival.UI.View;

namespace Pellabex.Outpost.Game.View.UI {
public class DeathBetMarkerView : BaseUIView {
  #region Serialized Fields
  // ##### EDITOR SERIALIZED FIELDS (BELOW) #####
  
  [SerializeField]
  private TMP_Text timeText;

  [SerializeField]
  private TMP_Text userNameText;

  [SerializeField]
  private Image targetImage;

  // ##### EDITOR SERIALIZED FIELDS (ABOVE) #####
  #endregion

  #region Private Fields
  private uint time;
  /// <summary>
  /// Counts the seconds elapsed and is clamped to time, so time - timeCounter in Refresh never goes
  /// below zero.
  /// </summary>
  private uint timeCounter;
  private GoTween rotationTween;
  #endregion
  
  #region Initialisation
  public void Init(string id, BaseUIView parent, string userName, uint time) {
    base.Init(id, parent);

    this.time = time;
    userNameText.text = userName;
    
    // Unregistering first means a view that is initialised again never ends up holding the
    // callback twice.
    TimeManager.UnregisterTimerCallback(
      TimeManager.OneSecondTimer,
      OnTimeManagerOneSecondTimerTick);
    TimeManager.RegisterTimerCallback(
      TimeManager.OneSecondTimer,
      OnTimeManagerOneSecondTimerTick);

    timeCounter = 0;
    Refresh();
    StartRotationTween();
  }

  protected override void InitReset() {
    base.InitReset();
    userNameText.text = string.Empty;
    time = 0;
    timeCounter = 0;
  }

  private void StartRotationTween() {
    // Any running spin is destroyed first, so spins don't stack across repeated Init calls.
    ClearTween();

    GoTweenConfig goTweenConfig = new GoTweenConfig();
    goTweenConfig.rotation(new Vector3(0, 0, 360), false);
    // With -1 iterations, the one-second 360-degree spin repeats without end until ClearTween
    // destroys it.
    goTweenConfig.setIterations(-1);
    rotationTween = Go.to(targetImage.transform, 1f, goTweenConfig);
  }

  private void OnTimeManagerOneSecondTimerTick(string timerId, float intervalSeconds) {
    timeCounter += 1;
    
    // With time 3, the ticks show 2, 1 and 0, and the third tick hides the marker. With time 0,
    // the first tick clamps the count back to 0 and hides the marker at once.
    if (timeCounter > time) {
      timeCounter = time;
    }
    Refresh();
    if (timeCounter == time) {
      TimeManager.UnregisterTimerCallback(
        TimeManager.OneSecondTimer,
        OnTimeManagerOneSecondTimerTick);
      
      // Deactivating does not destroy the view, so the spin tween is left for ClearTween or
      // OnDestroy.
      gameObject.SetActive(false);  
    }
  }
  
  private void Refresh() {
    timeText.text = (time - timeCounter).ToString();
  }

  private void ClearTween() {
    if (rotationTween == null) {
      return;
    }
    rotationTween.destroy();
    rotationTween = null;
  }
  #endregion

  #region Cleanup
  protected override void OnDestroy() {
    base.OnDestroy();
    ClearTween();
    TimeManager.UnregisterTimerCallback(
      TimeManager.OneSecondTimer,
      OnTimeManagerOneSecondTimerTick);
  }
  #endregion
  
}
}
