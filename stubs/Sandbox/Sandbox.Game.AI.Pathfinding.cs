// Stand-in for the engine's Sandbox.Game.AI.Pathfinding: destination shapes a bot can be sent to.
using VRage.Game.Entity;
using VRageMath;

namespace Sandbox.Game.AI.Pathfinding
{
    public interface IMyDestinationShape
    {
        Vector3D GetDestination();
        Vector3D GetClosestPoint(Vector3D queryPoint);
    }

    public class MyDestinationSphere : IMyDestinationShape
    {
        public Vector3D Center;
        public float Radius;

        public MyDestinationSphere(ref Vector3D worldCenter, float radius)
        {
            Center = worldCenter;
            Radius = radius;
        }

        public Vector3D GetDestination() => Center;

        public Vector3D GetClosestPoint(Vector3D queryPoint)
        {
            var offset = queryPoint - Center;
            var distance = offset.Length();
            return distance <= Radius ? queryPoint : Center + offset * (Radius / distance);
        }
    }

    public class MyRelativePathfindingShape : IMyDestinationShape
    {
        private readonly IMyDestinationShape m_shape;

        public MyRelativePathfindingShape(IMyDestinationShape shape, MyEntity relativeEntity)
        {
            m_shape = shape;
            RelativeEntity = relativeEntity;
        }

        public MyEntity RelativeEntity { get; }

        public Vector3D GetDestination() => m_shape.GetDestination();

        public Vector3D GetClosestPoint(Vector3D queryPoint) => m_shape.GetClosestPoint(queryPoint);
    }
}
