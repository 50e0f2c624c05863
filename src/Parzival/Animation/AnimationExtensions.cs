/*
 * Reports whether an Animator's override controller replaces a clip, looked up by the original
 * clip's name.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Pellabex.Parzival.Animation
{
	public static class AnimationExtensions
	{
		public static bool IsOverriden(this Animator animator, string animationName)
		{
			// An animator whose controller is not an AnimatorOverrideController always gives
			// false.
			var runtimeAnimatorController = animator.runtimeAnimatorController as AnimatorOverrideController;
			if (runtimeAnimatorController == null)
			{
				return false;
			}

			// The list is given the override count as its capacity before GetOverrides fills it.
			var overrides = new List<KeyValuePair<AnimationClip, AnimationClip>> (runtimeAnimatorController.overridesCount);
			runtimeAnimatorController.GetOverrides (overrides);
			for (var i = 0; i < overrides.Count; i++)
			{
				var pair = overrides[i];
				if (pair.Key.name == animationName)
				{
					// The first pair whose original clip matches decides; a pair with no
					// replacement clip counts as not overridden.
					return pair.Value != null;
				}
			}

			return false;
		}
	}
}
