// Stand-in for the engine's VRage.Game: chat channel definitions (keys that select them, colour, whether one can write to them, the sender definition that delivers their messages), kept as data.
using System.Collections.Generic;
using System.Xml.Serialization;
using VRage.Game.Definitions;
using VRage.ObjectBuilders;
using VRageMath;

namespace VRage.Game
{
    [MyObjectBuilderDefinition]
    public class MyObjectBuilder_ChatChannelDefinition : MyObjectBuilder_DefinitionBase
    {
        [XmlArrayItem("Key")]
        public List<string> Keys = new List<string>();
        public bool AllowInput = true;
        public bool IsDefault;
        public SerializableVector3 DefaultColor = new SerializableVector3(1f, 1f, 1f);
        public SerializableDefinitionId Sender;
    }

    [MyDefinitionType(typeof(MyObjectBuilder_ChatChannelDefinition))]
    public class MyChatChannelDefinition : MyDefinitionBase
    {
        public List<string> Keys = new List<string>();
        public bool AllowInput = true;
        public bool IsDefault;
        public Color DefaultColor = Color.White;
        public MyDefinitionId Sender;

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);
            var ob = (MyObjectBuilder_ChatChannelDefinition)builder;
            Keys = ob.Keys ?? new List<string>();
            AllowInput = ob.AllowInput;
            IsDefault = ob.IsDefault;
            DefaultColor = new Color(ob.DefaultColor.X, ob.DefaultColor.Y, ob.DefaultColor.Z);
            Sender = ob.Sender;
        }
    }
}
