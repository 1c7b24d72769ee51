// Stand-in for the engine's VRage.Library.Image: ImageUtils, the width and height read from a PNG or JPEG header.
using System.IO;

namespace VRage.Library.Image
{
    public static class ImageUtils
    {
        public struct Dimensions
        {
            public int Width;
            public int Height;
        }

        public static Dimensions GetDimensions(BinaryReader reader)
        {
            byte[] header = reader.ReadBytes(24);
            if (header.Length >= 24 && header[0] == 0x89 && header[1] == (byte)'P')
                return new Dimensions { Width = BigEndian(header, 16, 4), Height = BigEndian(header, 20, 4) };
            if (header.Length >= 4 && header[0] == 0xFF && header[1] == 0xD8)
            {
                reader.BaseStream.Position = 2;
                while (reader.BaseStream.Position < reader.BaseStream.Length)
                {
                    if (reader.ReadByte() != 0xFF)
                        continue;
                    byte marker = reader.ReadByte();
                    if (marker == 0xFF || marker == 0xD8 || marker == 0x01 || marker >= 0xD0 && marker <= 0xD7)
                        continue;
                    byte[] segment = reader.ReadBytes(7);
                    if (segment.Length < 7)
                        break;
                    int length = BigEndian(segment, 0, 2);
                    if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                        return new Dimensions { Width = BigEndian(segment, 5, 2), Height = BigEndian(segment, 3, 2) };
                    reader.BaseStream.Position += length - 7;
                }
            }
            return default;
        }

        private static int BigEndian(byte[] bytes, int offset, int count)
        {
            int value = 0;
            for (int i = 0; i < count; i++)
                value = value << 8 | bytes[offset + i];
            return value;
        }
    }
}
