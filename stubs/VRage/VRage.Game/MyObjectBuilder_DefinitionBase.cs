// Stand-in for the engine's VRage.Game (MyObjectBuilder_DefinitionBase): the fields every definition reads from its data file.
using System.ComponentModel;
using System.Xml.Serialization;
using VRage.ObjectBuilders;

namespace VRage.Game
{
    public abstract class MyObjectBuilder_DefinitionBase : MyObjectBuilder_Base
    {
        public SerializableDefinitionId Id;

        [DefaultValue(null)]
        public string DisplayName;

        [DefaultValue(null)]
        public string Description;

        [XmlElement("Icon")]
        public string[] Icons;

        [DefaultValue(true)]
        public bool Public = true;

        [DefaultValue(true)]
        public bool Enabled = true;
    }
}
