// Stand-in for the engine's Sandbox.Game.Entities: floating objects, entities that each hold one item lying in the world, made from their container definition (FloatingObject) and spawned with a body and a half-metre box into the first active scene.
using System.Linq;
using VRage.Components.Physics;
using VRage.Game.Entity;
using VRage.Scene;
using VRageMath;

namespace Sandbox.Game.Entities
{
    public class MyFloatingObject : MyEntity
    {
        public MyInventoryItem Item { get; set; }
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
            // A body and a box (half a metre) by which it lies in the world and is seen.
            floating.PositionComp.LocalAABB = new BoundingBox(new Vector3(-0.25f), new Vector3(0.25f));
            floating.Physics = physics ?? new Sandbox.Engine.Physics.MyPhysicsBody(floating, VRage.Components.Physics.RigidBodyFlag.RBF_DEFAULT);
            scene.ActivateEntity(floating);
            return floating;
        }

        public MyEntity Spawn(MyInventoryItem item, Vector3D position, Vector3D forward, Vector3D up, MyPhysicsComponentBase physics) =>
            Spawn(item, MatrixD.CreateWorld(position, forward, up), physics);

        public void RemoveFloatingObject(MyFloatingObject floating) => floating?.Close();
    }
}
