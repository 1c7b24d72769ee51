/*
 * Reads a digger tool's mining settings from its object builder: mined definition, yield
 * multiplier and cut radius. It also reads the fill settings (source item, fill material, radius
 * and volume) and an optional toolhead material fill.
 */
using Sandbox.Definitions.Equipment;
using ObjectBuilders.Definitions.Tools;
using System;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.Utils;

namespace Medieval.Definitions.Tools
{
    [MyDefinitionType(typeof(MyObjectBuilder_DiggerToolBehaviorDefinition))]
    public class MyDiggerToolBehaviorDefinition : MyToolBehaviorDefinition
    {
        public MyDefinitionId Mining;
        public float YieldMultiplier;
        public float CutRadius;

        public MyDefinitionId SourceItem;
        public MyStringHash FillMaterial;
        public float FillRadius;
        public uint FillVolume;

        public MyStringHash? ToolheadMaterialFill;

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);

            var toolDefinition = (MyObjectBuilder_DiggerToolBehaviorDefinition)builder;

            Mining = toolDefinition.Mining;
            YieldMultiplier = toolDefinition.YieldMultiplier ?? 1;
            // The cut radius comes from the builder's MiningRadius. Like the other unset numeric
            // values here, it defaults to 1.
            CutRadius = toolDefinition.MiningRadius ?? 1;
            SourceItem = toolDefinition.SourceItem;
            FillMaterial = MyStringHash.GetOrCompute(toolDefinition.FillMaterial);
            FillRadius = toolDefinition.FillRadius ?? 1;
            // Defaults to 64 and is clamped to at least 1, so a configured 0 becomes 1.
            FillVolume = Math.Max(toolDefinition.FillVolume ?? 64, 1u);

            // Left null unless a non-blank name is given, so an empty or whitespace-only string
            // means no toolhead fill.
            ToolheadMaterialFill = null;
            if (!string.IsNullOrWhiteSpace(toolDefinition.ToolheadMaterialFill))
            {
                ToolheadMaterialFill = MyStringHash.GetOrCompute(toolDefinition.ToolheadMaterialFill);
            }
        }
    }
}
