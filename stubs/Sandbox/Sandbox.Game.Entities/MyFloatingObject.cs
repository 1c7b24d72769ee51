// Stand-in for the engine's Sandbox.Game.Entities: floating objects, entities that each hold one item lying in the world, made from their container definition (FloatingObject) with a body and a half-metre box, spawned into the first active scene, and saved and loaded with their item.
using System.Linq;
using VRage.Components.Physics;
using VRage.Game.Entity;
using VRage.ObjectBuilders;
using VRage.Scene;
using VRageMath;

namespace Sandbox.Game.Entities
{
    public class MyFloatingObject : MyEntity
    {
        // A body and a box (half a metre) by which it lies in the world and is seen.
        public MyFloatingObject()
        {
            PositionComp.LocalAABB = new BoundingBox(new Vector3(-0.25f), new Vector3(0.25f));
            Physics = new Sandbox.Engine.Physics.MyPhysicsBody(this, RigidBodyFlag.RBF_DEFAULT);
        }

        public MyInventoryItem Item { get; set; }

        protected override MyObjectBuilder_EntityBase CreateObjectBuilder() => new MyObjectBuilder_FloatingObject { Item = Item.Serialize() };
    }

    public class MyFloatingObjects
    {
        public static MyFloatingObjects Instance { get; } = new MyFloatingObjects();

        public MyEntity Spawn(MyInventoryItem item, MatrixD worldMatrix, MyPhysicsComponentBase physics)
        {
            var scene = MyScene.ActiveScenes.FirstOrDefault();
            if (item == null || scene == null)
                return null;
            var floating = new MyFloatingObject { Item = item, Scene = scene };
            floating.InitFromDefinition(VRage.Game.MyDefinitionManager.Get<VRage.Game.MyContainerDefinition>(new VRage.Game.MyDefinitionId(typeof(VRage.ObjectBuilders.MyObjectBuilder_FloatingObject)), false), null);
            floating.PositionComp.SetWorldMatrix(worldMatrix);
            if (physics != null)
                floating.Physics = physics;
            scene.ActivateEntity(floating);
            return floating;
        }

        public MyEntity Spawn(MyInventoryItem item, Vector3D position, Vector3D forward, Vector3D up, MyPhysicsComponentBase physics) =>
            Spawn(item, MatrixD.CreateWorld(position, forward, up), physics);

        public void RemoveFloatingObject(MyFloatingObject floating) => floating?.Close();
    }
}
