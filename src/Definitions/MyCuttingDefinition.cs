/*
 * Turns a cutting definition's object builder into an object graph of cutting groups. Each group
 * copies its source shapes, spawn condition and spawn prefabs; the connections list then links
 * groups by name in both directions. Each group's BoostPriority becomes the highest boost of any
 * connection touching it.
 */
using System.Collections.Generic;
using System.Linq;
using VRage.Game;
using VRage.Game.Definitions;

namespace Medieval.Definitions
{
    [MyDefinitionType(typeof(MyObjectBuilder_CuttingDefinition))]
    public class MyCuttingDefinition : MyDefinitionBase
    {
        /// <summary>
        /// One directed edge to a neighbouring group, carrying the boost priority of the connection
        /// that created it.
        /// </summary>
        public struct MyCuttingGroupLink
        {
            public MyCuttingGroup Link;
            public float BoostPriority;

            public MyCuttingGroupLink(MyCuttingGroup neighborGroup, float boostPriority)
            {
                Link = neighborGroup;
                BoostPriority = boostPriority;
            }
        }

        /// <summary>
        /// A reference type, so links from neighbours point at the same group instance held in
        /// CuttingGroups.
        /// </summary>
        public class MyCuttingGroup
        {
            public string Name;
            public bool IsRoot;
            public string[] SourceBreakableShapes;
            /// <summary>
            /// Filled only by the connection pass in the outer Init; the constructor leaves it
            /// empty.
            /// </summary>
            public readonly List<MyCuttingGroupLink> NeighborGroups = new List<MyCuttingGroupLink>();
            public MyObjectBuilder_CuttingDefinition.MyCuttingPrefabSpawnCondition SpawnCondition;
            public MyCuttingGroupPrefab[] SpawnPrefabs;
            /// <summary>
            /// Starts at 0 and only rises, so a group with no connections keeps 0.
            /// </summary>
            public float BoostPriority;

            public MyCuttingGroup(MyObjectBuilder_CuttingDefinition.MyCuttingGroup ob)
            {
                Name = ob.Name;
                IsRoot = ob.IsRoot;
                SourceBreakableShapes = ob.SourceBreakableShapes;
                SpawnCondition = ob.SpawnCondition;

                // SpawnPrefabs stays null when the builder has none, so readers must check for
                // null.
                if (ob.SpawnPrefabs != null)
                {
                    SpawnPrefabs = new MyCuttingGroupPrefab[ob.SpawnPrefabs.Length];

                    for (int i = 0; i < ob.SpawnPrefabs.Length; i++)
                    {
                        SpawnPrefabs[i] = new MyCuttingGroupPrefab(){ItemId = ob.SpawnPrefabs[i].Item, Amount = ob.SpawnPrefabs[i].Amount};
                    }
                }
            }
        }

        public struct MyCuttingGroupPrefab
        {
            public MyDefinitionId ItemId;
            public int Amount;
        }

        public MyDefinitionId EntityId;
        public MyCuttingGroup[] CuttingGroups;

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            MyObjectBuilder_CuttingDefinition ob = (MyObjectBuilder_CuttingDefinition)builder;

            base.Init(ob);

            EntityId = ob.EntityId;

            // CuttingGroups also stays null when the builder lists no groups.
            if (ob.CuttingGroups != null)
            {
                CuttingGroups = new MyCuttingGroup[ob.CuttingGroups.Length];

                for (int i = 0; i < ob.CuttingGroups.Length; i++)
                {
                    CuttingGroups[i] = new MyCuttingGroup(ob.CuttingGroups[i]);
                }
            }

            // Connections are ignored entirely when there are no groups to link.
            if (CuttingGroups != null && ob.CuttingGroupsConnections != null)
            {
                foreach (var obConnection in ob.CuttingGroupsConnections)
                {
                    // Names are matched with FirstOrDefault, so with duplicate names only the
                    // first group is linked. A connection naming an unknown group is skipped.
                    var neighborGroupA = CuttingGroups.FirstOrDefault(x => x.Name == obConnection.GroupA);
                    var neighborGroupB = CuttingGroups.FirstOrDefault(x => x.Name == obConnection.GroupB);

                    if (neighborGroupA != null && neighborGroupB != null)
                    {
                        // Both sides get a link, so the graph is undirected. A connection from a
                        // group to itself adds two links to that group.
                        neighborGroupA.NeighborGroups.Add(new MyCuttingGroupLink(neighborGroupB, obConnection.BoostPriority));
                        neighborGroupB.NeighborGroups.Add(new MyCuttingGroupLink(neighborGroupA, obConnection.BoostPriority));

                        // Keeps the maximum boost over all connections: A linked to B with 2 and
                        // to C with 5 gives A 5, B 2 and C 5.
                        neighborGroupA.BoostPriority = System.Math.Max(neighborGroupA.BoostPriority,
                            obConnection.BoostPriority);
                        neighborGroupB.BoostPriority = System.Math.Max(neighborGroupB.BoostPriority,
                            obConnection.BoostPriority);
                    }
                }
            }
        }
    }
}
