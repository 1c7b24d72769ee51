// Stand-in for the engine's VRage.Game.Components.Session: the session component definition.
using VRage.Game.Definitions;

namespace VRage.Game.Components.Session
{
    [MyDefinitionType(typeof(MyObjectBuilder_SessionComponentDefinition))]
    public class MySessionComponentDefinition : MyDefinitionBase
    {
    }
}
