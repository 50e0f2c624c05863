/*
 * Relays an animation callback to AnimationComplete subscribers; with no subscribers, the callback
 * does nothing.
 */
using System;
using Pellabex.Parzival.Animation;
using UnityEngine;

namespace Pellabex.Outpost.Game.View
{
    public class SecondaryAnimatorListener : MonoBehaviour 
    {
        [AnimationCallback]
        public void OnAnimationComplete()
        {
            AnimationComplete?.Invoke();
        }

        public event Action AnimationComplete;
    }
}
