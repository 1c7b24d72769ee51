/*
 * Saved state of the base AI behavior. It extends the AI controller builder with an optional bot
 * definition id.
 */
namespace Medieval.Entities.Components.AI
{
    using System.Xml.Serialization;
    using VRage.Game;
    using VRage.Game.Components;
    using VRage.ObjectBuilder;
    using VRage.ObjectBuilders;
    using VRage.ObjectBuilders.Components.AI;
    using VRage.Serialization;
    using VRage.Serialization.Xml;

    [MyXmlSerializable, XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_BaseAIBehavior : MyObjectBuilder_AiControllerComponent
    {
        /// <summary>
        /// Null when no bot definition was stored.
        /// </summary>
        [Nullable]
        public SerializableDefinitionId? BotDefinition;
    }
}
