/*
 * Registers a house chat sender definition for its object builder type, adding nothing to the base
 * chat sender definition.
 */
using Medieval.ObjectBuilders.GameSystems.Chat;
using VRage.Game.Definitions;
using Sandbox.Definitions.Chat;

namespace Medieval.Definitions.GameSystems.Chat
{
    [MyDefinitionType(typeof(MyObjectBuilder_HouseChatSenderDefinition))]
    public class MyHouseChatSenderDefinition : MyChatSenderDefinition
    {
    }
}
