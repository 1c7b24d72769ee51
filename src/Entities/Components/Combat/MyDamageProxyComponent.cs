/*
 * Turns physics contacts on this entity's body into damage, and either forwards that damage to the
 * topmost parent's damage receiver or applies it to the entity itself. Each contact callback
 * computes damage with the grid damage rules and ignores attackers already counted since the last
 * apply. It sums the amounts into one pending record. A callback scheduled one frame later clears
 * the attacker set and hands the sum to DoDamage. DoDamage acts only on the server: it delegates
 * to the parent, wears down a durable inventory item, or lowers the health stat.
 */
using System.Collections.Generic;
using VRage.Components;
using VRage.Components.Block;
using VRage.Components.Interfaces;
using VRage.Components.Session;
using VRage.Engine;
using VRage.Game;
using VRage.Game.Components;
using VRage.Game.Entity;
using VRage.Game.ObjectBuilders.Definitions;
using VRage.Library.Collections;
using VRage.Network;
using VRage.Physics;
using VRage.Systems;
using VRage.Utils;
using VRage.Game.ObjectBuilders.ComponentSystem;
using Medieval.Definitions.Components;
using Medieval.ObjectBuilders.Components;
using Sandbox;
using Sandbox.Definitions.Inventory;
using VRage.Components.Physics;
using Sandbox.Engine.Physics;
using Sandbox.Game.Entities;
using Sandbox.Game.Entities.Character;
using Sandbox.Game.Entities.Entity.Stats;
using Sandbox.Game.Entities.Entity.Stats.Extensions;
using Sandbox.Game.GameSystems;
using Sandbox.Game.Gui;
using Sandbox.Game.Inventory;
using Sandbox.Game.Multiplayer;
using Sandbox.Game.EntityComponents;
using Sandbox.Game.EntityComponents.Character;
using VRageMath;

namespace Medieval.Entities.Components.Combat
{
    [StaticEventOwner]
    [MyComponent(typeof(MyObjectBuilder_DamageProxyComponent))]
    [MyDependency(typeof(MyPhysicsBody))]
    public class MyDamageProxyComponent : MyEntityComponent, IMyDamageReceiver
    {
        MyDamageProxyComponentDefinition m_definition;

        /// <summary>
        /// Attackers that have already added damage since the last apply. The set is locked on
        /// every access and cleared in ApplyAccumulatedDamage.
        /// </summary>
        private HashSet<MyEntity> m_attackerCache = new HashSet<MyEntity>();

        /// <summary>
        /// Null when nothing is pending. Non-null means an apply callback is already scheduled, so
        /// later contacts only add to Amount.
        /// </summary>
        private MyDamageInformation? m_accumulatedDamage;

        [Automatic]
        private readonly MyPhysicsBody m_physicsBody;

        public override void Init(MyEntityComponentDefinition definition)
        {
            base.Init(definition);
            m_definition = (MyDamageProxyComponentDefinition)definition;
        }
        public override void OnAddedToScene()
        {
            base.OnAddedToScene();
            // The contact handler is attached only while the component is in the scene and is
            // detached symmetrically on removal.
            m_physicsBody.ContactPointCallback += OnContactPointCallback;
        }
        public override void OnRemovedFromScene()
        {
            m_physicsBody.ContactPointCallback -= OnContactPointCallback;
            base.OnRemovedFromScene();
        }
        private void OnContactPointCallback(ref MyPhysics.MyContactPointEvent e)
        {
            // Damage is produced only when the parent entity is a block that belongs to a grid;
            // any other contact is ignored.
            MyBlockComponent myBlockComponent = base.Entity.Parent.Components.Get<MyBlockComponent>();
            if (myBlockComponent == null || myBlockComponent.GridData == null)
                return;

            DamageSettings damageSettings = m_definition.DamageSettings;
            MyDamageInformation di = default(MyDamageInformation);
            // Fills di from the contact and the definition's damage settings. A false result means
            // this contact produces no damage.
            if (!MyDestructionConstants.TryCalculateGridDamageInfo(ref e, ref damageSettings, Entity, ref di))
                return;

            lock (m_attackerCache)
            {
                // Each attacker counts once per apply window. For example, three contacts from one
                // attacker before the callback runs add only the first contact's amount.
                if (m_attackerCache.Contains(di.Attacker))
                    return;

                m_attackerCache.Add(di.Attacker);
            }

            // The pending record keeps the first contact's attacker and hit info and sums only
            // Amount. For example, attacker A for 10 plus attacker B for 5 gives one DoDamage call
            // of 15.
            if (m_accumulatedDamage != null)
            {
                MyDamageInformation value = m_accumulatedDamage.Value;
                value.Amount += di.Amount;
                m_accumulatedDamage = value;
            }
            else
            {
                m_accumulatedDamage = di;
                // Scheduled only for the first pending contact, one frame ahead, so all contacts
                // in that window are merged.
                AddScheduledCallback(ApplyAccumulatedDamage, 1);
            }
        }

