// Stand-in for the engine's Sandbox.Game.AI.Navigation: a bot's navigation keeps its goal and steerings; it does not move the bot.
using System.Collections.Generic;
using Sandbox.Game.AI.Pathfinding;
using VRage.Game.Entity;
using VRageMath;

namespace Sandbox.Game.AI.Navigation
{
    public abstract class MySteeringBase
    {
        protected MySteeringBase(MyBotNavigation parent, float weight)
        {
            Parent = parent;
            Weight = weight;
        }

        public MyBotNavigation Parent { get; }
        public float Weight { get; }
    }

    public class MyTreeAvoidance : MySteeringBase
    {
        public MyTreeAvoidance(MyBotNavigation parent, float weight) : base(parent, weight) { }
    }

    public class MyBotNavigation
    {
        private readonly MyEntity m_entity;
        private readonly List<MySteeringBase> m_steerings = new List<MySteeringBase>();

        public MyBotNavigation(MyEntity entity)
        {
            m_entity = entity;
        }

        public IMyDestinationShape Destination { get; private set; }
        public Vector3D TargetPoint { get; private set; }
        public MyEntity TargetEntity { get; private set; }
        public MyEntity AimEntity { get; private set; }
        public Vector3D AimPoint { get; private set; }
        public bool Navigating { get; private set; }
        public bool Stuck { get; private set; }
        public MatrixD PositionAndOrientation => m_entity?.WorldMatrix ?? MatrixD.Identity;

        public void AddSteering(MySteeringBase steering) => m_steerings.Add(steering);

        public void Goto(IMyDestinationShape destination, MyEntity relativeEntity = null)
        {
            Destination = destination;
            TargetEntity = relativeEntity;
            Navigating = true;
        }

        /// <summary>
        /// radius is ignored and Destination keeps whatever an earlier Goto(shape) set, since this
        /// overload only records the point.
        /// </summary>
        public void Goto(Vector3D point, float radius = 0f, MyEntity relativeEntity = null)
        {
            TargetPoint = point;
            TargetEntity = relativeEntity;
            Navigating = true;
        }

        public void AimAt(MyEntity entity, Vector3D? point = null)
        {
            AimEntity = entity;
            AimPoint = point ?? Vector3D.Zero;
        }

        public void StopImmediate(bool forceUpdate = false)
        {
            Navigating = false;
            Stuck = false;
        }

        /// <summary>
        /// Always true in this stub, so every position counts as reachable; the engine checks the
        /// position against the navigation mesh.
        /// </summary>
        public bool CheckReachability(Vector3D worldPosition, float threshold, MyEntity relativeEntity = null) => true;
    }
}
