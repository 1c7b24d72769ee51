// Stand-in for the engine's VRage: MyPositionAndOrientation, a serialisable position with forward and up vectors.
using VRageMath;

namespace VRage
{
    public struct MyPositionAndOrientation
    {
        public static readonly MyPositionAndOrientation Default = new MyPositionAndOrientation(Vector3D.Zero, Vector3.Forward, Vector3.Up);

        public SerializableVector3D Position;
        public SerializableVector3 Forward;
        public SerializableVector3 Up;

        public MyPositionAndOrientation(Vector3D position, Vector3 forward, Vector3 up)
        {
            Position = position;
            Forward = forward;
            Up = up;
        }

        public MyPositionAndOrientation(MatrixD matrix) : this(matrix.Translation, (Vector3)matrix.Forward, (Vector3)matrix.Up) { }

        public Quaternion Orientation => Quaternion.CreateFromForwardUp(Forward, Up);

        public MatrixD GetMatrix() => MatrixD.CreateWorld(Position, (Vector3D)(Vector3)Forward, (Vector3D)(Vector3)Up);
    }
}
