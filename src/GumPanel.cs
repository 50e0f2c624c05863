/*
 * Plays a pop-in bounce each time the object is enabled. The scale snaps to 0.8, then a chain of
 * five tweens overshoots and settles at 1. The chain is destroyed when it completes, or on disable
 * or destroy.
 */
using UnityEngine;

public class GumPanel : MonoBehaviour
{
	//Tweening
	private GoTweenChain sizeTweenChain;
	
	//Options
	private float animDuration = 0.5f;

	private float startScale = 0.8f;
	private float smallAnimScale = 0.93f;
	private float maxAnimScale = 1.02f;
	private float decay = 0.2f;
	
	/// <summary>
	/// Each tween lasts animDuration divided by this value, 0.5 / 5 = 0.1 s. Five tweens are
	/// appended, so the whole bounce takes 0.5 s.
	/// </summary>
	private int bounceNumber = 5;
	
	//Components
	private RectTransform rectTransform;
	
	private void OnEnable()
	{
		rectTransform = gameObject.GetComponent<RectTransform>();
		
		TweenToScale();
	}

	private void TweenToScale()
	{
		// Assigning a Vector2 sets the z scale to 0.
		transform.localScale = new Vector2(startScale, startScale);

		// With the defaults the scale targets are 1.02, then 1-(0.07*0.2)=0.986, then
		// 1+(0.02*0.2)=1.004, then 1-(0.07*0.04)=0.9972, then 1. Each swing shrinks by another
		// factor of decay.
		sizeTweenChain = new GoTweenChain();
		
		//larger
		sizeTweenChain.append(Go.to(rectTransform, (animDuration / bounceNumber), new GoTweenConfig().scale(maxAnimScale).setEaseType(GoEaseType.SineOut)));
		//smaller
		sizeTweenChain.append(Go.to(rectTransform, (animDuration / bounceNumber), new GoTweenConfig().scale(1 - ((1 - smallAnimScale) * (decay))).setEaseType(GoEaseType.SineInOut)));
		//larger
		sizeTweenChain.append(Go.to(rectTransform, (animDuration / bounceNumber), new GoTweenConfig().scale(1 + ((maxAnimScale - 1) * (decay))).setEaseType(GoEaseType.SineInOut)));
		//smaller
		sizeTweenChain.append(Go.to(rectTransform, (animDuration / bounceNumber), new GoTweenConfig().scale(1 - ((1 - smallAnimScale) * (decay * decay))).setEaseType(GoEaseType.SineInOut)));
		//settle at full size
		sizeTweenChain.append(Go.to(rectTransform, (animDuration / bounceNumber), new GoTweenConfig().scale(1).setEaseType(GoEaseType.SineOut)));
		
		sizeTweenChain.setOnCompleteHandler(ClearTween);
		
		sizeTweenChain.play();
	}

	/// <summary>
	/// The default argument lets this serve as the completion handler and as a plain call. The null
	/// check makes repeated calls harmless.
	/// </summary>
	void ClearTween(AbstractGoTween tween = null)
	{
		if (sizeTweenChain != null)
		{
			sizeTweenChain.destroy();
			sizeTweenChain = null;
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
