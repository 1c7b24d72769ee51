// Stand-in for the engine's Sandbox.Game.GameSystems: the damage system, which calls its after-damage handlers in priority order when damage is applied.
using System;
using System.Collections.Generic;
using VRage.Components.Interfaces;
using VRage.Game.Entity;
using VRage.Session;

namespace Sandbox.Game.GameSystems
{
    [MySessionComponent(AlwaysOn = true)]
    public class MyDamageSystem : MySessionComponent
    {
        private readonly List<KeyValuePair<int, Action<MyDamageInformation>>> m_afterDamageHandlers = new List<KeyValuePair<int, Action<MyDamageInformation>>>();

        public static MyDamageSystem Static { get; private set; }

        protected override void OnLoad()
        {
            base.OnLoad();
            Static = this;
        }

        protected override void OnUnload()
        {
            if (Static == this)
                Static = null;
            base.OnUnload();
        }

        public void RegisterAfterDamageHandler(int priority, Action<MyDamageInformation> handler)
        {
            var index = m_afterDamageHandlers.FindLastIndex(h => h.Key <= priority) + 1;
            m_afterDamageHandlers.Insert(index, new KeyValuePair<int, Action<MyDamageInformation>>(priority, handler));
        }

        public void RaiseAfterDamageApplied(MyEntity damagedEntity, MyDamageInformation damageInfo)
        {
            damageInfo.DamagedEntity = damagedEntity;
            foreach (var handler in m_afterDamageHandlers.ToArray())
                handler.Value(damageInfo);
        }
    }
}
