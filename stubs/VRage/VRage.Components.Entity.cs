// Stand-in for the engine's VRage.Components.Entity: coroutines run one step per fixed update by the coroutine component, and the model attachment component that keeps the entities attached at each point.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using VRage.Components;
using VRage.Game.Components;
using VRage.Game.Entity;
using VRage.Utils;
using VRageMath;

namespace VRage.Components.Entity
{
    // A running routine. Its iterator may yield null (wait one step), a MyCoroutine or IEnumerator
    // (wait until that finishes) or a WaitForGameTime (wait that long).
    public class MyCoroutine
    {
        private readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        private MyCoroutine m_waitingFor;
        private TimeSpan m_waitUntil;

        public MyCoroutine(IEnumerator routine)
        {
            if (routine != null)
                m_stack.Push(routine);
            else
                Finished = true;
        }

        public bool Finished { get; private set; }

        internal void Stop()
        {
            m_stack.Clear();
            Finished = true;
        }

        // Advances the routine by one step at game time now; returns false once it has finished.
        internal bool Step(TimeSpan now, MyCoroutineComponent owner)
        {
            if (Finished)
                return false;
            if (m_waitingFor != null)
            {
                if (!m_waitingFor.Finished)
                    return true;
                m_waitingFor = null;
            }
            if (now < m_waitUntil)
                return true;
            while (m_stack.Count > 0)
            {
                var top = m_stack.Peek();
                if (!top.MoveNext())
                {
                    m_stack.Pop();
                    continue;
                }
                switch (top.Current)
                {
                    case MyCoroutine other:
                        if (!other.Finished)
                        {
                            m_waitingFor = other;
                            owner?.Adopt(other);
                        }
                        return true;
                    case IEnumerator nested:
                        m_stack.Push(nested);
                        continue;
                    case WaitForGameTime wait:
                        m_waitUntil = now + wait.Time;
                        return true;
                    default:
                        return true;
                }
            }
            Finished = true;
            return false;
        }
    }

    public class WaitForGameTime
    {
        public readonly TimeSpan Time;

        public WaitForGameTime(TimeSpan time) { Time = time; }
    }

    public class MyObjectBuilder_CoroutineComponent : VRage.Game.ObjectBuilders.ComponentSystem.MyObjectBuilder_EntityComponent
    {
    }

    // Runs the coroutines of its entity, one step per fixed update while the entity is in the scene.
    [MyComponent(typeof(MyObjectBuilder_CoroutineComponent))]
    public class MyCoroutineComponent : MyEntityComponent
    {
        private readonly List<MyCoroutine> m_running = new List<MyCoroutine>();
        private bool m_registered;

        public IReadOnlyList<MyCoroutine> Running => m_running;

        public MyCoroutine StartCoroutine(IEnumerator routine)
        {
            // Its first step comes with the next fixed update, so the caller keeps the coroutine before it runs.
            var coroutine = new MyCoroutine(routine);
            Adopt(coroutine);
            return coroutine;
        }

        internal void Adopt(MyCoroutine coroutine)
        {
            if (!coroutine.Finished && !m_running.Contains(coroutine))
                m_running.Add(coroutine);
        }

        public void StopCoroutine(MyCoroutine coroutine)
        {
            if (coroutine == null)
                return;
            coroutine.Stop();
            m_running.Remove(coroutine);
        }

        public void StopAllCoroutines()
        {
            foreach (var coroutine in m_running.ToList())
                coroutine.Stop();
            m_running.Clear();
        }

        public override void OnAddedToScene()
        {
            base.OnAddedToScene();
            if (!m_registered)
            {
                m_registered = true;
                AddFixedUpdate(StepAll);
            }
        }

        public override void OnRemovedFromScene()
        {
            if (m_registered)
            {
                m_registered = false;
                RemoveFixedUpdate(StepAll);
            }
            base.OnRemovedFromScene();
        }

        private void StepAll()
        {
            var now = Scheduler.CurrentUpdateTime;
            foreach (var coroutine in m_running.ToList())
                if (!coroutine.Step(now, this))
                    m_running.Remove(coroutine);
        }
    }

    public class MyObjectBuilder_ModelAttachmentComponent : VRage.Game.ObjectBuilders.ComponentSystem.MyObjectBuilder_EntityComponent
    {
    }

    // Keeps the entities attached to the points (model dummies) of its entity's model, as children of the entity.
    [MyComponent(typeof(MyObjectBuilder_ModelAttachmentComponent))]
    public class MyModelAttachmentComponent : MyEntityComponent
    {
        private readonly Dictionary<MyStringHash, List<MyEntity>> m_attached = new Dictionary<MyStringHash, List<MyEntity>>();
        private readonly Dictionary<MyEntity, MatrixD> m_additionalMatrices = new Dictionary<MyEntity, MatrixD>();

        public event Action<MyEntity, MyStringHash> EntityAttached;
        public event Action<MyEntity, MyStringHash> EntityDetached;

        public IEnumerable<MyEntity> GetAttachedEntities(MyStringHash point) =>
            m_attached.TryGetValue(point, out var list) ? list.ToList() : Enumerable.Empty<MyEntity>();

        public IEnumerable<MyEntity> GetAttachedEntities(string point) => GetAttachedEntities(MyStringHash.GetOrCompute(point));

        public MyEntity GetDefaultEntity(MyStringHash point) => m_attached.TryGetValue(point, out var list) ? list.FirstOrDefault() : null;

        public bool TryAttachEntityToPoint(MyEntity entity, MyStringHash point)
        {
            if (entity == null || Entity == null)
                return false;
            if (!m_attached.TryGetValue(point, out var list))
                m_attached[point] = list = new List<MyEntity>();
            if (list.Contains(entity))
                return false;
            list.Add(entity);
            (Entity.Hierarchy ?? Entity.Components.GetOrAdd<MyHierarchyComponent>()).AddChild(entity);
            EntityAttached?.Invoke(entity, point);
            return true;
        }

        public bool TryRemoveEntity(MyEntity entity)
        {
            foreach (var pair in m_attached)
                if (pair.Value.Remove(entity))
                {
                    m_additionalMatrices.Remove(entity);
                    Entity?.Hierarchy?.RemoveChild(entity);
                    EntityDetached?.Invoke(entity, pair.Key);
                    return true;
                }
            return false;
        }

        public void SetAdditionalMatrix(MyEntity entity, MatrixD matrix) => m_additionalMatrices[entity] = matrix;

        public MatrixD GetAdditionalMatrix(MyEntity entity) => m_additionalMatrices.TryGetValue(entity, out var matrix) ? matrix : MatrixD.Identity;
    }
}
