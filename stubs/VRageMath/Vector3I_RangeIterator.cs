// Stand-in for the engine's VRageMath: Vector3I_RangeIterator, which walks every integer point of an inclusive box, X fastest.
namespace VRageMath
{
    /// <summary>
    /// Steps Current through an inclusive box, X fastest; IsValid turns false once Z passes the
    /// end.
    /// </summary>
    public struct Vector3I_RangeIterator
    {
        private readonly Vector3I m_start;
        private readonly Vector3I m_end;

        public Vector3I Current;

        public Vector3I_RangeIterator(ref Vector3I start, ref Vector3I end)
        {
            m_start = start;
            m_end = end;
            Current = start;
        }

        public bool IsValid() => Current.X >= m_start.X && Current.Y >= m_start.Y && Current.Z >= m_start.Z
            && Current.X <= m_end.X && Current.Y <= m_end.Y && Current.Z <= m_end.Z;

        public void MoveNext()
        {
            if (++Current.X <= m_end.X)
                return;
            Current.X = m_start.X;
            if (++Current.Y <= m_end.Y)
                return;
            Current.Y = m_start.Y;
            Current.Z++;
        }

        public void GetNext(out Vector3I next)
        {
            MoveNext();
            next = Current;
        }
    }
}
