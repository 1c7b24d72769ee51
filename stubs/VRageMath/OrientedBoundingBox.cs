// Stand-in for the engine's VRageMath: oriented bounding boxes (centre, half extents, rotation) with real math.
using System;

namespace VRageMath
{
    [Serializable]
    public struct OrientedBoundingBox
    {
        public Vector3 Center;
        public Vector3 HalfExtent;
        public Quaternion Orientation;

        public OrientedBoundingBox(Vector3 center, Vector3 halfExtents, Quaternion orientation) { Center = center; HalfExtent = halfExtents; Orientation = orientation; }

        public OrientedBoundingBox(ref Matrix matrix)
        {
            Center = matrix.Translation;
            HalfExtent = matrix.Scale * 0.5f;
            Orientation = Quaternion.CreateFromRotationMatrix(Matrix.Normalize(matrix));
        }

        public OrientedBoundingBox(BoundingBox box, Matrix transform)
        {
            Center = Vector3.Transform(box.Center, transform);
            HalfExtent = box.HalfExtents * transform.Scale;
            Orientation = Quaternion.CreateFromRotationMatrix(Matrix.Normalize(transform));
        }

        public static OrientedBoundingBox Create(BoundingBox box, Matrix transform) => new OrientedBoundingBox(box, transform);

        public void Transform(ref Matrix matrix)
        {
            Center = Vector3.Transform(Center, matrix);
            Orientation = Quaternion.CreateFromRotationMatrix(Matrix.Normalize(matrix)) * Orientation;
        }

        public void Transform(ref MyTransform transform) => this = Transform(transform.Rotation, transform.Position);

        public OrientedBoundingBox Transform(Quaternion rotation, Vector3 translation) =>
            new OrientedBoundingBox(Vector3.Transform(Center, rotation) + translation, HalfExtent, rotation * Orientation);

        public void GetCorners(Vector3[] corners, int startIndex)
        {
            var m = Matrix.CreateFromQuaternion(Orientation);
            for (int i = 0; i < 8; i++)
            {
                var local = new Vector3((i & 1) == 0 ? -HalfExtent.X : HalfExtent.X, (i & 2) == 0 ? -HalfExtent.Y : HalfExtent.Y, (i & 4) == 0 ? -HalfExtent.Z : HalfExtent.Z);
                corners[startIndex + i] = Center + Vector3.TransformNormal(local, m);
            }
        }

        public BoundingBox GetAABB()
        {
            var corners = new Vector3[8];
            GetCorners(corners, 0);
            var box = BoundingBox.CreateInvalid();
            foreach (var c in corners) box.Include(c);
            return box;
        }

        public bool Intersects(ref BoundingBox box) => ((OrientedBoundingBoxD)this).Intersects(new OrientedBoundingBoxD(box.Center, box.HalfExtents, Quaternion.Identity));
        public bool Intersects(ref OrientedBoundingBox other) => ((OrientedBoundingBoxD)this).Intersects(other);

        public bool Contains(ref Vector3 point)
        {
            var local = Vector3.Transform(point - Center, Quaternion.Conjugate(Orientation));
            return Math.Abs(local.X) <= HalfExtent.X && Math.Abs(local.Y) <= HalfExtent.Y && Math.Abs(local.Z) <= HalfExtent.Z;
        }

        public ContainmentType Contains(ref OrientedBoundingBox other)
        {
            if (!Intersects(ref other))
                return ContainmentType.Disjoint;
            var corners = new Vector3[8];
            other.GetCorners(corners, 0);
            for (int i = 0; i < corners.Length; i++)
                if (!Contains(ref corners[i]))
                    return ContainmentType.Intersects;
            return ContainmentType.Contains;
        }

        public static implicit operator OrientedBoundingBoxD(OrientedBoundingBox b) => new OrientedBoundingBoxD(b.Center, b.HalfExtent, b.Orientation);
        public static explicit operator OrientedBoundingBox(OrientedBoundingBoxD b) => new OrientedBoundingBox((Vector3)b.Center, (Vector3)b.HalfExtent, b.Orientation);

        public override string ToString() => "{Center:" + Center + " HalfExtent:" + HalfExtent + " Orientation:" + Orientation + "}";
    }

    [Serializable]
    public struct OrientedBoundingBoxD
    {
        public Vector3D Center;
        public Vector3D HalfExtent;
        public Quaternion Orientation;

        public OrientedBoundingBoxD(Vector3D center, Vector3D halfExtents, Quaternion orientation) { Center = center; HalfExtent = halfExtents; Orientation = orientation; }

        public OrientedBoundingBoxD(MatrixD transform)
        {
            Center = transform.Translation;
            HalfExtent = transform.Scale;
            Orientation = Quaternion.CreateFromRotationMatrix(MatrixD.Normalize(transform));
        }

