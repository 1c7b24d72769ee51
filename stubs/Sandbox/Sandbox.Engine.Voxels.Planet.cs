// Stand-in for the engine's Sandbox.Engine.Voxels.Planet: cubemaps of a planet's height and material maps, and the base of the providers that make them.
using Sandbox.Definitions;
using VRage.Game.ObjectBuilders;

namespace Sandbox.Engine.Voxels.Planet
{
    public class MyCubemap
    {
        private readonly MyCubemapData<byte>[] m_faces;

        public MyCubemap(string name, MyCubemapData<byte>[] faces, int resolution)
        {
            Name = name;
            m_faces = faces;
            Resolution = resolution;
        }

        public string Name { get; }
        public int Resolution { get; }

        public MyCubemapData<byte> this[int face] => m_faces[face];
    }

    public class MyHeightCubemap
    {
        private readonly MyHeightmapFace[] m_faces;

        public MyHeightCubemap(string name, MyHeightmapFace[] faces, int resolution)
        {
            Name = name;
            m_faces = faces;
            Resolution = resolution;
        }

        public string Name { get; }
        public int Resolution { get; }

        public MyHeightmapFace this[int face] => m_faces[face];
    }

    public class MyCubemapData<T>
    {
        public MyCubemapData(int resolution)
        {
            Resolution = resolution;
            // Rows here are exactly Resolution wide with no border, so GetRowStart(y) is y *
            // Resolution; the engine's heightmap faces keep a one-texel border, making the stride
            // Resolution + 2 and shifting each row start by one row and one texel.
            RowStride = resolution;
            Data = new T[resolution * resolution];
        }

        public int Resolution { get; }
        public int RowStride { get; }
        public T[] Data { get; }

        public int GetRowStart(int y) => y * RowStride;
    }

    public class MyHeightmapFace : MyCubemapData<ushort>
    {
        public MyHeightmapFace(int resolution) : base(resolution) { }
    }

    public struct MyPlanetMapTypeSet
    {
        public bool Material;
        public bool Biome;
        public bool Ore;
    }

    public abstract class MyPlanetMapProviderBase
    {
        public abstract void Init(long seed, MyPlanetGeneratorDefinition generator, MyObjectBuilder_PlanetMapProvider builder);

        public abstract MyCubemap[] GetMaps(MyPlanetMapTypeSet types);

        public abstract MyHeightCubemap GetHeightmap();
    }
}
