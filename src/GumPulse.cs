using UnityEngine;

/// <summary>
/// Pulses its object's scale up and back for as long as the component is enabled, to draw the
/// eye to it. Disabling stops the pulse at rest size.
/// </summary>
public class GumPulse : MonoBehaviour
{
	//Options
	[SerializeField] private float pulseScale = 1.15f;
	[SerializeField] private float pulseDuration = 0.4f;

	//Tweening
	private GoTween pulseTween;
	private Vector3 restScale = Vector3.one;

	private void OnEnable()
	{
		restScale = transform.localScale;

		// -1 iterations with ping-pong loops grow and shrink until the tween is destroyed.
		GoTweenConfig pulseConfig = new GoTweenConfig().scale(restScale * pulseScale).setEaseType(GoEaseType.SineInOut);
		pulseConfig.setIterations(-1);
		pulseConfig.loopType = GoLoopType.PingPong;

		pulseTween = Go.to(transform, pulseDuration, pulseConfig);
	}

	private void OnDisable()
	{
		if (pulseTween != null)
		{
			pulseTween.destroy();
			pulseTween = null;
		}

		transform.localScale = restScale;
	}
}
