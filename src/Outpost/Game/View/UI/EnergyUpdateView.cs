/*
 * Animates one floating health-change number that grows in, drifts to a random offset, fades out
 * and then returns itself to the pool. Init chooses the damage, healing or critical style, and
 * each style calls CreateTextDisappearTween with its own offset and scale. That method builds a
 * GoTweenFlow that animates XValue, YValue and AlphaValue by property name, along with the
 * transform's scale. OnUpdate copies those three values onto the transform and the text on every
 * step. OnComplete hands the view back to OutpostGameObjectPoolManager, and InitReset puts
 * position, alpha and scale back for the next use.
 */
using Pellabex.Outpost.Model;
using Pellabex.Outpost.Pooling;
using Pellabex.Parzival.UI.View;
using UnityEngine;
using UnityEngine.Assertions;

namespace Pellabex.Outpost.Game.View.UI {
using System;
using TMPro;

public class EnergyUpdateView : BaseUIView {
  // UI
  public Vector2 StartOffset = new Vector2(30, -40);

  // Editor Serialised
  [SerializeField]
  private TextMeshProUGUI valueText;

  [SerializeField]
  private float showDuration = 1.0f;

  [SerializeField]
  private Vector2 standardOffset;

  [SerializeField]
  private Vector2 criticalOffset;

  [SerializeField]
  private TMP_ColorGradient damageColorGradient;

  [SerializeField]
  private TMP_ColorGradient healingColorGradient;

  [SerializeField]
  private TMP_ColorGradient criticalColorGradient;

  /* Tween Values */
  private const float Xstart = 0f;
  private const float Ystart = 0.1f;
  private const float Astart = 0.7f;
  private const float Xlen = 1.0f;
  private const float Ylen = 0.9f;
  private const float Alen = 0.3f;
  private const float ScaleTime = 0.1f;
  private const float ScaleCritical = 1.8f;
  /// <summary>
  /// The random part of the drift multiplier; with the Alen base of 0.3, each axis moves between
  /// 0.3 and 1.0 times its offset.
  /// </summary>
  private const float randomFactor = 0.7f;
  private GoTweenFlow flow;

  public float XValue { get; set; }

  public float YValue { get; set; }

  public float AlphaValue { get; set; }

  #region API Methods

  public void Init(string id, BaseUIView parent, int healthDelta, bool critical) {
    base.Init(id, parent);
    // AlphaValue starts from the text's current alpha, so OnUpdate keeps that alpha until the fade
    // begins.
    AlphaValue = valueText.alpha;
    valueText.enableVertexGradient = true;

    // Scale starts at zero, so the scale tween grows the number in from nothing.
    transform.localScale = Vector3.zero;
    // A delta of zero counts as healing, and a critical hit always uses the critical style
    // whatever the sign of the delta.
    if (!critical) {
      if (healthDelta < 0) {
        ShowDamage(healthDelta);
      } else {
        ShowHealing(healthDelta);
      }
    } else {
      ShowCriticalDamage(healthDelta);
    }
  }

  protected override void InitReset() {
    base.InitReset();
    transform.localScale = Vector3.one;
    valueText.text = string.Empty;
    valueText.alpha = 1f;
    XValue = StartOffset.x;
    YValue = StartOffset.y;
    AlphaValue = 0;
    flow?.destroy();
    flow = null;
  }

  private void ShowDamage(int healthDelta) {
    valueText.text = healthDelta.ToString();
    valueText.colorGradientPreset = damageColorGradient;
    CreateTextDisappearTween(standardOffset.x, standardOffset.y, 1.0f);
  }

  private void ShowHealing(int healthDelta) {
    valueText.text = healthDelta.ToString();
    valueText.colorGradientPreset = healingColorGradient;
    CreateTextDisappearTween(standardOffset.x, standardOffset.y, 1.0f);
  }

