/*
 * Reads three settings from a prospecting tool's object builder. They are an optional waypoint
 * definition, the set of voxel materials the tool handles, and its maximum search distance.
 */
using System.Collections.Generic;
using Medieval.ObjectBuilders.Definitions.Tools;
using VRage.Game;
using VRage.Game.Definitions;
using Sandbox.Definitions.Equipment;

namespace Medieval.Definitions.Tools
{
    [MyDefinitionType(typeof(MyObjectBuilder_ProspectingToolBehaviorDefinition))]
    public class MyProspectingToolBehaviorDefinition : MyToolBehaviorDefinition
    {
        /// <summary>
        /// A set, so a material listed twice in the builder is stored once.
        /// </summary>
        private HashSet<MyDefinitionId> m_supportedVoxelMaterials = new HashSet<MyDefinitionId>();

        public MyDefinitionId? WaypointDefinition { get; private set; }
        public IReadOnlyCollection<MyDefinitionId> SupportedVoxelMaterials => m_supportedVoxelMaterials;
        public float MaxSearchDistance { get; private set; }

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);

            var prospectingToolBehaviorDefinition = (MyObjectBuilder_ProspectingToolBehaviorDefinition)builder;
            // WaypointDefinition is assigned only when the builder has a value. Otherwise it keeps
            // what it already held, which is null on a new definition.
            if (prospectingToolBehaviorDefinition.WaypointDefinition.HasValue)
            {
                WaypointDefinition = prospectingToolBehaviorDefinition.WaypointDefinition.Value;
            }
            // A null material list adds nothing.
            if (prospectingToolBehaviorDefinition.SupportedVoxelMaterials != null)
            {
                foreach (var id in prospectingToolBehaviorDefinition.SupportedVoxelMaterials)
                {
                    m_supportedVoxelMaterials.Add(id);
                }
            }
            // Copied as given, with no default or clamp.
            MaxSearchDistance = prospectingToolBehaviorDefinition.MaxSearchDistance;
        }
    }
}
