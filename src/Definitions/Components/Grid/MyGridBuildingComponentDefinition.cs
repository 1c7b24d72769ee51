/*
 * Holds grid building settings read from a definition builder, replacing each unset builder value
 * with a fixed default. The constructor sets voxel placement presets, but Init overwrites every
 * field it reads. After Init, the voxel placement is therefore the builder's settings or a fresh
 * default PlacementSettings, not the constructor's presets.
 */
using Medieval.ObjectBuilders.Definitions.Block;
using Medieval.ObjectBuilders.Definitions.Components.Grid;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.ObjectBuilders.Definitions.Grid;
using VRage.Utils;

namespace Medieval.Definitions.Components.Grid
{
    /// <summary>
    /// Baseline grid building component definition.
    /// </summary>
    [MyDefinitionType(typeof(MyObjectBuilder_GridBuildingComponentDefinition))]
    public class MyGridBuildingComponentDefinition : MyEntityComponentDefinition
    {
        public MyRotationMode Rotation;
        public MyStringHash ConstructionParticleEffect { get; private set; }
        public PlacementSettings VoxelPlacement;
        /// <summary>
        /// Filled from the builder's MergeWhenDynamic value and false when that value is unset.
        /// </summary>
        public bool MergeWithDynamic;
        public bool ShouldSnap = true;
        public bool CreatesLCS;

        public MyGridBuildingComponentDefinition()
        {
            // These presets hold only until Init runs, because Init assigns VoxelPlacement
            // unconditionally.
            VoxelPlacement = new PlacementSettings
            {
                StaticMode = new BlockVoxelSubmersion(
                    float.NegativeInfinity,
                    float.PositiveInfinity,
                    false, false, true
                ),
                DynamicMode = new BlockVoxelSubmersion(0f, 0.15f, false, true, true)
            };
        }

        /// <inheritdoc />
        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);
            var ob = builder as MyObjectBuilder_GridBuildingComponentDefinition;

            Rotation = ob.Rotation ?? MyRotationMode.Full;
            MergeWithDynamic = ob.MergeWhenDynamic ?? false;
            // An unset builder value gives true here, even though the field starts as false before
            // Init.
            CreatesLCS = ob.CreatesLCS ?? true;
            ShouldSnap = ob.ShouldSnap ?? true;
            VoxelPlacement = ob.VoxelPlacement ?? new PlacementSettings();

            // This is reset to the null-or-empty hash first, so a blank or whitespace-only builder
            // value gives no effect name rather than a hash of whitespace.
            ConstructionParticleEffect = MyStringHash.NullOrEmpty;
            if (!string.IsNullOrWhiteSpace(ob.ConstructionParticleEffect))
                ConstructionParticleEffect = MyStringHash.GetOrCompute(ob.ConstructionParticleEffect);
        }
    }
}
