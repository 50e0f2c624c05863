/*
 * Animates two flag images into their resting pose. Init must run first: it records each flag's
 * resting scale and local position and builds one reusable tween config per flag. Each config
 * returns its flag to those values with zero rotation and an elastic ease. RevealFlags and
 * RevealFlag set the flags to a shrunken, rotated, offset start pose and insert fresh tweens into
 * a new GoTweenFlow. Tween completion and ResetFlags restore scale and position, and ResetFlags
 * also destroys the flow.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Pellabex.Outpost.Game.View.UI
{
	public class SupplyTotaliserFlagView : MonoBehaviour
	{
		[SerializeField] private Image flagLeft;
		[SerializeField] private Image flagRight;
		
		/// <summary>
		/// These x offsets are added to each flag's resting x. startPositionY, however, is used as
		/// an absolute y.
		/// </summary>
		[SerializeField] private float startPositionXl = 20f;
		[SerializeField] private float startPositionXr = -20f;
		[SerializeField] private float startPositionY = -10f;

		private const float flagSeparationDelay = 0.1f;
		private const float StartRotationL = 160f;
		private const float StartRotationR = -160f;
		private const float StartScaleFactor = 0.2f;
		
		private GoTweenConfig flagAnimationTweenConfigL;
		private GoTweenConfig flagAnimationTweenConfigR;
		private GoTweenFlow flagPositionTweenFlow;

		private Vector3 initialScaleL; 
		private Vector3 initialScaleR;
		private Vector3 initialPositionL;
		private Vector3 initialPositionR;
		
		private GoEaseType easeType = GoEaseType.ElasticOut;
		private float duration = 3f;
		private float randomDelayFactor = 0.1f;
		
		public void Init()
		{
			initialScaleL = flagLeft.rectTransform.localScale;
			initialScaleR = flagRight.rectTransform.localScale;
			initialPositionL = flagLeft.transform.localPosition;
			initialPositionR = flagRight.transform.localPosition;
			
			flagAnimationTweenConfigL = new GoTweenConfig();
			flagAnimationTweenConfigL.scale(initialScaleL);
			flagAnimationTweenConfigL.localPosition(initialPositionL);
			flagAnimationTweenConfigL.localRotation(Quaternion.Euler(Vector3.zero));
			flagAnimationTweenConfigL.easeType = easeType;
			// The configs are kept and reused. Each reveal creates a new tween from them with
			// Go.to.
			flagAnimationTweenConfigL.onComplete(OnLeftComplete);
			
			flagAnimationTweenConfigR = new GoTweenConfig();
			flagAnimationTweenConfigR.scale(initialScaleR);
			flagAnimationTweenConfigR.localPosition(initialPositionR);
			flagAnimationTweenConfigR.localRotation(Quaternion.Euler(Vector3.zero));
			flagAnimationTweenConfigR.easeType = easeType;
			flagAnimationTweenConfigR.onComplete(OnRightComplete);
		}

		public void RevealFlags()
		{
			InitFlow();
			RevealFlagL();
			RevealFlagR();
		}
		
		public void RevealFlag(bool left)
		{
			// The start pose is applied before any tween is inserted, so each tween animates from
			// that pose.
			InitFlow();

			if (left)
			{
				RevealFlagL();
			}
			else
			{
				// Revealing only the right flag still waits flagSeparationDelay before it moves.
				RevealFlagR();
			}
		}
		
		private void InitFlow()
		{
			flagPositionTweenFlow = new GoTweenFlow();
			
			SetInitialFlagPositions();	
		}
		
		private void SetInitialFlagPositions()
		{
			flagLeft.rectTransform.localScale = initialScaleL * StartScaleFactor;
			flagLeft.rectTransform.localPosition = new Vector3(initialPositionL.x + startPositionXl, startPositionY, 0f);
			// Rotation starts at 160 and -160 degrees about z and tweens back to 0. The scale
			// starts at 0.2 of the resting scale.
			flagLeft.rectTransform.localRotation = Quaternion.Euler(new Vector3(0,0,StartRotationL));
			
			flagRight.rectTransform.localScale = initialScaleR * StartScaleFactor;
			flagRight.rectTransform.localPosition = new Vector3(initialPositionR.x + startPositionXr, startPositionY, 0f);
			flagRight.rectTransform.localRotation = Quaternion.Euler(new Vector3(0,0,StartRotationR));
		}
		
		private void RevealFlagL()
		{
			flagPositionTweenFlow.insert(0f, Go.to(flagLeft.transform, GetRandomDuration(duration), flagAnimationTweenConfigL));
			flagPositionTweenFlow.play();
		}

		private void RevealFlagR()
		{
			// The right tween starts 0.1 s late and its duration is shortened by the same amount.
			// Both flags therefore finish within duration of the flow starting.
			flagPositionTweenFlow.insert(flagSeparationDelay, Go.to(flagRight.transform, GetRandomDuration(duration - flagSeparationDelay), flagAnimationTweenConfigR));
			flagPositionTweenFlow.play();
		}

		private float GetRandomDuration(float time)
		{
			// The result falls between 90% and 100% of time. For 3 s: 2.7 + value*0.3 gives 2.7 to
			// 3.0. For the right flag's 2.9 s: 2.61 to 2.9.
			return time * (1 - randomDelayFactor) + UnityEngine.Random.value * (time * randomDelayFactor);
		}
		
		private void OnLeftComplete(AbstractGoTween obj)
		{
			ResetFlagL();
		}

		private void OnRightComplete(AbstractGoTween obj)
		{
			ResetFlagR();
		}
		
		private void ResetFlagL()
		{
			// Rotation is left untouched here. After a finished tween it is already 0, but a reset
			// in mid-animation keeps the current angle.
			flagLeft.rectTransform.localScale = initialScaleL;
			flagLeft.transform.localPosition = initialPositionL;
		}

		private void ResetFlagR()
		{
			flagRight.rectTransform.localScale = initialScaleR;
			flagRight.transform.localPosition = initialPositionR;
		}
		
		private void ResetTweenFlow()
		{
			// The null check lets ResetFlags run before any reveal has happened.
			if (flagPositionTweenFlow == null) return;

			flagPositionTweenFlow.destroy();
			flagPositionTweenFlow = null;
		}

		public void ResetFlags()
		{
			ResetTweenFlow();			
			ResetFlagL();
			ResetFlagR();
		}
		
		private void OnDestroy()
		{
			ResetFlags();
		}
	}
}
