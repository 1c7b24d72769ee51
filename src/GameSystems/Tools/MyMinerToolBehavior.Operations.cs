/*
 * Carries a mining cut from the local client to the server, then back out to clients through a
 * broadcast event, and carves a sphere out of voxel storage. The client sends OperationServer with
 * a position measured from the voxel map's minimum corner. DoOperationServer checks the agent, the
 * target, that both sides agree on the target, and mining permission; then DoCutOutServer cuts,
 * notifies listeners and pays out ore. A broadcast OperationCutClient makes each client repeat the
 * same cut without collecting. CutOutVoxels reads a clamped box into the shared StorageData
 * buffer, CutSphere lowers content inside it, and the box is written back only if something
 * changed.
 */
using System;
using Sandbox.Game.Entities;
using VRage.Network;
using VRage.Profiler;
using VRage.Voxels;
using VRageMath;
using VRage.Library.Collections;
using VRage.Library.Utils;
using VRage.Scene;
using VRage.Session;
using Medieval.ObjectBuilders.Definitions;
using VRage.Definitions;
using VRage.Game;
using VRage.Definitions.Inventory;
using VRage.Definitions.Physics;
using Sandbox.Definitions;
using Sandbox.Definitions.Equipment;
using Sandbox.Engine.Voxels;
using Sandbox.Engine.Voxels.Shape;
using Sandbox.Game.Entities.Character;
using Sandbox.Game.Entities.Inventory;
using Sandbox.Game.EntityComponents.Character;
using Sandbox.Game.Gui;
using Sandbox.Game.Inventory;
using VRage.Definitions.Engine;
using VRage.Game.Entity;
using VRage.Serialization;

namespace Medieval.GameSystems.Tools
{
    partial class MyMinerToolBehavior
    {
        /// <summary>
        /// Request payload from the client whose character hit a voxel; Position is in map-local
        /// space shifted so the map's minimum corner is the origin, as produced by CalculateCoords.
        /// </summary>
        [RpcSerializable]
        struct OperationServer
        {
            public EntityId Agent;
            public EntityId Target;

            public Vector3 Position;
            /// <summary>
            /// Set from whether the primary action was active; when false the server still cuts but
            /// adds nothing to the inventory.
            /// </summary>
            public bool CollectItems;

            public static OperationServer CreateCut(long agentId, long targetId, Vector3 position, bool collectItems)
            {
                return new OperationServer
                {
                    Agent = agentId,
                    Target = targetId,

                    Position = position,
                    CollectItems = collectItems,
                };
            }
        }

        /// <summary>
        /// Runs on the server. Each guard logs a warning and drops the request, so a failed check
        /// means nothing is cut and nothing is broadcast.
        /// </summary>
        [Event, Reliable, Server]
        static void DoOperationServer(OperationServer data)
        {
            var scene = MySession.Static.Scene;

            MyCharacterHandItemsComponent handItems;
            if (!scene.TryGetComponent(data.Agent, out handItems))
            {
                scene.Log.Warning($"Agent or hand items component {data.Agent} could not be found.");
                return;
            }

            MyVoxelBase target;
            if (!scene.TryGetEntity(data.Target, out target))
            {
                scene.Log.Warning($"Cannot find agent's target {data.Target}.");
                return;
            }

            // The behavior is found through the agent's hand items, so the server checks against
            // its own copy of the tool state, including its Target.
            var miner = handItems.GetBehavior<MyMinerToolBehavior>();
            if (miner == null)
            {
                scene.Log.Warning($"Cannot find miner behavior on the agent {data.Agent}.");
                return;
            }

            // The client sends the root voxel's id, so the server's target is reduced to its root
            // before comparing; a mismatch means client and server disagree on what is being
            // mined.
            var serverTarget = miner.Target.Entity;
            if (serverTarget is MyVoxelBase vb) {
                serverTarget = vb.RootVoxel;
            }
            if (serverTarget != target)
            {
                scene.Log.Warning($"Agent's target is different on the server {serverTarget} vs {target}.");
                return;
            }

            // Undoes CalculateCoords: subtracting half the map size moves the origin back to the
            // map centre, and WorldMatrix then yields the world position used for the permission
            // check.
            var cutWorldPos = Vector3D.Transform(data.Position - target.SizeInMetresHalf, target.WorldMatrix);
            if (!miner.HasMinePermissionAt(cutWorldPos))
            {
                scene.Log.Warning($"Agent {data.Agent} has no mining permission at {cutWorldPos}.");
                return;
            }

            OperationCutClient clientOp;
            if (miner.DoCutOutServer(ref data, target, out clientOp))
            {
                // Only a cut that changed at least one voxel is broadcast.
                MyMultiplayer.RaiseStaticEvent<OperationCutClient>(x => DoOperationClient, clientOp);
            }
        }

