/*
 * Serializable object builder for the barbarian AI behavior; it adds no fields to its base
 * behavior builder.
 */
using System.Xml.Serialization;
using VRage.Serialization.Xml;

namespace Medieval.Entities.Components.AI
{
    [MyXmlSerializable]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_BarbarianBehavior : MyObjectBuilder_BaseAIBehavior
    {
    }
}
