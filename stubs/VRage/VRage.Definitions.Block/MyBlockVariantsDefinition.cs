// Stand-in for the engine's VRage.Definitions.Block: block variants and block group definitions, each keeping its list of block ids.
using System.Collections.Generic;
using VRage.Game;
using VRage.Game.Definitions;

namespace VRage.Definitions.Block
{
    public class MyObjectBuilder_BlockVariantsDefinition : MyObjectBuilder_DefinitionBase
    {
    }

    [MyDefinitionType(typeof(MyObjectBuilder_BlockVariantsDefinition))]
    public class MyBlockVariantsDefinition : MyDefinitionBase
    {
    }

    public class MyObjectBuilder_BlockGroupDefinition : MyObjectBuilder_DefinitionBase
    {
    }

    [MyDefinitionType(typeof(MyObjectBuilder_BlockGroupDefinition))]
    public class MyBlockGroupDefinition : MyDefinitionBase
    {
    }
}
