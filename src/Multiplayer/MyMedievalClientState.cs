/*
 * Writes and reads the client's interaction context for multiplayer replication. The writer packs
 * a 3-bit context kind, followed by the interacted entity's 64-bit id only when an inventory
 * screen reports one. The reader unpacks the same layout into Context and ContextEntity.
 */
using System.Collections.Generic;
using VRage;
using VRage.Library.Collections;
using VRage.Game.Entity;
using VRage.Scene;
using Sandbox.Engine.Multiplayer;
using Sandbox.Game.Entities;
using Sandbox.Game.Replication;
using Sandbox.Graphics.GUI;
using Sandbox.Game.World;

namespace Medieval.Multiplayer
{
    public class MyMedievalClientState : MyClientState
    {
        List<MyEntityPhysicsStateGroup> m_botStates = new List<MyEntityPhysicsStateGroup>();
        MyEntity m_interactedEntity;

        protected override void WriteInternal(BitStream stream, MyEntity controlledEntity)
        {
            var screen = MyScreenManager.GetFirstScreenOfType<Medieval.GUI.Ingame.Inventory.MyInventoryScreen>();
            var medievalHud = MyScreenManager.GetFirstScreenOfType<Medieval.GUI.Hud.MyGuiScreenHudMedieval>();
            var interactedEntity = screen?.GetInteractedEntity();
            if (interactedEntity != null)
            {
                // Three bits hold the context kind, and the id follows so the reader can resolve
                // the container.
                stream.WriteInt32((int)MyContextKind.UseContainer, 3);
                stream.WriteInt64(interactedEntity.EntityId);
            }
            else
            {
                stream.WriteInt32(0, 3);
            }
        }

        protected override void ReadInternal(BitStream stream, MyNetworkClient sender, MyEntity controlledEntity)
        {
            // Any kind other than UseContainer or Inventory reads no id and leaves ContextEntity
            // as it was.
            Context = (MyContextKind)stream.ReadInt32(3);
            if (Context == MyContextKind.UseContainer)
            {
                long longId = stream.ReadInt64();
                // Gives the default instead of failing when no entity has this id.
                ContextEntity = MyEntities.GetEntityByIdOrDefault((EntityId)longId);
            }

            if (Context == MyContextKind.Inventory)
            {
                long longId = stream.ReadInt64();
                ContextEntity = MyEntities.GetEntityByIdOrDefault((EntityId)longId);
            }
        }
    }
}
