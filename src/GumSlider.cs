using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A bar drawn by a filled image. SetFill sets the filled fraction at once or tweens to it.
/// </summary>
public class GumSlider : MonoBehaviour
{
	//Options
	[SerializeField] private Image fillImage;
	[SerializeField] private float fillDuration = 0.3f;

	//Tweening
	private GoTween fillTween;

	/// <summary>
	/// Fill goes from 0 (empty) to 1 (full); values outside are clamped. Animated tweens the
	/// image there; fromEmpty first empties it, so the bar grows from zero.
	/// </summary>
	public void SetFill(float fill, bool animated = false, bool fromEmpty = false)
	{
		ClearTween();

		fill = Mathf.Clamp01(fill);

		if (!animated)
		{
			fillImage.fillAmount = fill;
			return;
		}

		if (fromEmpty)
		{
			fillImage.fillAmount = 0f;
		}

		fillTween = Go.to(fillImage, fillDuration, new GoTweenConfig().floatProp("fillAmount", fill).setEaseType(GoEaseType.QuadOut));
	}

	/// <summary>
	/// Fills value steps out of max, e.g. 2 of 3 fills two thirds. A max of zero leaves it empty.
	/// </summary>
	public void SetFill(int value, int max, bool animated, bool fromEmpty)
	{
		SetFill(max > 0 ? (float)value / max : 0f, animated, fromEmpty);
	}

	public void ClearTween()
	{
		if (fillTween != null)
		{
			fillTween.destroy();
			fillTween = null;
		}
	}

	void OnDisable()
	{
		ClearTween();
	}

	void OnDestroy()
	{
		ClearTween();
	}
}
