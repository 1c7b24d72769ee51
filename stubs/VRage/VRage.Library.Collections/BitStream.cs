// Stand-in for the engine's VRage.Library.Collections: a bit stream that keeps the values written, in order, for reading back.
using System.Collections.Generic;

namespace VRage.Library.Collections
{
    public class BitStream
    {
        private readonly List<long> m_values = new List<long>();
        private int m_read;

        public void WriteInt32(int value, int bitCount = 32) => m_values.Add(value);
        public void WriteInt64(long value, int bitCount = 64) => m_values.Add(value);
        public void WriteFloat(float value) => m_values.Add(System.BitConverter.DoubleToInt64Bits(value));

        public int ReadInt32(int bitCount = 32) => (int)Next();
        public long ReadInt64(int bitCount = 64) => Next();
        public float ReadFloat() => (float)System.BitConverter.Int64BitsToDouble(Next());

        private long Next() => m_read < m_values.Count ? m_values[m_read++] : 0;
    }
}
