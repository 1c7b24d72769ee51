// Stand-in for the engine's VRage.ParallelWorkers: work given to the workers is queued, its handle returned; it runs on the calling thread at the frame's end (or when its handle is waited on), then its completions, each with it as the executing work.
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
        private readonly Workers.Job m_job;

        internal WorkHandle(Workers.Job job) { Id = job.Id; m_job = job; }

        public bool IsNull => Id == 0;
        public bool IsComplete => m_job == null || m_job.Done;

        // No other thread runs the work: waiting on it runs it here if it has not run yet.
        public void Wait() => m_job?.Run();

        public void ExecuteOrWait() => m_job?.Run();

        public WorkHandle OnComplete(Action completion)
        {
            m_job?.OnDone(completion);
            return this;
        }

        public WorkHandle OnCompleteAsync(ICompletion completion)
        {
            if (completion != null)
                m_job?.OnDone(completion.Completed);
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
        // A work given to the workers: run once, then its completions, each with it as the executing work.
        internal sealed class Job
        {
            public readonly int Id = Interlocked.Increment(ref s_lastId);
            private Action m_work;
            private readonly List<Action> m_completions = new List<Action>();
            public bool Done { get; private set; }

            public Job(Action work) { m_work = work; }

            public void Run()
            {
                Action work;
                lock (this)
                {
                    work = m_work;
                    m_work = null;
                }
                if (work == null)
                    return;
                Executing(work);
                List<Action> completions;
                lock (this)
                {
                    Done = true;
                    completions = new List<Action>(m_completions);
                    m_completions.Clear();
                }
                foreach (var completion in completions)
                    Executing(completion);
            }

            // A completion given after the work is done is reported at once.
            public void OnDone(Action completion)
            {
                lock (this)
                {
                    if (!Done)
                    {
                        m_completions.Add(completion);
                        return;
                    }
                }
                Executing(completion);
            }

            private void Executing(Action action)
            {
                var previous = s_current;
                s_current = Id;
                try
                {
                    action?.Invoke();
                }
                finally
                {
                    s_current = previous;
                }
            }
        }

        private static int s_lastId;
        [ThreadStatic]
        private static int s_current;
        private static readonly List<Job> s_queued = new List<Job>();

        public static MyWorkerManager Manager { get; } = new MyWorkerManager();

        public static int CurrentExecutingWork => s_current;

        public static void Init(int workerCount) => Manager.WorkerCount = Math.Max(1, workerCount);

        private static WorkHandle Queue(Action work, Action completion = null)
        {
            var job = new Job(work);
            if (completion != null)
                job.OnDone(completion);
            lock (s_queued)
                s_queued.Add(job);
            return new WorkHandle(job);
        }

        // The frame's end: the work queued until now runs (work it gives runs at the next frame's end).
        internal static void RunQueued()
        {
            Job[] jobs;
            lock (s_queued)
            {
                jobs = s_queued.ToArray();
                s_queued.Clear();
            }
            foreach (var job in jobs)
                job.Run();
        }

        // The program's end: the work not yet run ends with the workers.
        internal static void DropQueued()
        {
            lock (s_queued)
                s_queued.Clear();
        }

        public static WorkHandle Do(IWork work, int priority = 0) => Queue(work.DoWork);

        public static WorkHandle Do(Action work, int priority = 0) => Queue(work);

        public static WorkHandle Do(Action work, Action completion, int priority = 0) => Queue(work, completion);

        public static WorkHandle Do<T>(T data, Action<T> work, Action<T> completion = null, string debugName = null, int priority = 0) =>
            Queue(() => work(data), completion == null ? null : () => completion(data));

        public static WorkHandle ForEach<T>(IEnumerable<T> items, Action<T> body) => Queue(() =>
        {
            foreach (var item in items)
                body(item);
        });

        public static void ScheduleCallback(Action callback) => callback();

        public static void ScheduleCallback(Action callback, bool mainThread) => callback();

        public static void ClearCallbacks() { }
    }
}
