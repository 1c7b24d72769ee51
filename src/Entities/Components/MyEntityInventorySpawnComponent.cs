/*
 * Empties an entity's inventories into a newly created container entity and drops that container
 * next to the entity. On the server this runs when one of the definition's activation events fires
 * on the entity's event bus. If the session is not ready, the spawn waits for the session's
 * OnReady event; if the component has no scene yet, a flag makes OnAddedToScene retry it. Items
 * from each allowed inventory are moved and optional loot is added. The container is then placed
 * above the entity or at its model centre, given the entity's owner, activated and pushed upward,
 * and the source entity may then be closed.
 */
using Sandbox.Definitions.Components;
using Sandbox.Engine.Physics;
using Sandbox.Game;
using Sandbox.Game.Inventory;
using Sandbox.Game.Multiplayer;
using Sandbox.Game.Players;
using Sandbox.Game.World;
using System;
using VRage;
using VRage.Components;
using VRage.Components.Physics;
using VRage.Definitions.Inventory;
using VRage.Entities;
using VRage.Entities.Gravity;
using VRage.Game;
using VRage.Game.Components;
using VRage.Game.Entity;
using VRage.Game.Entity.EntityComponents;
using VRage.Game.Models;
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.Physics;
using VRage.Scene;
using VRage.Utils;
using VRageMath;

namespace Medieval.Entities.Components
{
    [MyComponent(typeof(MyObjectBuilder_InventorySpawnComponent))]
    [MyDependency(typeof(MyComponentEventBus), Critical = true)]
    [MyDependency(typeof(Medieval.Entities.Components.Blocks.MyBuildableBlockComponent))]
    public class MyEntityInventorySpawnComponent : MyEntityComponent
    {
        /// <summary>
        /// Filled by the component system; the null-conditional calls below register nothing when
        /// it is absent.
        /// </summary>
        [Automatic]
        private readonly MyComponentEventBus m_eventBus;
        /// <summary>
        /// Null when Init receives a definition of another type; the container callbacks then
        /// register no listeners.
        /// </summary>
        MyEntityInventorySpawnComponentDefinition m_definition;
        /// <summary>
        /// Set when a spawn is requested before the component has a scene; OnAddedToScene clears it
        /// and retries once.
        /// </summary>
        private bool m_spawnOnAddition = false;

        public override string DebugName => "Inventory Spawn Component";

        public override void Init(MyEntityComponentDefinition definition)
        {
            base.Init(definition);
            m_definition = definition as MyEntityInventorySpawnComponentDefinition;
        }

        public override void OnAddedToContainer()
        {
            base.OnAddedToContainer();
            if (m_definition == null)
                return;

            // Listeners are registered only on the server, so event-driven spawning never runs on
            // clients.
            if (!Sync.IsServer)
                return;

            foreach (string item in m_definition.ActivationEvents)
            {
                m_eventBus?.AddListener(item, HandleActivationEvent);
            }
        }

        public override void OnBeforeRemovedFromContainer()
        {
            base.OnBeforeRemovedFromContainer();
            if (m_definition == null)
                return;

            if (!Sync.IsServer)
                return;

            // Uses the same definition and server checks as OnAddedToContainer, so each removal
            // matches an earlier add.
            foreach (string item in m_definition.ActivationEvents)
            {
                m_eventBus?.RemoveListener(item, HandleActivationEvent);
            }
        }

        public override void OnAddedToScene()
        {
            base.OnAddedToScene();
            if (m_spawnOnAddition)
            {
                m_spawnOnAddition = false;
                SpawnInventoryContainer();
            }
        }

        public override bool IsSerialized => true;

