/*
 * Gives an Animator's shoot start and shoot complete animation callbacks methods that do nothing.
 */
using Pellabex.Parzival.Animation;
using UnityEngine;

namespace Pellabex.Outpost.Game.View
{
    [RequireComponent(typeof(Animator))]
    public class MercenaryAnimationMockEventHandler : MonoBehaviour
    {
        [AnimationCallback]
        public void OnShootComplete()
        {
            
        }
        
        [AnimationCallback]
        public void OnShootStart()
        {
            
        }
    }
}
