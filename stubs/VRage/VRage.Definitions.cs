// Stand-in for the engine's VRage.Definitions: the voxel material definition (indexed in load order) and its builder, model dummy specs, the physical model definition (model, from its builder, and material).
using VRage.Game;
using VRage.Game.Definitions;

namespace VRage.Definitions
{
    [MyDefinitionType(typeof(MyObjectBuilder_VoxelMaterialDefinition))]
    public class MyVoxelMaterialDefinition : MyDefinitionBase
    {
        private static MyVoxelMaterialDefinition[] m_byIndex;
        private static MyDefinitionSet m_indexedSet;
        private static int m_indexedCount;
        private static byte[] m_damagedMaterialMap;
        private byte m_index;

        // A material's index is its place among the loaded voxel materials (the first loaded is 0).
        public byte Index { get { _ = ByIndex; return m_index; } }

        public static int MaterialCount => ByIndex.Length;

        public static byte[] DamagedMaterialMap
        {
            get
            {
                if (m_damagedMaterialMap == null)
                {
                    m_damagedMaterialMap = new byte[256];
                    for (int i = 0; i < m_damagedMaterialMap.Length; i++)
                        m_damagedMaterialMap[i] = byte.MaxValue;
                }
                return m_damagedMaterialMap;
            }
        }

        private static MyVoxelMaterialDefinition[] ByIndex
        {
            get
            {
                if (m_byIndex == null || m_indexedSet != MyDefinitionManager.Definitions || m_indexedCount != m_indexedSet.Definitions.Count)
                {
                    m_indexedSet = MyDefinitionManager.Definitions;
                    m_indexedCount = m_indexedSet.Definitions.Count;
                    m_byIndex = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Take(MyDefinitionManager.GetOfType<MyVoxelMaterialDefinition>(), 255));
                    for (int i = 0; i < m_byIndex.Length; i++)
                        m_byIndex[i].m_index = (byte)i;
                }
                return m_byIndex;
            }
        }

        public static MyVoxelMaterialDefinition Get(byte index) => index < ByIndex.Length ? ByIndex[index] : null;
    }

    // A model dummy named "Dummy", or "Subpart/Dummy" for a dummy on a named subpart.
    public struct MyDummySpec
    {
        public readonly string SubpartName;
        public readonly string Name;

        public MyDummySpec(string spec)
        {
            var slash = spec?.LastIndexOf('/') ?? -1;
            SubpartName = slash < 0 ? null : spec.Substring(0, slash);
            Name = slash < 0 ? spec : spec.Substring(slash + 1);
        }
    }

    [MyDefinitionType(typeof(VRage.ObjectBuilders.Definitions.MyObjectBuilder_PhysicalModelDefinition))]
    public class MyPhysicalModelDefinition : MyVisualDefinitionBase
    {
        public string Model;
        public VRage.Definitions.Engine.MyPhysicalMaterialDefinition PhysicalMaterial;

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);
            Model = (builder as VRage.ObjectBuilders.Definitions.MyObjectBuilder_PhysicalModelDefinition)?.Model;
        }
    }
}