        /// <summary>
        /// Broadcast payload; Radius comes from the server's definition so every receiver cuts the
        /// same size.
        /// </summary>
        [RpcSerializable]
        struct OperationCutClient
        {
            public EntityId Target;

            public Vector3 Position;
            public float Radius;

            public static OperationCutClient Create(ref OperationServer srv, float radius)
            {
                return new OperationCutClient
                {
                    Target = srv.Target,

                    Position = srv.Position,
                    Radius = radius,
                };
            }
        }

        /// <summary>
        /// Runs on each client; a missing voxel entity is ignored. No amounts array is passed, so
        /// this path never collects ore.
        /// </summary>
        [Event, Reliable, Broadcast]
        static void DoOperationClient(OperationCutClient data)
        {
            MyVoxelBase voxels;
            if (!MySession.Static.Scene.TryGetEntity(data.Target, out voxels))
                return;

            CutOutVoxels(voxels, data.Position, data.Radius, null, false);
        }

        /// <summary>
        /// Per-material running totals of removed content, indexed by the material byte (256
        /// slots). Remainders smaller than a mining entry's Volume stay here between cuts and count
        /// toward the next payout.
        /// </summary>
        readonly int[] m_cutAmounts = new int[byte.MaxValue + 1];

        bool DoCutOutServer(ref OperationServer data, MyVoxelBase target, out OperationCutClient clientOp)
        {
            if (!CutOutVoxels(target, data.Position, Definition.MiningRadius, m_cutAmounts, data.CollectItems))
            {
                clientOp = default(OperationCutClient);
                return false;
            }

            // Same local-to-world conversion as in DoOperationServer, so listeners are told about
            // a sphere of MiningRadius centred on the cut.
            var localUpdatePos = data.Position - (target.SizeInMetresHalf);
            var upd = Vector3D.Transform(localUpdatePos, target.WorldMatrix);
            MyVoxelManipulator.NotifyVoxelChanged(MyStorageDataTypeFlags.Content, target,
                new MyShapeSphere(upd, Definition.MiningRadius));

            // Check and reward players with ore
            if (data.CollectItems)
            {
                // Only the first MaterialCount slots are scanned for a payout.
                var numOreTypes = MyVoxelMaterialDefinition.MaterialCount;
                for (var o = 0; o < numOreTypes; ++o)
                {
                    if (m_cutAmounts[o] > 0)
                    {
                        CollectAmount(o, ref m_cutAmounts[o]);
                    }
                }
            }

            clientOp = OperationCutClient.Create(ref data, Definition.MiningRadius);
            return true;
        }

        /// <summary>
        /// Turns accumulated content into whole units of Volume and leaves the remainder in place.
        /// Example: amount 700 with Volume 255 gives 2 units and leaves 190; an item listed with
        /// count 3 is added 6 times. A material with no mining entry keeps accumulating untouched.
        /// </summary>
        private void CollectAmount(int voxelMaterial, ref int amount)
        {
            if (m_oreMiningDefinition.MiningEntries.TryGetValue(voxelMaterial, out var miningEntry))
            {
                int volume = amount / miningEntry.Volume;
                amount = amount % miningEntry.Volume;
                foreach (var tuple in miningEntry.MinedItems)
                {
                    int sum = tuple.Value * volume;
                    m_holdersInventory.AddOrSpawnItem(tuple.Key, sum);
                }
            }
        }

        /// <summary>
        /// One buffer shared by CutOutVoxels and GetVoxelMaterial; each use resizes it before
        /// reading, so its contents hold only until the next call.
        /// </summary>
        static readonly MyStorageData StorageData = new MyStorageData();

