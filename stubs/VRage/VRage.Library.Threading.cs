// Stand-in for the engine's VRage.Library.Threading: a lock acquired for a using block.
using System;
using System.Threading;

namespace VRage.Library.Threading
{
    public class SpinLockRef
    {
        private readonly object m_lock = new object();

        public Token Acquire()
        {
            Monitor.Enter(m_lock);
            return new Token(m_lock);
        }

        public struct Token : IDisposable
        {
            private readonly object m_lock;

            internal Token(object @lock) { m_lock = @lock; }

            public void Dispose() => Monitor.Exit(m_lock);
        }
    }
}
