// Stand-in for the engine's VRage.Game: a saved blueprint (its grids as a sub-scene, with name, author and the game version it was made with).
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Scene;

namespace VRage.Game
{
    [MyObjectBuilderDefinition]
    public class MyObjectBuilder_Blueprint : MyObjectBuilder_Base
    {
        public SerializableVersion Version;
        public string Name;
        public string Author;
        public string Description;
        public ulong? WorkshopId;
        public ulong CreatorId;
        public MyObjectBuilder_Scene SubScene = new MyObjectBuilder_Scene();
    }
}
