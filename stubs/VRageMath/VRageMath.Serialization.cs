// Stand-in for the engine's VRageMath.Serialization: binary read/write of vectors, a CRC-32 hash and a stream that hashes what passes through it.
using System;
using System.IO;
using System.Security.Cryptography;

namespace VRageMath.Serialization
{
    public static class BinaryVectorExtensions
    {
        public static void Write(this BinaryWriter writer, Vector3I value)
        {
            writer.Write(value.X);
            writer.Write(value.Y);
            writer.Write(value.Z);
        }

        public static Vector3I ReadVector3I(this BinaryReader reader) => new Vector3I(reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32());
    }

    public sealed class Crc32 : HashAlgorithm
    {
        private static readonly uint[] Table = CreateTable();
        private uint m_crc = 0xFFFFFFFF;
        private bool m_finished;

        public uint CrcValue { get; private set; }

        public Crc32() => HashSizeValue = 32;

        private static uint[] CreateTable()
        {
            var table = new uint[256];
            for (uint i = 0; i < 256; i++)
            {
                uint c = i;
                for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
                table[i] = c;
            }
            return table;
        }

        public override void Initialize() { m_crc = 0xFFFFFFFF; m_finished = false; }

        protected override void HashCore(byte[] array, int ibStart, int cbSize)
        {
            if (m_finished) return;
            for (int i = ibStart; i < ibStart + cbSize; i++)
                m_crc = Table[(m_crc ^ array[i]) & 0xFF] ^ (m_crc >> 8);
        }

        protected override byte[] HashFinal()
        {
            CrcValue = ~m_crc;
            return BitConverter.GetBytes(CrcValue);
        }

        public void Finish()
        {
            if (m_finished) return;
            TransformFinalBlock(new byte[0], 0, 0);
            m_finished = true;
        }
    }

    public sealed class HashStream : Stream
    {
        private readonly HashAlgorithm m_hash;
        private readonly Stream m_inner;

        public HashStream(HashAlgorithm hash, Stream inner) { m_hash = hash; m_inner = inner; }

        public override bool CanRead => m_inner.CanRead;
        public override bool CanSeek => false;
        public override bool CanWrite => m_inner.CanWrite;
        public override long Length => m_inner.Length;
        public override long Position { get => m_inner.Position; set => throw new NotSupportedException(); }

        public override int Read(byte[] buffer, int offset, int count)
        {
            int read = m_inner.Read(buffer, offset, count);
            if (read > 0) m_hash.TransformBlock(buffer, offset, read, null, 0);
            return read;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            m_hash.TransformBlock(buffer, offset, count, null, 0);
            m_inner.Write(buffer, offset, count);
        }

        public override void Flush() => m_inner.Flush();
        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();
    }
}
