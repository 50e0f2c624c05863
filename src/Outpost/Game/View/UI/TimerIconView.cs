/*
 * Drives a ticking clock hand: each tick tweens the public tickerTemp toward a target one step
 * further round, copying the value into the hand's z rotation on every update. When a tick
 * completes, the tween is discarded and the next one starts, so the hand keeps ticking until the
 * object is destroyed.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Pellabex.Outpost.Game.View.UI
{
    public class TimerIconView : MonoBehaviour
    {
        [SerializeField]
        private Image tickerHand;

        [SerializeField]
        private float rotationPerTick;

        [SerializeField]
        private float tickLength;

        [SerializeField]
        private GoEaseType easeType = GoEaseType.SineOut;

        [SerializeField]
        private bool clockwise = true;

        [SerializeField]
        private bool startOnAwake = true;

        private float tickerTarget;

        /// <summary>
        /// The tween addresses this property by the string name "tickerTemp", so renaming it or
        /// making it non-public breaks the animation.
        /// </summary>
        public float tickerTemp { get; set; }

        private GoTween tickTween;

        private void Awake()
        {
            if (startOnAwake)
            {
                StartTicking();
            }
        }

        public void StartTicking()
        {
            // The target accumulates one step per tick. With rotationPerTick 30 and clockwise set,
            // it goes 0, -30, -60, and each tick eases from the current angle to the new target
            // over tickLength seconds.
            if (clockwise)
            {
                tickerTarget -= rotationPerTick;
            }
            else
            {
                tickerTarget += rotationPerTick;
            }
            var goTweenConfig = new GoTweenConfig();
            goTweenConfig.easeType = easeType;
            goTweenConfig.floatProp("tickerTemp", tickerTarget);
            goTweenConfig.onUpdate(OnTickUpdate);
            goTweenConfig.onComplete(OnTickComplete);
            tickTween = Go.to(this, tickLength, goTweenConfig);
        }

        private void OnTickUpdate(AbstractGoTween obj)
        {
            // Only z is replaced, so any x and y rotation already on the hand is kept.
            var handEulerAngles = tickerHand.rectTransform.localRotation.eulerAngles;
            handEulerAngles.z = tickerTemp;
            tickerHand.rectTransform.localRotation = Quaternion.Euler(handEulerAngles);
        }
        
        private void OnTickComplete(AbstractGoTween obj)
        {
            ClearTween();

            StartTicking();
        }

        private void ClearTween()
        {
            // Guards repeated calls, since both tick completion and OnDestroy clear the tween.
            if (tickTween == null)
            {
                return;
            }
            tickTween.destroy();
            tickTween = null;
        }

        private void OnDestroy()
        {
            ClearTween();
        }
    }
}
