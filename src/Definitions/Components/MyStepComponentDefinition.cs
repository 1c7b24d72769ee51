/*
 * Turns the step settings into lookup tables for footstep handling. Step bone names map to a
 * postfix, and some bones are marked as left feet. Voxel material indices and physical material
 * subtypes each map to a table from movement modifier to event name. Voxel material names map to a
 * pair of left and right footprint decals. Material entries that can't be resolved are logged and
 * skipped, not thrown. The thresholds and the footprint cap get defaults when absent.
 */
using System;
using Medieval.ObjectBuilders.Definitions.Components;
using Sandbox.Definitions.Components;
using System.Collections.Generic;
using System.Linq;
using VRage.Audio;
using VRage.Components;
using VRage.Definitions;
using VRage.Definitions.Components;
using VRage.Definitions.Engine;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.Logging;
using VRage.ObjectBuilders.Definitions;
using VRage.Utils;
using VRageMath;

namespace Medieval.Definitions.Components
{
    [MyDefinitionType(typeof(MyObjectBuilder_StepComponentDefinition))]
    [MyDependency(typeof(MyVoxelMaterialDefinition), Recursive = true)]
    [MyDependency(typeof(MyPhysicalMaterialDefinition), Recursive = true)]
    [MyDependency(typeof(MyEntityFXComponentDefinition), Recursive = true)]
    public class MyStepComponentDefinition : MyEntityComponentDefinition
    {
        private Dictionary<string, string> m_stepBones = new Dictionary<string, string>();
        private HashSet<string> m_leftFeetBones = new HashSet<string>();
        public IReadOnlyDictionary<string, string> StepBones => m_stepBones;

        /// <summary>
        /// Keyed by the voxel material's byte index; each value is a movement-modifier-to-event
        /// table.
        /// </summary>
        public Dictionary<byte, Dictionary<MyCharacterMovementModifier, string>> VoxelMaterialToEffect = new Dictionary<byte, Dictionary<MyCharacterMovementModifier, string>>();
        /// <summary>
        /// Keyed by the physical material's subtype id.
        /// </summary>
        public Dictionary<MyStringHash, Dictionary<MyCharacterMovementModifier, string>> PhysicsMaterialToEffect = new Dictionary<MyStringHash, Dictionary<MyCharacterMovementModifier, string>>();

        public float LowerStepThreshold;

        public float HigherStepThreshold;

        public uint MaxFootprintsCount { get; private set; }
        private Dictionary<MyStringHash, Tuple<MyStringHash, MyStringHash>> m_footprintsMapping = new Dictionary<MyStringHash, Tuple<MyStringHash, MyStringHash>>(MyStringHash.Comparer);
        /// <summary>
        /// The tuple holds the left-foot decal first and the right-foot decal second.
        /// </summary>
        public IReadOnlyDictionary<MyStringHash, Tuple<MyStringHash, MyStringHash>> FootprintsMapping => m_footprintsMapping;

        public string StepSoundCue;

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);

            var ob = builder as MyObjectBuilder_StepComponentDefinition;

            VoxelMaterialToEffect.Clear();
            PhysicsMaterialToEffect.Clear();

            m_stepBones.Clear();
            foreach (var boneName in ob.StepBones)
            {
                // Set through the indexer, so a repeated bone name keeps the last postfix given.
                m_stepBones[boneName.Name] = boneName.Postfix;
                if (boneName.IsLeftFoot)
                {
                    m_leftFeetBones.Add(boneName.Name);
                }
            }
            foreach (var mToEffect in ob.MaterialToEffects)
            {
                // An entry is skipped only when it has no effects, or when both material lists are
                // missing.
                if (mToEffect.StepEffects == null || (mToEffect.VoxelMaterial == null && mToEffect.PhysicalMaterials == null))
                {
                    MyDefinitionBase.Log.Error("Character step component definition {0} has no step effects or materials defined.", ob.Id);
                    continue;
                }

                // One table is built for each entry and shared by every material in that entry, so
                // a change to one material's table shows in all of them.
                var stateToEffect = new Dictionary<MyCharacterMovementModifier, string>(mToEffect.StepEffects.Length);

                foreach (var e in mToEffect.StepEffects)
                {
                    MyCharacterMovementModifier modifier;
                    // A name that is not a movement modifier is logged and dropped, and the rest
                    // of the entry is still used.
                    if (!System.Enum.TryParse(e.CharacterMovementState, out modifier))
                    {
                        MyDefinitionBase.Log.Error("Character step component definition {0}: Unable to match definition string to movement modifier. It will be ignored.", ob.Id);
                        continue;
                    }

                    // Add throws if the same modifier appears twice in one entry.
                    stateToEffect.Add(modifier, e.EventName);
                }

                if (mToEffect.VoxelMaterial != null)
                {
                    foreach (var entry in mToEffect.VoxelMaterial)
                    {
                        MyVoxelMaterialDefinition voxelMaterialDef = MyDefinitionManager.Get<MyVoxelMaterialDefinition>(entry, false);
                        // Index 255 is treated the same as a missing material.
                        if (voxelMaterialDef == null || voxelMaterialDef.Index == 255)
                        {
                            MyDefinitionBase.Log.Error($"Character step component definition {ob.Id}: Cannot find voxel material '{entry}'.");
                            continue;
                        }

                        // Add throws if two entries name the same voxel material, and it also
                        // throws when two different materials share one index.
                        VoxelMaterialToEffect.Add(voxelMaterialDef.Index, stateToEffect);
                    }
                }

                if (mToEffect.PhysicalMaterials != null)
                {
                    foreach (var entry in mToEffect.PhysicalMaterials)
                    {
                        MyPhysicalMaterialDefinition physicsMaterialDef = MyDefinitionManager.Get<MyPhysicalMaterialDefinition>(entry, false);
                        if (physicsMaterialDef == null)
                        {
                            MyDefinitionBase.Log.Error($"Character step component definition {ob.Id}: Cannot find physical material '{entry}'.");
                            continue;
                        }

                        // Keyed by subtype id only. A repeated subtype across entries throws.
                        PhysicsMaterialToEffect.Add(physicsMaterialDef.Id.SubtypeId, stateToEffect);
                    }
                }

            }

            LowerStepThreshold = ob.LowerStepThreshold ?? 0;
            HigherStepThreshold = ob.HigherStepThreshold ?? 0;

            m_footprintsMapping.Clear();
            if (ob.FootprintsMapping != null)
            {
                foreach (var vMaterialMapping in ob.FootprintsMapping)
                {
                    // Names are hashed with GetOrCompute. A repeated voxel material name throws on
                    // Add.
                    m_footprintsMapping.Add(MyStringHash.GetOrCompute(vMaterialMapping.VoxelMaterial), new Tuple<MyStringHash, MyStringHash>(
                        MyStringHash.GetOrCompute(vMaterialMapping.LeftFootDecal),
                        MyStringHash.GetOrCompute(vMaterialMapping.RightFootDecal)));
                }
            }

            // The cap defaults to 20 footprints.
            MaxFootprintsCount = 20;
            if (ob.MaxFootprintsCount.HasValue)
                MaxFootprintsCount = ob.MaxFootprintsCount.Value;
        }

        /// <summary>
        /// Returns true only for bones flagged as left feet in the builder. Unknown names give
        /// false.
        /// </summary>
        public bool IsLeftFoot(string boneName) => m_leftFeetBones.Contains(boneName);
    }
}