        [Update(false)]
        private void ApplyAccumulatedDamage(long deltaFrames)
        {
            // Cleared before the entity check, so the attacker window resets even when the entity
            // is closing.
            lock (m_attackerCache)
                m_attackerCache.Clear();

            if (Entity == null || Entity.MarkedForClose)
                return;

            if (m_accumulatedDamage != null)
            {
                DoDamage(m_accumulatedDamage.Value);
                m_accumulatedDamage = null;
            }
        }

        public event DamageTakenDelegate DamageTaken;

        public bool DoDamage(MyDamageInformation di)
        {
            // Clients never apply damage and always report false.
            if (!Sync.IsServer)
            {
                return false;
            }

            bool damageParent = false;

            if (m_definition != null)
                damageParent = m_definition.DamageParent;

            if (damageParent)
            {
                // Forwarding happens only when a different topmost parent exists and has a
                // receiver. Otherwise the method falls through to return false without damaging
                // this entity.
                VRage.Game.Entity.MyEntity topmost = Entity.GetTopMostParent();
                if ((topmost != null) && (topmost != Entity))
                {
                    // A receiver component on the parent is preferred; the parent entity itself is
                    // used only if it implements the interface.
                    IMyDamageReceiver receiver = topmost.Get<IMyDamageReceiver>();
                    if (receiver == null)
                    {
                        receiver = topmost as IMyDamageReceiver;		
                    }

                    if (receiver != null)
                    {
                        if (di.HitInfo != null)
                        {
                            MyHitInfo hitInfo = di.HitInfo.Value;
                            // The hit position becomes the centre of the parent model's local
                            // bounding box, transformed by the parent's world matrix. The contact
                            // point itself is discarded.
                            BoundingBox localAABB = Entity.Parent.Model.BoundingBox;
                            Vector3D boxPos = localAABB.Center;
                            MatrixD worldToLocal = Entity.Parent.PositionComp.WorldMatrix;

                            hitInfo.Position = Vector3D.Transform(boxPos, worldToLocal);

                            di.HitInfo = hitInfo;
                        }

                        bool damageTaken = receiver.DoDamage(di);

                        // DamageTaken is raised only on this forwarding path and only when the
                        // parent accepted the damage.
                        if (damageTaken && DamageTaken != null)
                        {
                            DamageTaken(di);
                        }
                        return damageTaken;
                    }
                }
            }
            else
            {
                MyInventoryItemComponent itemQuality = Entity.Get<MyInventoryItemComponent>();
                if (itemQuality != null)
                {
                    MyDurableItem durableItem = itemQuality.Item as MyDurableItem;
                    if (durableItem != null)
                    { 
                        // The amount is truncated to an int. For example, durability 5 hit for 7.9
                        // loses 7 and drops to -2, which breaks the item.
                        durableItem.Durability -= (int)di.Amount;
                        if (durableItem.Durability <= 0)
                        {
                            MyDurableItemDefinition def = durableItem.GetDefinition();
                            if (itemQuality.ItemContainer != null)
                            {
                                // One broken item replaces the durable one only when a container
                                // exists and the definition names a broken item. The method
                                // returns true either way.
                                itemQuality.ItemContainer.Remove(durableItem, 1);
                                if (def != null)
                                {
                                    if (def.BrokenItem != null)
                                    {
                                        itemQuality.ItemContainer.AddItems(def.BrokenItem.Value, 1);
                                    }
                                }
                            }
                        }
                        return true;
                    }
                }

                MyEntityStatComponent stats = Entity.Get<MyEntityStatComponent>();
                if (stats != null)
                {
                    MyEntityStat healthStat = stats.GetHealth();
                    if (healthStat != null)
                    {
                        // Lowers current health by the full damage amount.
                        healthStat.SetCurrent(healthStat - di.Amount, true);
                        return true;
                    }
                }
            }
            
            return false;   
        }

        public void Kill(MyStringHash damageSource, bool sync, long attackerId = 0L)
        {
        }
    }
}
