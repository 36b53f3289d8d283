// Stand-in for the Unity engine: an operation a coroutine can wait on through isDone.
using System;

namespace UnityEngine
{
    public class AsyncOperation
    {
        readonly Func<bool> m_IsDone;

        internal AsyncOperation(Func<bool> isDone)
        {
            m_IsDone = isDone;
        }

        public bool isDone
        {
            get { return m_IsDone == null || m_IsDone(); }
        }
    }
}
