/*
 * Holds precomputed Animator parameter hashes, so callers can pass ints to Animator setters
 * instead of hashing a string on each call. Each string must match the controller's parameter name
 * exactly.
 */
using UnityEngine;

namespace Pellabex.Outpost.Graphics
{
    public static class AnimatorParameters
    {
        public static readonly int Activate = Animator.StringToHash("Activate");
        public static readonly int WalkForward = Animator.StringToHash("walk_forward");
        public static readonly int WalkBackward = Animator.StringToHash("walk_backward");
        public static readonly int Victory = Animator.StringToHash("victory");
        public static readonly int Defeat = Animator.StringToHash("defeat");
        public static readonly int Shoot1 = Animator.StringToHash("shoot_1");
        public static readonly int Shoot2 = Animator.StringToHash("shoot_2");
        public static readonly int MenuTap = Animator.StringToHash("menu_tap");
        public static readonly int Reset = Animator.StringToHash("reset");
        /// <summary>
        /// The field names do not mirror the strings: CancelSpecial hashes "shoot_2_cancel" and
        /// CancelPrimary hashes "shoot_cancel".
        /// </summary>
        public static readonly int CancelSpecial = Animator.StringToHash("shoot_2_cancel");
        public static readonly int CancelPrimary = Animator.StringToHash("shoot_cancel");
    }
}
