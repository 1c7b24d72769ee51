// Stand-in for the engine's VRage.ParallelWorkers: work given to the workers runs in place on the calling thread, then its completion.
using System;
using System.Collections.Generic;
using System.Threading;

namespace VRage.ParallelWorkers
{
    public interface IWork
    {
        void DoWork();
    }

    public interface ICompletion
    {
        void Completed();
    }

    public struct WorkHandle : IEquatable<WorkHandle>
    {
        public static readonly IEqualityComparer<WorkHandle> Comparer = EqualityComparer<WorkHandle>.Default;

        public readonly int Id;

        internal WorkHandle(int id) { Id = id; }

        public bool IsNull => Id == 0;
        public bool IsComplete => true;

        public void Wait() { }

        public void ExecuteOrWait() { }

        public WorkHandle OnComplete(Action completion)
        {
            completion?.Invoke();
            return this;
        }

        public WorkHandle OnCompleteAsync(ICompletion completion)
        {
            completion?.Completed();
            return this;
        }

        public bool Equals(WorkHandle other) => Id == other.Id;
        public static bool operator ==(WorkHandle a, WorkHandle b) => a.Id == b.Id;
        public static bool operator !=(WorkHandle a, WorkHandle b) => a.Id != b.Id;
        public override bool Equals(object obj) => obj is WorkHandle other && Equals(other);
        public override int GetHashCode() => Id;
    }

    public class MyWorkerGroup
    {
    }

    public class MyWorkerManager
    {
        public MyWorkerGroup DefaultGroup { get; } = new MyWorkerGroup();
        public int WorkerCount { get; internal set; } = 1;

        public int GetWorkerCount(MyWorkerGroup group) => WorkerCount;
    }

    public static class Workers
    {
        private static int s_lastId;
        [ThreadStatic]
        private static int s_current;

        public static MyWorkerManager Manager { get; } = new MyWorkerManager();

        public static int CurrentExecutingWork => s_current;

        public static void Init(int workerCount) => Manager.WorkerCount = Math.Max(1, workerCount);

        private static WorkHandle Run(Action work)
        {
            var id = Interlocked.Increment(ref s_lastId);
            var previous = s_current;
            s_current = id;
            try
            {
                work();
            }
            finally
            {
                s_current = previous;
            }
            return new WorkHandle(id);
        }

        public static WorkHandle Do(IWork work, int priority = 0) => Run(work.DoWork);

        public static WorkHandle Do(Action work, int priority = 0) => Run(work);

        public static WorkHandle Do(Action work, Action completion, int priority = 0)
        {
            var handle = Run(work);
            completion?.Invoke();
            return handle;
        }

        public static WorkHandle Do<T>(T data, Action<T> work, Action<T> completion = null, string debugName = null, int priority = 0)
        {
            var handle = Run(() => work(data));
            completion?.Invoke(data);
            return handle;
        }

        public static WorkHandle ForEach<T>(IEnumerable<T> items, Action<T> body) => Run(() =>
        {
            foreach (var item in items)
                body(item);
        });

        public static void ScheduleCallback(Action callback) => callback();

        public static void ScheduleCallback(Action callback, bool mainThread) => callback();

        public static void ClearCallbacks() { }
    }
}
