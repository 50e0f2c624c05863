// Stand-in for Verso's TaskQueue: hands what the network threads report to the thread that processes the queue (the game's main thread, once a frame).
using System;
using System.Collections.Generic;

namespace Verso
{
    public class TaskQueue
    {
        private readonly object tasksLock = new object();
        private readonly Queue<Action> tasks = new Queue<Action>();

        internal void Enqueue(Action task)
        {
            lock (tasksLock)
                tasks.Enqueue(task);
        }

        /// <summary>
        /// Runs, in order, every task queued before this call; tasks they queue wait for the next call.
        /// </summary>
        public void ProcessPendingTasks()
        {
            Action[] pending;

            lock (tasksLock)
            {
                pending = tasks.ToArray();
                tasks.Clear();
            }

            foreach (Action task in pending)
                task();
        }
    }
}
