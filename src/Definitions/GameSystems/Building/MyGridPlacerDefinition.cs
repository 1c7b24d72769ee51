/*
 * Reads the grid placer's settings from its object builder. Any numeric value the builder leaves
 * unset gets a fixed default, and the three placement effect names become string hashes. Init is
 * the only place in this code that sets these properties; outside the class they are read-only.
 */
using Medieval.ObjectBuilders.Definitions;
using Medieval.ObjectBuilders.Definitions.GameSystems.Building;
using Medieval.ObjectBuilders.SessionComponents.Definitions;
using System;
using VRage.Game;
using VRage.Game.Components.Session;
using VRage.Game.Definitions;
using VRage.Utils;

namespace Medieval.Definitions.GameSystems.Building
{
    [MyDefinitionType(typeof(MyObjectBuilder_GridPlacerDefinition))]
    public class MyGridPlacerDefinition : MySessionComponentDefinition
    {
        /// <summary>
        /// Building reach limits, kept separately for creative play, survival play and pasting.
        /// </summary>
        public Single MaxBuildingDistanceCreative { get; private set; }
        public Single MaxBuildingDistanceSurvival { get; private set; }
        public Single MaxBuildingDistancePasting { get; private set; }

        public Int32 FreeModeRotationSpeed { get; private set; }
        public Single AlignedModeRotationTime { get; private set; }

        public Int32 SingleBlockDelayMs { get; private set; }

        public MyStringHash PlacementEffectAir { get; private set; }
        public MyStringHash PlacementEffectGrid { get; private set; }
        public MyStringHash PlacementEffectVoxel { get; private set; }

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);

            var ob = builder as MyObjectBuilder_GridPlacerDefinition;

            // Each ?? applies a default when the builder leaves the value null: 20 for creative
            // reach, 10 for survival and 30 for pasting.
            this.MaxBuildingDistanceCreative = ob.MaxBuildingDistanceCreative ?? 20.0f;
            this.MaxBuildingDistanceSurvival = ob.MaxBuildingDistanceSurvival ?? 10.0f;
            this.MaxBuildingDistancePasting = ob.MaxBuildingDistancePasting ?? 30.0f;

            // Defaults are a free rotation speed of 90, an aligned rotation time of 0.1 and a 200
            // ms single block delay.
            this.FreeModeRotationSpeed = ob.FreeModeRotationSpeed ?? 90;
            this.AlignedModeRotationTime = ob.AlignedModeRotationTime ?? 0.1f;

            this.SingleBlockDelayMs = ob.SingleBlockDelayMs ?? 200;

            // If PlacementEffects is missing, the null-conditional chain passes null to
            // GetOrCompute instead of throwing here.
            this.PlacementEffectAir = MyStringHash.GetOrCompute(ob?.PlacementEffects?.Air);
            this.PlacementEffectGrid = MyStringHash.GetOrCompute(ob?.PlacementEffects?.Grid);
            this.PlacementEffectVoxel = MyStringHash.GetOrCompute(ob?.PlacementEffects?.Voxel);
        }
    }
}
