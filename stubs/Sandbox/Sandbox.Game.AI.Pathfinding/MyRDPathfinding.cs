// Stand-in for the engine's Sandbox.Game.AI.Pathfinding: the navmesh pathfinding session component and its layers (plain: no navmesh, so no path is ever found and points stay where they are).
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

        public void FindPathGlobal(Vector3D begin, IMyDestinationShape end, Action<IMyPath> onPathFound) => onPathFound?.Invoke(null);

        public Vector3D GetNearestPointOnNavmesh(Vector3D point) => point;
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