        public OrientedBoundingBoxD(BoundingBoxD box, MatrixD transform)
        {
            Center = Vector3D.Transform(box.Center, transform);
            HalfExtent = box.HalfExtents * transform.Scale;
            Orientation = Quaternion.CreateFromRotationMatrix(MatrixD.Normalize(transform));
        }

        public static OrientedBoundingBoxD Create(BoundingBoxD box, MatrixD transform) => new OrientedBoundingBoxD(box, transform);

        public void Transform(ref MatrixD matrix)
        {
            Center = Vector3D.Transform(Center, matrix);
            Orientation = Quaternion.CreateFromRotationMatrix(MatrixD.Normalize(matrix)) * Orientation;
        }

        public void Transform(MatrixD matrix) => Transform(ref matrix);

        public MatrixD GetTransform() { var m = MatrixD.CreateFromQuaternion(Orientation); m.Translation = Center; return m; }

        public void GetCorners(Vector3D[] corners, int startIndex)
        {
            var m = MatrixD.CreateFromQuaternion(Orientation);
            for (int i = 0; i < 8; i++)
            {
                var local = new Vector3D((i & 1) == 0 ? -HalfExtent.X : HalfExtent.X, (i & 2) == 0 ? -HalfExtent.Y : HalfExtent.Y, (i & 4) == 0 ? -HalfExtent.Z : HalfExtent.Z);
                corners[startIndex + i] = Center + Vector3D.TransformNormal(local, m);
            }
        }

        public BoundingBoxD GetAABB()
        {
            var corners = new Vector3D[8];
            GetCorners(corners, 0);
            var box = BoundingBoxD.CreateInvalid();
            foreach (var c in corners) box.Include(c);
            return box;
        }

        public double? Intersects(ref LineD line)
        {
            var inverse = Quaternion.Conjugate(Orientation);
            var from = Vector3D.Transform(line.From - Center, inverse);
            var dir = Vector3D.Transform(line.To - line.From, inverse);
            double tMin = 0, tMax = 1;
            for (int i = 0; i < 3; i++)
            {
                double o = i == 0 ? from.X : i == 1 ? from.Y : from.Z;
                double d = i == 0 ? dir.X : i == 1 ? dir.Y : dir.Z;
                double h = i == 0 ? HalfExtent.X : i == 1 ? HalfExtent.Y : HalfExtent.Z;
                if (Math.Abs(d) < 1e-12)
                {
                    if (Math.Abs(o) > h)
                        return null;
                    continue;
                }
                double t1 = (-h - o) / d, t2 = (h - o) / d;
                if (t1 > t2) { var t = t1; t1 = t2; t2 = t; }
                tMin = Math.Max(tMin, t1);
                tMax = Math.Min(tMax, t2);
                if (tMin > tMax)
                    return null;
            }
            return tMin * line.Length;
        }

        public ContainmentType Contains(ref Vector3D point)
        {
            var local = Vector3D.Transform(point - Center, Quaternion.Conjugate(Orientation));
            return Math.Abs(local.X) <= HalfExtent.X && Math.Abs(local.Y) <= HalfExtent.Y && Math.Abs(local.Z) <= HalfExtent.Z ? ContainmentType.Contains : ContainmentType.Disjoint;
        }

        public bool Intersects(ref BoundingBoxD box) => Intersects(new OrientedBoundingBoxD(box.Center, box.HalfExtents, Quaternion.Identity));
        public bool Intersects(ref OrientedBoundingBoxD other) => Intersects(other);

        public bool Intersects(OrientedBoundingBoxD other)
        {
            var a = MatrixD.CreateFromQuaternion(Orientation);
            var b = MatrixD.CreateFromQuaternion(other.Orientation);
            Vector3D[] axesA = { a.Right, a.Up, a.Backward }, axesB = { b.Right, b.Up, b.Backward };
            var axes = new System.Collections.Generic.List<Vector3D>(axesA);
            axes.AddRange(axesB);
            foreach (var x in axesA)
                foreach (var y in axesB)
                {
                    var c = Vector3D.Cross(x, y);
                    if (c.LengthSquared() > 1e-12) axes.Add(c);
                }
            Vector3D t = other.Center - Center;
            foreach (var axis in axes)
            {
                double ra = Math.Abs(Vector3D.Dot(axesA[0], axis)) * HalfExtent.X + Math.Abs(Vector3D.Dot(axesA[1], axis)) * HalfExtent.Y + Math.Abs(Vector3D.Dot(axesA[2], axis)) * HalfExtent.Z;
                double rb = Math.Abs(Vector3D.Dot(axesB[0], axis)) * other.HalfExtent.X + Math.Abs(Vector3D.Dot(axesB[1], axis)) * other.HalfExtent.Y + Math.Abs(Vector3D.Dot(axesB[2], axis)) * other.HalfExtent.Z;
                if (Math.Abs(Vector3D.Dot(t, axis)) > ra + rb) return false;
            }
            return true;
        }

        public override string ToString() => "{Center:" + Center + " HalfExtent:" + HalfExtent + " Orientation:" + Orientation + "}";
    }
}
