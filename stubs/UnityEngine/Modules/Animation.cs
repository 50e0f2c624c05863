// Stand-in for Unity's animation (Animator, controllers, clips): nothing is animated; the controller set on an animator is kept.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public enum HumanBodyBones
    {
        Spine = 7
    }

    public class AnimationClip : Object
    {
    }

    public class RuntimeAnimatorController : Object
    {
    }

    /// <summary>An original clip and the clip that replaces it.</summary>
    [Serializable]
    public class AnimationClipPair
    {
        public AnimationClip originalClip;
        public AnimationClip overrideClip;
    }

    public class AnimatorOverrideController : RuntimeAnimatorController
    {
        [SerializeField]
        private List<AnimationClipPair> m_Clips = new List<AnimationClipPair>();

        public int overridesCount => m_Clips.Count;

        /// <summary>Fills the list with (original, override) pairs.</summary>
        public void GetOverrides(List<KeyValuePair<AnimationClip, AnimationClip>> overrides)
        {
            overrides.Clear();
            foreach (var pair in m_Clips)
            {
                overrides.Add(new KeyValuePair<AnimationClip, AnimationClip>(pair.originalClip, pair.overrideClip));
            }
        }
    }

    /// <summary>The state an animator is in; with nothing animated, it is no named state.</summary>
    public struct AnimatorStateInfo
    {
        public bool IsName(string name)
        {
            return false;
        }
    }

    public class Animator : Behaviour
    {
        [SerializeField]
        private RuntimeAnimatorController m_Controller;

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get => m_Controller;
            set => m_Controller = value;
        }

        /// <summary>The same number for the same name (FNV-1a of its UTF-8 bytes).</summary>
        public static int StringToHash(string name)
        {
            unchecked
            {
                var hash = 2166136261u;
                foreach (var b in Encoding.UTF8.GetBytes(name))
                {
                    hash = (hash ^ b) * 16777619u;
                }

                return (int) hash;
            }
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return new AnimatorStateInfo();
        }

        /// <summary>There is no humanoid rig, so no bone.</summary>
        public Transform GetBoneTransform(HumanBodyBones humanBoneId)
        {
            return null;
        }

        /// <summary>No state machine runs, so a trigger changes nothing.</summary>
        public void SetTrigger(int id)
        {
        }

        public void SetTrigger(string name)
        {
            SetTrigger(StringToHash(name));
        }
    }
}
