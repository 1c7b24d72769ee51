using System.Collections.Generic;
using Medieval.Entities.Components;
using Medieval.WorldEnvironment.Modules;
using VRage.Game.Entity;

namespace Medieval.GameSystems
{
    public class MyEnvironmentGatheringSystem
    {
        public static MyEnvironmentGatheringSystem Static { get; } = new MyEnvironmentGatheringSystem();

        private readonly HashSet<MyGatherableEnvironmentModule> m_proxies = new HashSet<MyGatherableEnvironmentModule>();

        public void RegisterGatherableProxy(MyGatherableEnvironmentModule proxy) => m_proxies.Add(proxy);

        public void UnregisterGatherableProxy(MyGatherableEnvironmentModule proxy) => m_proxies.Remove(proxy);

        public void Gather(MyEntity gatherable, MyEntity gatherer)
        {
            if (gatherable.Components.TryGet(out MyGatherableEntityComponent component) && m_proxies.Contains(component.Module))
                component.Module.TryGatherItem(component.PositionId, gatherer);
        }
    }
}
