// Placeholders of part "sesB" for types owned by other parts; the lead deletes this folder.
using System.Collections.Generic;
using VRage.Game.Components;
using VRageMath;

namespace Sandbox.Game.WorldEnvironment
{
    public struct MyEnvironmentItemDefinition { }
}

namespace Sandbox.Game.WorldEnvironment.Definitions
{
    public class MyItemTypeDefinition { }
}

namespace VRage.Definitions
{
    public class MyPhysicalModelDefinition { }
}

namespace Sandbox.Engine.Voxels.Planet
{
    public class MyHeightmapFace
    {
        public MyHeightmapFace(int resolution) { }
    }

    public class MyCubemapData<T> { }
}

