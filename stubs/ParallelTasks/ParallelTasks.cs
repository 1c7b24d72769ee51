// Stand-in for the engine's ParallelTasks: a cancellation token that tells its listeners once.
using System;

namespace ParallelTasks
{
    public class CancelToken
    {
        public bool Cancelled { get; private set; }

        public event Action<CancelToken> OnCancelled;

        public void Cancel()
        {
            if (Cancelled)
                return;
            Cancelled = true;
            OnCancelled?.Invoke(this);
        }
    }
}
