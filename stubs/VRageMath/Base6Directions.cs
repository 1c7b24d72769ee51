// Stand-in for the engine's VRageMath: the six axis directions and block orientations built from them.
using System;

namespace VRageMath
{
    public static class Base6Directions
    {
        public enum Direction : byte
        {
            Forward,
            Backward,
            Left,
            Right,
            Up,
            Down,
        }

        public static readonly Direction[] EnumDirections = { Direction.Forward, Direction.Backward, Direction.Left, Direction.Right, Direction.Up, Direction.Down };

        private static readonly Vector3I[] IntVectors = { Vector3I.Forward, Vector3I.Backward, Vector3I.Left, Vector3I.Right, Vector3I.Up, Vector3I.Down };

        public static Vector3I GetIntVector(Direction direction) => IntVectors[(int)direction];
        public static Vector3 GetVector(Direction direction) => IntVectors[(int)direction];
        public static Direction GetOppositeDirection(Direction direction) => (Direction)((int)direction ^ 1);

        public static Direction GetClosestDirection(Vector3D vector)
        {
            var best = Direction.Forward;
            double bestDot = double.MinValue;
            foreach (var d in EnumDirections)
            {
                double dot = Vector3D.Dot(GetIntVector(d), vector);
                if (dot > bestDot) { bestDot = dot; best = d; }
            }
            return best;
        }

        public static Direction GetClosestDirection(Vector3 vector) => GetClosestDirection((Vector3D)vector);
    }

    [Serializable]
    public struct MyBlockOrientation : IEquatable<MyBlockOrientation>
    {
        public Base6Directions.Direction Forward;
        public Base6Directions.Direction Up;

        public static readonly MyBlockOrientation Identity = new MyBlockOrientation(Base6Directions.Direction.Forward, Base6Directions.Direction.Up);

        public MyBlockOrientation(Base6Directions.Direction forward, Base6Directions.Direction up) { Forward = forward; Up = up; }

        public MyBlockOrientation(ref Quaternion rotation)
        {
            Forward = Base6Directions.GetClosestDirection(Vector3.Transform(Vector3.Forward, rotation));
            Up = Base6Directions.GetClosestDirection(Vector3.Transform(Vector3.Up, rotation));
        }

        public MyBlockOrientation(ref Matrix rotation)
        {
            Forward = Base6Directions.GetClosestDirection(rotation.Forward);
            Up = Base6Directions.GetClosestDirection(rotation.Up);
        }

        public Base6Directions.Direction Left => Base6Directions.GetClosestDirection(Vector3.Cross(Base6Directions.GetVector(Up), Base6Directions.GetVector(Forward)));
        public bool IsValid => Forward != Up && Forward != Base6Directions.GetOppositeDirection(Up);

        public void GetMatrix(out Matrix result) => result = Matrix.CreateWorld(Vector3.Zero, Base6Directions.GetVector(Forward), Base6Directions.GetVector(Up));
        public void GetQuaternion(out Quaternion result) => result = Quaternion.CreateFromForwardUp(Base6Directions.GetVector(Forward), Base6Directions.GetVector(Up));

        public static bool operator ==(MyBlockOrientation a, MyBlockOrientation b) => a.Forward == b.Forward && a.Up == b.Up;
        public static bool operator !=(MyBlockOrientation a, MyBlockOrientation b) => !(a == b);
        public bool Equals(MyBlockOrientation other) => this == other;
        public override bool Equals(object obj) => obj is MyBlockOrientation o && this == o;
        public override int GetHashCode() => (int)Forward << 8 | (int)Up;
        public override string ToString() => "[" + Forward + ", " + Up + "]";
    }
}
