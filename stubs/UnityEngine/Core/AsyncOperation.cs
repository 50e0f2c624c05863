// Stand-in for Unity's AsyncOperation: work that the frame loop finishes over the next frames (scene loads, resource loads).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        private static readonly List<AsyncOperation> s_Pending = new List<AsyncOperation>();

        // Called once per frame until it returns true; then the operation is done. Other stand-ins in this assembly
        // (AssetBundleRequest, ...) pass their own step.
        private readonly Func<AsyncOperation, bool> m_Step;

        public AsyncOperation() : this(null)
        {
        }

        internal AsyncOperation(Func<AsyncOperation, bool> step)
        {
            m_Step = step ?? (op => true);
            s_Pending.Add(this);
        }

        public bool isDone { get; private set; }

        public float progress { get; internal set; }

        public bool allowSceneActivation { get; set; } = true;

        internal static void RunPending()
        {
            foreach (var operation in s_Pending.ToArray())
            {
                bool finished;
                try
                {
                    finished = operation.m_Step(operation);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    finished = true;
                }
                if (finished)
                {
                    s_Pending.Remove(operation);
                    operation.progress = 1f;
                    operation.isDone = true;
                }
            }
        }

        internal static void Reset() => s_Pending.Clear();
    }

    public class ResourceRequest : AsyncOperation
    {
        private readonly Object m_Asset;

        internal ResourceRequest(Object asset)
        {
            m_Asset = asset;
        }

        public Object asset => m_Asset;
    }
}
