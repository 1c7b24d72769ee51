// Stand-in for the engine's VRage namespace: value tuples and XML-serialisable vectors that convert to and from VRageMath.
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using VRageMath;

namespace VRage
{
    /// <summary>
    /// Create and the tuple structs here stop at four items, while the engine's MyTuple also has
    /// forms with five and six items.
    /// </summary>
    public static class MyTuple
    {
        public static MyTuple<T1, T2> Create<T1, T2>(T1 item1, T2 item2) => new MyTuple<T1, T2>(item1, item2);
        public static MyTuple<T1, T2, T3> Create<T1, T2, T3>(T1 item1, T2 item2, T3 item3) => new MyTuple<T1, T2, T3>(item1, item2, item3);
        public static MyTuple<T1, T2, T3, T4> Create<T1, T2, T3, T4>(T1 item1, T2 item2, T3 item3, T4 item4) => new MyTuple<T1, T2, T3, T4>(item1, item2, item3, item4);
    }

    public struct MyTuple<T1, T2> : IEquatable<MyTuple<T1, T2>>
    {
        public T1 Item1;
        public T2 Item2;

        public MyTuple(T1 item1, T2 item2)
        {
            Item1 = item1;
            Item2 = item2;
        }

        public bool Equals(MyTuple<T1, T2> other) => EqualityComparer<T1>.Default.Equals(Item1, other.Item1) && EqualityComparer<T2>.Default.Equals(Item2, other.Item2);
        public override bool Equals(object obj) => obj is MyTuple<T1, T2> other && Equals(other);
        public override int GetHashCode() => (EqualityComparer<T1>.Default.GetHashCode(Item1) * 397) ^ EqualityComparer<T2>.Default.GetHashCode(Item2);
        public override string ToString() => $"({Item1}, {Item2})";
    }

    public class MyTupleComparer<T1, T2> : IEqualityComparer<MyTuple<T1, T2>>
    {
        public bool Equals(MyTuple<T1, T2> x, MyTuple<T1, T2> y) => x.Equals(y);
        public int GetHashCode(MyTuple<T1, T2> obj) => obj.GetHashCode();
    }

    public struct MyTuple<T1, T2, T3> : IEquatable<MyTuple<T1, T2, T3>>
    {
        public T1 Item1;
        public T2 Item2;
        public T3 Item3;

        public MyTuple(T1 item1, T2 item2, T3 item3)
        {
            Item1 = item1;
            Item2 = item2;
            Item3 = item3;
        }

        public bool Equals(MyTuple<T1, T2, T3> other) => EqualityComparer<T1>.Default.Equals(Item1, other.Item1) && EqualityComparer<T2>.Default.Equals(Item2, other.Item2) && EqualityComparer<T3>.Default.Equals(Item3, other.Item3);
        public override bool Equals(object obj) => obj is MyTuple<T1, T2, T3> other && Equals(other);
        public override int GetHashCode() => (((EqualityComparer<T1>.Default.GetHashCode(Item1) * 397) ^ EqualityComparer<T2>.Default.GetHashCode(Item2)) * 397) ^ EqualityComparer<T3>.Default.GetHashCode(Item3);
        public override string ToString() => $"({Item1}, {Item2}, {Item3})";
    }

    public struct MyTuple<T1, T2, T3, T4> : IEquatable<MyTuple<T1, T2, T3, T4>>
    {
        public T1 Item1;
        public T2 Item2;
        public T3 Item3;
        public T4 Item4;

        public MyTuple(T1 item1, T2 item2, T3 item3, T4 item4)
        {
            Item1 = item1;
            Item2 = item2;
            Item3 = item3;
            Item4 = item4;
        }

        public bool Equals(MyTuple<T1, T2, T3, T4> other) => EqualityComparer<T1>.Default.Equals(Item1, other.Item1) && EqualityComparer<T2>.Default.Equals(Item2, other.Item2) && EqualityComparer<T3>.Default.Equals(Item3, other.Item3) && EqualityComparer<T4>.Default.Equals(Item4, other.Item4);
        public override bool Equals(object obj) => obj is MyTuple<T1, T2, T3, T4> other && Equals(other);
        public override int GetHashCode() => (((((EqualityComparer<T1>.Default.GetHashCode(Item1) * 397) ^ EqualityComparer<T2>.Default.GetHashCode(Item2)) * 397) ^ EqualityComparer<T3>.Default.GetHashCode(Item3)) * 397) ^ EqualityComparer<T4>.Default.GetHashCode(Item4);
        public override string ToString() => $"({Item1}, {Item2}, {Item3}, {Item4})";
    }

    public struct SerializableVector3
    {
        [XmlAttribute]
        public float X;
        [XmlAttribute]
        public float Y;
        [XmlAttribute]
        public float Z;

        public SerializableVector3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public static implicit operator Vector3(SerializableVector3 v) => new Vector3(v.X, v.Y, v.Z);
        public static implicit operator Vector3D(SerializableVector3 v) => new Vector3D(v.X, v.Y, v.Z);
        public static implicit operator SerializableVector3(Vector3 v) => new SerializableVector3(v.X, v.Y, v.Z);
    }

    public struct SerializableVector3D
    {
        [XmlAttribute]
        public double X;
        [XmlAttribute]
        public double Y;
        [XmlAttribute]
        public double Z;

        public SerializableVector3D(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double Length() => System.Math.Sqrt(X * X + Y * Y + Z * Z);

        public static implicit operator Vector3D(SerializableVector3D v) => new Vector3D(v.X, v.Y, v.Z);
        public static implicit operator SerializableVector3D(Vector3D v) => new SerializableVector3D(v.X, v.Y, v.Z);
    }

    public struct SerializableVector3I
    {
        [XmlAttribute]
        public int X;
        [XmlAttribute]
        public int Y;
        [XmlAttribute]
        public int Z;

        public SerializableVector3I(int x, int y, int z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public static implicit operator Vector3I(SerializableVector3I v) => new Vector3I(v.X, v.Y, v.Z);
        public static implicit operator SerializableVector3I(Vector3I v) => new SerializableVector3I(v.X, v.Y, v.Z);
    }

    public interface IMyAsyncResult
    {
        bool IsCompleted { get; }

        VRage.ParallelWorkers.WorkHandle Task { get; }

        void Cancel();
    }
}
