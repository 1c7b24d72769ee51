// Stand-in for the engine's Sandbox.Definitions.Chat: the chat sender definition and its builder.
using VRage.Game;
using VRage.Game.Definitions;

namespace Sandbox.Definitions.Chat
{
    public class MyObjectBuilder_ChatSenderDefinition : MyObjectBuilder_DefinitionBase
    {
    }

    [MyDefinitionType(typeof(MyObjectBuilder_ChatSenderDefinition))]
    public class MyChatSenderDefinition : MyDefinitionBase
    {
    }
}