  private void ShowCriticalDamage(int healthDelta) {
    valueText.text = healthDelta.ToString();
    valueText.colorGradientPreset = criticalColorGradient;
    // Criticals grow to 1.8 times size, skip the droop and use the non-elastic easing set.
    CreateTextDisappearTween(criticalOffset.x, criticalOffset.y, ScaleCritical , false, false);
  }

  #endregion /* API Methods */

  #region Tweens

  private void CreateTextDisappearTween(float xval, float yval, float scaleVal, bool droop = true, bool pinger = true) {
    // For example, with StartOffset.x 30, an offset of 50 and a random value of 0.5, the target is
    // 30 + 50 * (0.3 + 0.35) = 62.5. X and Y each draw their own random value.
    xval = StartOffset.x + xval * (Alen + UnityEngine.Random.value * randomFactor);
    yval = StartOffset.y + yval * (Alen + UnityEngine.Random.value * randomFactor);


    GoTweenConfig goTweenConfigX = new GoTweenConfig();
    goTweenConfigX.floatProp("XValue", xval, false);
    goTweenConfigX.easeType = pinger ? GoEaseType.ElasticOut : GoEaseType.CircOut;

    GoTweenConfig goTweenConfigY = new GoTweenConfig();
    goTweenConfigY.floatProp("YValue", yval, false);
    goTweenConfigY.easeType = pinger ? GoEaseType.SineOut : GoEaseType.ExpoOut;

    GoTweenConfig goTweenConfigA = new GoTweenConfig();
    goTweenConfigA.floatProp("AlphaValue", 0.0f, false);
    goTweenConfigA.easeType = pinger ? GoEaseType.ExpoOut : GoEaseType.SineOut;
  
    GoTweenConfig scaleTweenConfig = new GoTweenConfig();
    scaleTweenConfig.scale(scaleVal, false);
    scaleTweenConfig.easeType = GoEaseType.QuartOut;

    flow = new GoTweenFlow();
    flow.setOnUpdateHandler(OnUpdate);
    flow.setOnCompleteHandler(OnComplete);

    // The timings scale with showDuration, except the fade start, which is fixed at 0.7. With
    // showDuration 1, the X, fade and Y tweens all end at 1.0 seconds.
    flow.insert(0, new GoTween(this, Xlen * showDuration, goTweenConfigX));
    flow.insert(Astart, new GoTween(this, Alen * showDuration, goTweenConfigA));
    flow.insert(0, new GoTween(transform, ScaleTime * showDuration, scaleTweenConfig));

    // With droop, Y rises to its target over 0.45 * showDuration and then falls back toward 0 over
    // the same length. Without droop, Y rises once over 0.9 * showDuration.
    if (droop) {
      GoTweenConfig dropTweenConfig = new GoTweenConfig();
      dropTweenConfig.floatProp("YValue", 0.0f, false);
      dropTweenConfig.easeType = GoEaseType.SineIn;
      flow.insert(ScaleTime, new GoTween(this, Ylen * 0.5f * showDuration, goTweenConfigY));
      flow.insert(ScaleTime + Ylen * 0.5f * showDuration, new GoTween(this, Ylen * 0.5f * showDuration, dropTweenConfig));
    } else {
      flow.insert(ScaleTime, new GoTween(this, Ylen * showDuration, goTweenConfigY));
    }
    
    flow.play();
  }

  /// <summary>
  /// The floatProp strings name these properties, so renaming XValue, YValue or AlphaValue stops
  /// the tweens from reaching them.
  /// </summary>
  public void OnUpdate(AbstractGoTween tween) {
    transform.localPosition = new Vector3(XValue, YValue, 0.0f);
    valueText.alpha = AlphaValue;
  }

  public void OnComplete(AbstractGoTween tween) {
    // The view goes back to the pool rather than being destroyed, so InitReset must restore its
    // state before it is used again.
    OutpostGameObjectPoolManager.Instance.Return(this);
  }

  #endregion /* Tweens */

  #region Cleanup

  public override void Reset() {
    flow?.destroy();
  }

  protected override void OnDestroy() {
    base.OnDestroy();
    flow?.destroy();
  }

  #endregion /* Cleanup */
}
}
