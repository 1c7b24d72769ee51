/*
 * Marks an entity as a gatherable environment item tied to a position in a gatherable environment
 * module, and looks up that item's definition through the module's sector. Init builds the set of
 * event names the component can raise: the default "PlayGatherItem" plus each non-blank
 * GatherEvent from every gatherable definition. HandleItemGathered raises the definition's gather
 * event, or the default, on the entity's event bus. HasEvent checks whether a name is in that set.
 */
using System.Collections.Generic;
using System.Linq;
using Medieval.Definitions.GameSystems;
using Medieval.ObjectBuilders.Components;
using Medieval.WorldEnvironment.Modules;
using Sandbox.Game.WorldEnvironment;
using Sandbox.Game.Entities.Character;
using VRage.Components;
using VRage.Game.Components;

namespace Medieval.Entities.Components
{
    [MyComponent(typeof(MyObjectBuilder_GatherableEntityComponent))]
    [MyDependency(typeof(MyComponentEventBus))]
    public class MyGatherableEntityComponent : MyEntityComponent, IMyComponentEventProvider
    {
        public MyGatherableEnvironmentModule Module { get; set; }
        public int PositionId { get; set; }

        private readonly HashSet<string> m_pickupEvents = new HashSet<string>();
        [Automatic]
        private readonly MyComponentEventBus m_eventBus;

        public MyGatherableEntityComponent()
        {

        }

        public MyGatherableEntityComponent(MyGatherableEnvironmentModule module, int positionId)
        {
            Module = module;
            PositionId = positionId;
        }

        /// <summary>
        /// Null when no module or sector is set, or when the sector has no item definition for
        /// PositionId.
        /// </summary>
        public MyEnvironmentItemDefinition? ItemDefinition
        {
            get
            {
                if (Module?.Sector != null && Module.Sector.TryGetItemDefinition(PositionId, out MyEnvironmentItemDefinition definition))
                {
                    return definition;
                }

                return null;
            }
        }

        public override string DebugName => "Gatherable";

        public override void Init(VRage.Game.MyEntityComponentDefinition definition)
        {
            base.Init(definition);
            // Clearing first keeps a repeated Init from carrying over old names. The set drops
            // duplicates, so definitions sharing one event add it only once.
            m_pickupEvents.Clear();
            m_pickupEvents.Add("PlayGatherItem");
            foreach(var item in VRage.Game.MyDefinitionManager.GetOfType<MyGatherableDefinition>())
            {
                if (!string.IsNullOrWhiteSpace(item.GatherEvent))
                {
                    m_pickupEvents.Add(item.GatherEvent);
                }
            }
        }

        public void HandleItemGathered(MyGatherableDefinition gatherableDefinition)
        {
            // A null definition or a null GatherEvent falls back to the default name. Nothing is
            // raised when no event bus was injected.
            m_eventBus?.Invoke(gatherableDefinition?.GatherEvent ?? "PlayGatherItem", false);
        }

        public bool HasEvent(string eventName)
        {
            return m_pickupEvents.Contains(eventName);
        }
    }
}
