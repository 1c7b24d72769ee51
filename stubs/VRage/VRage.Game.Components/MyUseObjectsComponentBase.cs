// Stand-in for the engine's VRage.Game.Components: MyUseObjectsComponentBase, the component that keeps an entity's use objects by dummy name.
using System;
using System.Collections.Generic;
using VRage.Game.Entity.UseObject;

namespace VRage.Game.Components
{
    public abstract class MyUseObjectsComponentBase : MyEntityComponent
    {
        private readonly Dictionary<string, IMyUseObject> m_useObjects = new Dictionary<string, IMyUseObject>();

        private readonly Dictionary<uint, IMyUseObject> m_useObjectsByKey = new Dictionary<uint, IMyUseObject>();

        public event Action<MyUseObjectsComponentBase> UseObjectsChanged;

        public VRage.Components.Physics.MyPhysicsComponentBase DetectorPhysics { get; protected set; }

        public void AddUseObject(string dummyName, IMyUseObject useObject, uint key)
        {
            m_useObjectsByKey[key] = useObject;
            AddUseObject(dummyName, useObject);
        }

        public void AddUseObject(string dummyName, IMyUseObject useObject)
        {
            m_useObjects[dummyName] = useObject;
            UseObjectsChanged?.Invoke(this);
        }

        public bool RemoveUseObject(string dummyName)
        {
            if (!m_useObjects.Remove(dummyName))
                return false;
            UseObjectsChanged?.Invoke(this);
            return true;
        }

        public IMyUseObject GetInteractiveObject(uint key) => m_useObjectsByKey.TryGetValue(key, out var useObject) ? useObject : null;

        public IMyUseObject GetInteractiveObject(string dummyName) => dummyName != null && m_useObjects.TryGetValue(dummyName, out var useObject) ? useObject : null;

        public void GetInteractiveObjects<T>(List<T> objects) where T : class, IMyUseObject
        {
            foreach (var useObject in m_useObjects.Values)
                if (useObject is T typed)
                    objects.Add(typed);
        }
    }
}
