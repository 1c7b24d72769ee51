/*
 * Lets a developer probe the persistence chunk just ahead of the active camera, at a level of
 * detail picked with the mouse wheel, and see its status and contents. HandleInput only changes
 * m_desiredLod; Draw reads it, finds the chunk and draws bounds for the chunk and for the groups
 * and entities the database lists in it. Both methods return early when there is no session, no
 * active camera or no MyInfiniteWorldPersistence component, so neither touches the database
 * otherwise.
 */
using VRage.Session;
using VRage.Components.Entity.Camera;
using Medieval.World.Persistence;
using Sandbox.Game.Gui;
using VRage.Input;
using VRageMath;
using VRage.Library.Utils;
using VRageRender;

namespace Medieval.Debugging.DebugInput
{
    [MyDebugComponent]
    class MyPersistenceDebugInput : MyDebugComponent
    {
        /// <summary>
        /// Starts at 0 and is kept within 0..MaxLod of the entity database by HandleInput.
        /// </summary>
        byte m_desiredLod;
        /// <summary>
        /// Set on each Draw: the probed chunk when the database holds data for it, otherwise null.
        /// </summary>
        ChunkId? ActiveChunk;

        public MyPersistenceDebugInput()
        {
        }

        public override bool HandleInput()
        {
            bool handled = base.HandleInput();

            if (MySession.Static == null)
                return handled;

            if (MyCameraComponent.ActiveCamera == null)
                return handled;

            MyInfiniteWorldPersistence persistence = MySession.Static.Components.Get<MyInfiniteWorldPersistence>();

            if (persistence == null)
                return handled;

            MyEntityGridDatabase entityDatabase = persistence.Database;

            int scrollWheel = MyInput.Static.MouseScrollWheelValue();
            if (scrollWheel != 0)
                m_desiredLod = (byte)MathHelper.Clamp(m_desiredLod + scrollWheel / 120, 0, entityDatabase.MaxLod);

            return handled;
        }

        public override void Draw()
        {
            base.Draw();

            if (MySession.Static == null)
                return;

            if (MyCameraComponent.ActiveCamera == null)
                return;

            MyInfiniteWorldPersistence persistence = MySession.Static.Components.Get<MyInfiniteWorldPersistence>();

            if (persistence == null)
                return;

            MyEntityGridDatabase entityDatabase = persistence.Database;

            // The probe point sits half a grid size in front of the camera along its forward axis,
            // so the chunk shown is the one being looked at rather than the one holding the
            // camera.
            Vector3D position = MyCameraComponent.ActiveCamera.GetPosition() + MyCameraComponent.ActiveCamera.GetWorldMatrix().Forward * entityDatabase.GridSize * 0.5;
            var chunkId = new ChunkId(entityDatabase.FindChunkPosition(position, m_desiredLod), m_desiredLod);

            // Only a chunk the database has data for becomes ActiveChunk; empty chunks are still
            // drawn and reported below.
            if (entityDatabase.ContainsData(chunkId))
                ActiveChunk = chunkId;
            else
                ActiveChunk = null;

            // XOR of Jenkins hashes of the three coordinates and the lod; only its top byte is
            // used, printed in hex next to the chunk id.
            uint colorHash = MyHashUtils.JenkinsHash((uint)chunkId.Position.X) ^
                             MyHashUtils.JenkinsHash((uint)chunkId.Position.Y) ^
                             MyHashUtils.JenkinsHash((uint)chunkId.Position.Z) ^
                             MyHashUtils.JenkinsHash(chunkId.Lod);
            Color color = persistence.GetChunkColor(chunkId);

            // Format placeholders are out of order: {2} takes the hash byte and {1} takes the
            // chunk status.
            Text("Chunk {0}/{2:X}: {1}", chunkId, persistence.GetChunkStatus(chunkId), colorHash >> 24);

            // Ids listed for the chunk but not found in the scene are skipped, so only loaded
            // groups get a box.
            foreach(var groupId in persistence.Database.GetChunkObjectIds<VRage.Scene.GroupId>(VRage.Scene.SceneObjectType.Group, chunkId))
            {
                VRage.Scene.MyGroup group;
                if(persistence.Session.Scene.TryGetGroup(groupId, out group))
                {
                    MyRenderProxy.DebugDrawAABB(group.GetWorldBounds(), MyInfiniteWorldPersistence.GroupColor, 0.1f, 1f, true, true, false);
                }
            }

            foreach(var entityId in persistence.Database.GetChunkObjectIds<VRage.Scene.EntityId>(VRage.Scene.SceneObjectType.Entity, chunkId))
            {
                VRage.Game.Entity.MyEntity entity;
                if(persistence.Session.Scene.TryGetEntity(entityId, out entity))
                {
                    MyRenderProxy.DebugDrawAABB(entity.PositionComp.WorldAABB, MyInfiniteWorldPersistence.EntityColor, 0.1f, 1f, true, true, false);
                }
            }

            // The chunk box and the 1-unit sphere at the probe point both use the chunk's own
            // color from the persistence component.
            MyRenderProxy.DebugDrawAABB(entityDatabase.GetChunkBounds(chunkId), color, 0.1f, 1f, true, true, false);
            MyRenderProxy.DebugDrawSphere(position, 1f, color, 1f, true, false, true, false);
        }

        public override string GetName()
        {
            return "Persistence";
        }
    }
}
