// Placeholders of part "core" for types owned by other parts; the lead deletes this folder.
namespace VRageMath
{
    public struct Vector3
    {
        public float X, Y, Z;
        public Vector3(float x, float y, float z) { X = x; Y = y; Z = z; }
    }

    public struct Vector3D
    {
        public double X, Y, Z;
        public Vector3D(double x, double y, double z) { X = x; Y = y; Z = z; }
    }

    public struct Vector3I
    {
        public int X, Y, Z;
        public Vector3I(int x, int y, int z) { X = x; Y = y; Z = z; }
    }
}
