// Stand-in for the engine's Sandbox.Game.AI.Pathfinding: the navmesh pathfinding session component and its layers (plain: no navmesh, so a path goes straight to its destination and a point's nearest point on the navmesh is the ground of the planet it is over).
using System;
using System.Collections.Generic;
using VRage.Game;
using VRage.Session;
using VRageMath;

namespace Sandbox.Game.AI.Pathfinding
{
    public interface IMyPath
    {
        bool IsValid { get; }
        IMyDestinationShape Destination { get; }

        bool GetNextTarget(Vector3D position, out Vector3D target, out float predictedTime, out bool directPath);
        void DebugDraw();
    }

    public class MyRDPathfindingLayer
    {
        public MyRDPathfindingLayer(MyDefinitionId id) => Id = id;

        public MyDefinitionId Id { get; }

        public void FindPathGlobal(Vector3D begin, IMyDestinationShape end, Action<IMyPath> onPathFound) => onPathFound?.Invoke(new MyStraightPath(end));

        public Vector3D GetNearestPointOnNavmesh(Vector3D point) => Sandbox.Game.Entities.MyGamePruningStructureSandbox.GetClosestPlanet(point)?.GetClosestSurfacePointGlobal(point) ?? point;
    }

    // With no navmesh, the way to a destination is the straight line to its closest point.
    public class MyStraightPath : IMyPath
    {
        public MyStraightPath(IMyDestinationShape destination) => Destination = destination;

        public bool IsValid => Destination != null;
        public IMyDestinationShape Destination { get; }

        public bool GetNextTarget(Vector3D position, out Vector3D target, out float predictedTime, out bool directPath)
        {
            target = Destination.GetClosestPoint(position);
            predictedTime = 0;
            directPath = true;
            return true;
        }

        public void DebugDraw() { }
    }

    [MySessionComponent(AlwaysOn = true)]
    public class MyRDPathfinding : MySessionComponent
    {
        private readonly Dictionary<MyDefinitionId, MyRDPathfindingLayer> m_layers = new Dictionary<MyDefinitionId, MyRDPathfindingLayer>();

        public MyRDPathfindingLayer GetLayer(MyDefinitionId layerId)
        {
            if (!m_layers.TryGetValue(layerId, out var layer))
                m_layers[layerId] = layer = new MyRDPathfindingLayer(layerId);
            return layer;
        }
    }
}
