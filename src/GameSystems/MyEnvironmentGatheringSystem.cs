/*
 * Tracks the gatherable environment modules currently registered. On each fixed update it passes
 * the local character's position to all of them so they can refresh their interactable entities.
 * Gather sends a gather request to the module recorded on the gatherable entity's component.
 */
using System.Collections.Generic;
using Medieval.Entities.Components;
using Medieval.WorldEnvironment.Modules;
using VRage.Game.Entity;
using VRage.Session;

namespace Medieval.GameSystems
{
    // Keeps the interactable entities of the gatherable items near the local character each frame.
    [MySessionComponent(AlwaysOn = true)]
    public class MyEnvironmentGatheringSystem : MySessionComponent
    {
        /// <summary>
        /// Holds a fresh instance before any load, so Static is never null. OnLoad then points it
        /// at the loaded instance.
        /// </summary>
        public static MyEnvironmentGatheringSystem Static { get; private set; } = new MyEnvironmentGatheringSystem();

        private readonly HashSet<MyGatherableEnvironmentModule> m_proxies = new HashSet<MyGatherableEnvironmentModule>();

        public void RegisterGatherableProxy(MyGatherableEnvironmentModule proxy) => m_proxies.Add(proxy);

        public void UnregisterGatherableProxy(MyGatherableEnvironmentModule proxy) => m_proxies.Remove(proxy);

        protected override void OnLoad()
        {
            base.OnLoad();
            Static = this;
            AddFixedUpdate(UpdateInteractableEntities);
        }

        protected override void OnUnload()
        {
            RemoveFixedUpdate(UpdateInteractableEntities);
            m_proxies.Clear();
            base.OnUnload();
        }

        private void UpdateInteractableEntities()
        {
            // Nothing is updated when there is no session or no local character.
            if (MySession.Static?.LocalCharacter is { } character)
                foreach (var proxy in m_proxies)
                    proxy.UpdateInteractableEntities(character.PositionComp.GetPosition());
        }

        public void Gather(MyEntity gatherable, MyEntity gatherer)
        {
            // Nothing happens unless the entity carries a gatherable component whose module is
            // still registered here.
            if (gatherable.Components.TryGet(out MyGatherableEntityComponent component) && m_proxies.Contains(component.Module))
                component.Module.TryGatherItem(component.PositionId, gatherer);
        }
    }
}