        public bool SpawnInventoryContainer(bool spawnAboveEntity = true)
        {
            // Before the session is ready the spawn subscribes to OnReady and reports false; with
            // no session at all nothing is scheduled.
            if (MySession.Static == null || !MySession.Static.Ready)
            {
                if (MySession.Static != null)
                    MySession.Static.OnReady += SpawnInventoryOnSessionReady;
                return false;
            }

            if (Scene == null)
            {
                m_spawnOnAddition = true;
                return false;
            }

            MyContainerDefinition containerDef = null;
            // An unknown container definition abandons the spawn and leaves the source entity
            // untouched.
            if (!MyDefinitionManager.TryGet(m_definition.ContainerDefinition, out containerDef))
                return false;

            MyEntity containerEntity = Scene.CreateEntity(containerDef.Id);
            if (containerEntity == null)
                return false;

            MyInventory myInventory = containerEntity.Get<MyInventory>();
            // Only inventories the definition allows are emptied; each item list is copied first
            // so the loop does not enumerate the collection that Transfer changes.
            foreach (MyInventory inv in Entity.Components.GetComponents<MyInventory>())
            {
                if (m_definition.AllowsInventory(inv.DefinitionId))
                {
                    foreach (var item in new System.Collections.Generic.List<MyInventoryItem>(inv.Items))
                    {
                        MyInventory.Transfer(inv, myInventory, item);
                    }
                }
            }

            // Loot is generated on top of any transferred items.
            if(m_definition.LootId != null)
            {
                var lootable = MyDefinitionManager.Get<MyLootTableDefinition>(m_definition.LootId.Value);
                if (lootable != null)
                    myInventory.GenerateContent(lootable, null);
            }

            // An empty container is not placed; the source is still closed when DestroyEntity is
            // set.
            if (myInventory.ItemCount == 0)
            {
                if (m_definition.DestroyEntity)
                    Entity.Close();
                return false;
            }

            MyEntity entity = Entity;
            MatrixD worldMatrix = entity.WorldMatrix;
            if (spawnAboveEntity)
            {
                // Up is the opposite of natural gravity at the entity, or world up where there is
                // none; it is normalized so the steps below are in world units.
                var g = -MyGravityProviderSystem.CalculateNaturalGravityInPoint(Entity.PositionComp.GetPosition());
                if (g == Vector3.Zero)
                    g = Vector3.Up;
                g.Normalize();

                var side = Vector3.CalculatePerpendicularVector(g);

                var worldPosition = worldMatrix.Translation;
                BoundingBoxD boundingBox = Entity.PositionComp.WorldAABB;
                // Tries up to 20 points stepping 0.1 up and 0.1 sideways each time, testing a cube
                // 0.5 wide against the entity's world bounds. Example: if the bounds reach 0.3
                // above the origin and gravity points straight down, step 6 is the first whose
                // bottom face (0.35) clears, and the container is placed 0.25 higher again.
                for (int i = 0; i < 20; i++)
                {
                    var tryPosition = worldPosition + 0.1f * i * g + 0.1f * i * side;
                    BoundingBoxD item = new BoundingBoxD(tryPosition - 0.25f * Vector3D.One, tryPosition + 0.25f * Vector3D.One);
                    if (!item.Intersects(ref boundingBox))
                    {
                        worldMatrix.Translation = tryPosition + 0.25f * g;
                        break;
                    }
                }

                // No clear point was found, so the container goes one unit up and one unit
                // sideways.
                if (worldMatrix.Translation == worldPosition)
                {
                    worldMatrix.Translation += g + side;
                }
            }
            else
            {
                // Without placement above, the container sits at the world-space centre of the
                // model's box, or at the entity origin when there is no model.
                var model = Entity.ModelComp.Model;
                if(model != null)
                {
                    var center = Vector3.Transform(model.BoundingBox.Center, worldMatrix);
                    worldMatrix.Translation = center;
                }
            }

            // The container takes the source's owner component value, otherwise the identity tied
            // to the source entity; if neither exists it keeps its own.
            MyEntityOwnershipComponent ownshipComp = containerEntity.Components.Get<MyEntityOwnershipComponent>();
            if (ownshipComp != null)
            {
                MyEntityOwnershipComponent ownerShip = Entity.Components.Get<MyEntityOwnershipComponent>();
                if (ownerShip != null)
                {
                    ownshipComp.OwnerId = ownerShip.OwnerId;
                }
                else
                {
                    MyIdentity identityFromEntity = MyIdentities.Static.GetIdentityFromEntity(Entity);
                    if (identityFromEntity != null)
                    {
                        ownshipComp.OwnerId = identityFromEntity.Id;
                    }
                }
            }

            containerEntity.PositionComp.SetWorldMatrix(worldMatrix);
            Scene.ActivateEntity(containerEntity);

            // Gravity is sampled again at the final spot and defaults to world down.
            var g2 = MyGravityProviderSystem.CalculateNaturalGravityInPoint(worldMatrix.Translation);
            if (g2 == Vector3.Zero)
                g2 = Vector3.Down;
            g2.Normalize();
            // Only character-style physics gets the 0.5 push against gravity (as both velocity and
            // impulse) with no spin, and its body is put on collision layer 30.
            if (containerEntity.Physics is MyCharacterPhysics phys)
            {
                phys.LinearVelocity = -g2 * 0.5f;
                phys.AngularVelocity = Vector3.Zero;
                phys.AddForce(MyPhysicsForceType.APPLY_WORLD_IMPULSE_AND_WORLD_ANGULAR_IMPULSE, impulse: -g2 * 0.5f);
                phys.GetRigidBody().SetCollisionFilterInfo(30);
                phys.GetRigidBody().Layer = 30;
            }

            if (m_definition.DestroyEntity)
                Entity.Close();
            return true;
        }

        private void HandleActivationEvent(string obj)
        {
            SpawnInventoryContainer(true);
        }

        /// <summary>
        /// Unsubscribes before spawning so that each subscription triggers a single spawn.
        /// </summary>
        private void SpawnInventoryOnSessionReady()
        {
            MySession.Static.OnReady -= SpawnInventoryOnSessionReady;
            SpawnInventoryContainer(true);
        }
    }
}
