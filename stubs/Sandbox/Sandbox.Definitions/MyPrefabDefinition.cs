// Stand-in for the engine's Sandbox.Definitions: the prefab definition's compatibility pass over an old blueprint, which has nothing to convert here.
using VRage.Game;

namespace Sandbox.Definitions
{
    public class MyPrefabDefinition
    {
        public static void PerformCompat(MyObjectBuilder_ShipBlueprintDefinition blueprint) { }
    }
}
