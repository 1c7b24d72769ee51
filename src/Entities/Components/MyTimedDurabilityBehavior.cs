/*
 * Wears down a held hand item over time. Activating the behaviour registers Tick with the update
 * system at the definition's tick interval, and deactivating removes it. Each tick outside
 * creative mode subtracts a fixed amount of durability. Once durability reaches zero or below, the
 * server removes the item from the holder's main inventory, while a client only clamps the value
 * to 0. The targeting and action overrides do nothing: starting an action always reports that use
 * started, and this behaviour accepts no secondary item or target.
 */
using System.Runtime.CompilerServices;
using Medieval.Constants;
using Medieval.Definitions.Components;
using Medieval.Entities.Components.Crafting;
using Medieval.ObjectBuilders.Definitions.Components;
using Medieval.World;
using Sandbox.Definitions.Equipment;
using Sandbox.Game;
using Sandbox.Game.Entities;
using Sandbox.Game.EntityComponents;
using Sandbox.Game.EntityComponents.Character;
using Sandbox.Game.Entities.Inventory;
using Sandbox.Game.Inventory;
using Sandbox.Game.Multiplayer;
using Sandbox.Game.World;
using Sandbox.Graphics;
using Sandbox.Graphics.GUI;
using VRage;
using VRage.Components;
using VRage.Engine;
using VRage.Game;
using VRage.Game.Entity;
using VRage.Input;
using VRage.Systems;
using VRageMath;
using Medieval.ObjectBuilders.Definitions.Equipment;

namespace Medieval.Entities.Components
{
    [MyHandItemBehavior(typeof(MyObjectBuilder_TimedDurabilityBehaviorDefinition), true)]
    public class MyTimedDurabilityBehavior : MyHandItemBehaviorBase
    {
        public MyInventoryItemComponent ItemComponent;

        private MyTimedDurabilityBehaviorDefinition m_definition;

        public override void Init(MyEntity holder, MyHandItem item, MyHandItemBehaviorDefinition definition)
        {
            base.Init(holder, item, definition);

            m_definition = definition as MyTimedDurabilityBehaviorDefinition;
            if (Definition == null)
                throw new InitializationException($"Definition {definition} is not a valid MyTimedDurabilityComponentDefinition.");

            base.Init(holder, item, definition);
        }

        public override void Activate()
        {
            base.Activate();

            // The interval is passed in whole milliseconds, so any part of a millisecond in the
            // TimeSpan is dropped.
            MyUpdateComponent.Static.AddForUpdate(Tick, (long)m_definition.TickInterval.TotalMilliseconds);
        }

        public override void Deactivate()
        {
            base.Deactivate();

            // Unregistering on deactivation stops durability loss while the item is not active.
            MyUpdateComponent.Static.RemoveFromUpdate(Tick);
        }

        public override bool SetSecondary(MyHandItem secondaryItem, MyHandItemBehaviorDefinition secondaryDefinition)
        {
            return false;
        }
        public override bool SetTarget()
        {
            return false;
        }

        /// <summary>
        /// A negative distance gives this behaviour no targeting reach.
        /// </summary>
        public override float TargetingDistance => -1f;

        public override StartActionResponse StartAction(MyHandItemActionEnum action)
        {
            return StartActionResponse.UseStarted;
        }

        public override void EndAction(MyHandItemActionEnum action)
        {
        }

        [Update(false)]
        private void Tick(long ms)
        {
            if (MySession.Static.CreativeMode)
                return;

            var item = Item;
            // Example: durability 10 and 3 damage per tick give 7, 4, 1 and then -2, so the item
            // is removed on the fourth tick.
            item.Durability -= m_definition.DamagePerTick;
            if (item.Durability <= 0)
            {
                // Only the server removes the item, which keeps removal authoritative. A client
                // just holds the value at 0 until the server's change reaches it.
                if (Sync.IsServer)
                {
                    MyInventoryBase inv = Holder.GetInventory(MyCharacterConstants.MainInventory);
                    inv?.Remove(Item);
                }
                else
                    item.Durability = 0;
            }
        }
    }
}
