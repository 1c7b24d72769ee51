/*
 * Serialized state of the animal behavior component, named in MyAnimalBehavior's MyComponent
 * attribute; it adds nothing to the base AI behavior builder.
 */
namespace Medieval.Entities.Components.AI
{
    using System.Xml.Serialization;
    using VRage.Game;
    using VRage.Game.Components;
    using VRage.ObjectBuilder;
    using VRage.ObjectBuilders;
    using VRage.Serialization.Xml;

    [MyXmlSerializable, XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_AnimalBehavior : MyObjectBuilder_BaseAIBehavior
    {
    }
}
