/*
 * Chat sender definition builder for houses that adds nothing to the base chat sender definition.
 */
using Sandbox.Definitions.Chat;
using VRage.Game;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.GameSystems.Chat
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_HouseChatSenderDefinition : MyObjectBuilder_ChatSenderDefinition
  {
  }
}
