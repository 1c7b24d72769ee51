// Placeholders of part "sesA" for types owned by other parts (signatures as on branch entA); the lead deletes this folder.
using System;

namespace VRage.Game
{
    public class MyChatChannelDefinition : MyDefinitionBase { }
}