        static bool CutOutVoxels(MyVoxelBase target, Vector3 localPos, float radius, int[] amounts, bool collectItems)
        {
            ProfilerShort.Begin("Miner::Cut");

            // The box spans the sphere plus one voxel on each side, and each corner is then
            // clamped into 0..Size-1. Example: localPos.X 10.5 and radius 2 give X from 7 to 13,
            // seven voxels.
            Vector3I minVoxel = new Vector3I(localPos - radius - 1.0f);
            Vector3I maxVoxel = new Vector3I(localPos + radius + 1.0f);

            Vector3I storageSizeM1 = target.Storage.Size - 1;
            Vector3I.Clamp(ref minVoxel, ref Vector3I.Zero, ref storageSizeM1, out minVoxel);
            Vector3I.Clamp(ref maxVoxel, ref Vector3I.Zero, ref storageSizeM1, out maxVoxel);

            StorageData.Resize(minVoxel, maxVoxel);
            MyVoxelRequestFlags options = MyVoxelRequestFlags.ConsiderContent;
            // Content and material are read together at LOD 0 because CutSphere needs the material
            // of every voxel whose content drops.
            target.Storage.ReadRange(StorageData, MyStorageDataTypeFlags.ContentAndMaterial, 0, ref minVoxel,
                ref maxVoxel, ref options);

            // The centre is moved into buffer coordinates, whose origin is minVoxel.
            bool modified = CutSphere(StorageData, localPos - minVoxel, radius, amounts, collectItems);
            if (modified)
            {
                // Storage is written only when CutSphere lowered some voxel, so a cut into empty
                // space does no write.
                target.Storage.WriteRange(StorageData, MyStorageDataTypeFlags.ContentAndMaterial, ref minVoxel,
                    ref maxVoxel);
            }

            ProfilerShort.End();

            return modified;
        }

        // returns 'true' if at least one voxel was changed
        static bool CutSphere(MyStorageData data, Vector3 localCenter, float radius, int[] amounts, bool collectItems)
        {
            // p is the offset from the sphere centre to the current voxel; it starts at the
            // buffer's first voxel, steps by one along X, and X and Y are reset from static_p at
            // the end of each row and slice.
            var p = -localCenter;
            var static_p = p;
            // Voxels at distance radius+1 or more are skipped; those closer than radius-1 are
            // emptied outright.
            float minDistSq = (radius + 1f) * (radius + 1f);

            float fullContentDistSq = (radius - 1f) * (radius - 1f);
            // For a tiny radius nothing is emptied outright, because no squared distance is below
            // zero.
            if (radius < 0.5)
                fullContentDistSq = 0;

            // Counts voxels in loop order, X fastest, and serves as the buffer index.
            int linearIdx = 0;
            bool modified = false;

            Vector3I voxelCoord;
            Vector3I size3D = data.Size3D;
            for (voxelCoord.Z = 0; voxelCoord.Z < size3D.Z; voxelCoord.Z++)
            {
                for (voxelCoord.Y = 0; voxelCoord.Y < size3D.Y; voxelCoord.Y++)
                {
                    for (voxelCoord.X = 0; voxelCoord.X < size3D.X; voxelCoord.X++)
                    {
                        float distSq = p.LengthSquared();
                        if (distSq < minDistSq)
                        {
                            byte oldContent = data.Content(linearIdx);
                            byte content = 0;
                            if (distSq < fullContentDistSq)
                            {
                                content = 0;
                            }
                            else
                            {
                                // In the shell between the two bounds, distToVoxelCenter runs from
                                // about -1 to 1 and maps linearly onto 0..255. Example: radius 2
                                // and distance 2.5 give 0.5 and content 191.
                                float distToVoxelCenter = (float)Math.Sqrt(distSq) - radius;
                                content = (byte)((distToVoxelCenter + 1f) * 127.5f);
                                // A cut must not add material: when the ramp value is not below
                                // the old content, the old content is scaled by the distance
                                // instead, so old 150 at 0.5 becomes 75.
                                if (content >= oldContent)
                                    content = (byte)(oldContent * distToVoxelCenter);
                            }

                            // Only a real decrease sets modified and feeds amounts.
                            if (content < oldContent)
                            {
                                modified = true;

                                // compute mined amounts
                                if (amounts != null && collectItems)
                                {
                                    // Adds the removed content to the slot of this voxel's
                                    // material; CollectAmount later pays these totals out.
                                    amounts[data.Material(linearIdx)] = amounts[data.Material(linearIdx)] +
                                                                        (oldContent - content);
                                }

                                data.Content(linearIdx, content);
                            }
                        }

                        linearIdx++;
                        p.X += 1f;
                    }

                    p.X = static_p.X;
                    p.Y += 1f;
                }

                p.Y = static_p.Y;
                p.Z += 1f;
            }

            return modified;
        }
    }
}
