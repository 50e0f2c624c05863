using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Squashes its object while it is pressed and springs it back on release. With a button set, a
/// button that is not interactable does not react.
/// </summary>
public class GumPressable : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
	//Options
	[SerializeField] private float pressedScale = 0.9f;
	[SerializeField] private float pressDuration = 0.08f;
	[SerializeField] private float releaseDuration = 0.2f;

	//Components
	private Button gumButton;

	//Tweening
	private GoTween scaleTween;
	private Vector3 restScale = Vector3.one;

	/// <summary>
	/// Remembers the scale at rest, which presses start from and releases return to.
	/// </summary>
	protected virtual void Init()
	{
		restScale = transform.localScale;
	}

	protected void SetGumButton(Button button)
	{
		gumButton = button;
	}

	public void OnPointerDown(PointerEventData eventData)
	{
		if (gumButton != null && !gumButton.interactable)
			return;

		TweenToScale(pressedScale, pressDuration, GoEaseType.QuadOut);
	}

	public void OnPointerUp(PointerEventData eventData)
	{
		TweenToScale(1f, releaseDuration, GoEaseType.BackOut);
	}

	private void TweenToScale(float scale, float duration, GoEaseType easeType)
	{
		ClearTween();

		scaleTween = Go.to(transform, duration, new GoTweenConfig().scale(restScale * scale).setEaseType(easeType));
	}

	protected void ClearTween()
	{
		if (scaleTween != null)
		{
			scaleTween.destroy();
			scaleTween = null;
		}
	}

	protected void ResetScale()
	{
		transform.localScale = restScale;
	}
}
