/*
 * Builds a lookup from voxel material to seed for a seed bag and answers which seed to plant on a
 * given material. A single growable id, when set, is mapped to the Default voxel material and to
 * every listed supported material. Explicit voxel/seed pairs are applied afterwards and override
 * those mappings. TryGetSeed checks the exact material first, then falls back to the Default
 * mapping for materials the caller marks as plantable.
 */
using System.Collections.Generic;
using ObjectBuilders.Definitions.Inventory;
using ObjectBuilders.Definitions.Tools;
using Sandbox.Definitions.Inventory;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.Library.Collections;
using VRage.Utils;

namespace Medieval.Definitions.Tools;

[MyDefinitionType(typeof(MyObjectBuilder_SeedBagHandItemDefinition))]
public class MySeedBagHandItemDefinition : MyHandItemDefinition
{
    /// <summary>
    /// The key for the fallback seed: Init stores the growable id under it, and TryGetSeed reads it
    /// for plantable materials that lack their own mapping.
    /// </summary>
    private static readonly MyDefinitionId DefaultVoxelMaterial = new MyDefinitionId(typeof(MyObjectBuilder_VoxelMaterialDefinition), MyStringHash.GetOrCompute("Default"));

    private Dictionary<MyDefinitionId, MyDefinitionId> m_voxelToSeedMapping = new Dictionary<MyDefinitionId, MyDefinitionId>();

    public IReadOnlyDictionary<MyDefinitionId, MyDefinitionId> VoxelToSeedMapping => m_voxelToSeedMapping;
    /// <summary>
    /// These are only the mapping's keys, and they include the Default material whenever a growable
    /// id was set.
    /// </summary>
    public IReadOnlyCollection<MyDefinitionId> SupportedVoxels => m_voxelToSeedMapping.Keys;

    protected override void Init(MyObjectBuilder_DefinitionBase builder)
    {
        base.Init(builder);

        var definition = builder as MyObjectBuilder_SeedBagHandItemDefinition;
        m_voxelToSeedMapping.Clear();

        if (definition.GrowableDefinitionId.HasValue)
        {
            m_voxelToSeedMapping[DefaultVoxelMaterial] = definition.GrowableDefinitionId.Value;

            if (definition.SupportedVoxelMaterials != null)
            {
                foreach (var id in definition.SupportedVoxelMaterials)
                {
                    m_voxelToSeedMapping[id] = definition.GrowableDefinitionId.Value;
                }
            }
        }

        // Runs after the growable mapping, so a pair for an already-mapped material replaces it.
        // For example, Grass→X from the growable id becomes Grass→Y if Seeds pairs Grass with Y.
        if (definition.Seeds != null)
        {
            foreach (var pair in definition.Seeds)
            {
                m_voxelToSeedMapping[pair.Voxel] = pair.Seed;
            }
        }
    }

    /// <summary>
    /// plantableMaterials is read only when the exact lookup misses. With only Default→X mapped, a
    /// material whose subtype is plantable returns X. Any other material returns false, with seedId
    /// left at its default.
    /// </summary>
    public bool TryGetSeed(MyDefinitionId voxelMaterial, HashSet<MyStringHash> plantableMaterials, out MyDefinitionId seedId)
    {
        if (m_voxelToSeedMapping.TryGetValue(voxelMaterial, out seedId))
            return true;

        if (plantableMaterials.Contains(voxelMaterial.SubtypeId) &&
            m_voxelToSeedMapping.TryGetValue(DefaultVoxelMaterial, out seedId))
            return true;

        return false;
    }
}
