// Stand-in for the engine's VRageMath: rigid transforms (rotation quaternion and position), float and double.
using System;

namespace VRageMath
{
    [Serializable]
    public struct MyTransform
    {
        public Quaternion Rotation;
        public Vector3 Position;

        public static MyTransform Identity => new MyTransform(Vector3.Zero, Quaternion.Identity);

        public MyTransform(Vector3 position, Quaternion rotation) { Position = position; Rotation = rotation; }
        public MyTransform(ref Vector3 position) { Position = position; Rotation = Quaternion.Identity; }
        public MyTransform(ref Quaternion rotation) { Position = Vector3.Zero; Rotation = rotation; }
        public MyTransform(ref Vector3 position, ref Quaternion rotation) { Position = position; Rotation = rotation; }
        public MyTransform(ref Matrix matrix) { Position = matrix.Translation; Rotation = Quaternion.CreateFromRotationMatrix(Matrix.Normalize(matrix)); }
        public MyTransform(Matrix matrix) : this(ref matrix) { }

        public Matrix TransformMatrix
        {
            get { var m = Matrix.CreateFromQuaternion(Rotation); m.Translation = Position; return m; }
        }

        public static MyTransform Invert(ref MyTransform t)
        {
            var r = Quaternion.Conjugate(t.Rotation);
            return new MyTransform(-Vector3.Transform(t.Position, r), r);
        }

        public static MyTransform Transform(ref MyTransform first, ref MyTransform second) =>
            new MyTransform(Vector3.Transform(first.Position, second.Rotation) + second.Position, second.Rotation * first.Rotation);

        public static void Transform(ref Vector3 v, ref MyTransform t, out Vector3 result) => result = Vector3.Transform(v, t.Rotation) + t.Position;

        public static implicit operator MyTransformD(MyTransform t) => new MyTransformD(t.Position, t.Rotation);
        public static explicit operator MyTransform(MyTransformD t) => new MyTransform((Vector3)t.Position, t.Rotation);

        public override string ToString() => "{Position:" + Position + " Rotation:" + Rotation + "}";
    }

    [Serializable]
    public struct MyTransformD
    {
        public Quaternion Rotation;
        public Vector3D Position;

        public static MyTransformD Identity => new MyTransformD(Vector3D.Zero, Quaternion.Identity);

        public MyTransformD(Vector3D position, Quaternion rotation) { Position = position; Rotation = rotation; }
        public MyTransformD(ref MatrixD matrix) { Position = matrix.Translation; Rotation = Quaternion.CreateFromRotationMatrix(MatrixD.Normalize(matrix)); }
        public MyTransformD(MatrixD matrix) : this(ref matrix) { }

        public MatrixD TransformMatrix
        {
            get { var m = MatrixD.CreateFromQuaternion(Rotation); m.Translation = Position; return m; }
        }

        public static MyTransformD Invert(ref MyTransformD t)
        {
            var r = Quaternion.Conjugate(t.Rotation);
            return new MyTransformD(-Vector3D.Transform(t.Position, r), r);
        }

        public static MyTransformD Transform(ref MyTransformD first, ref MyTransformD second) =>
            new MyTransformD(Vector3D.Transform(first.Position, second.Rotation) + second.Position, second.Rotation * first.Rotation);

        public static void Transform(ref Vector3D v, ref MyTransformD t, out Vector3D result) => result = Vector3D.Transform(v, t.Rotation) + t.Position;

        public override string ToString() => "{Position:" + Position + " Rotation:" + Rotation + "}";
    }
}
