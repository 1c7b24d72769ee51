// Stand-in for the engine's Sandbox.Definitions: the list of character models a player may pick (id, playable, public) and its builder, kept as data.
using System.Collections.Generic;
using System.Xml.Serialization;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.ObjectBuilders;

namespace Sandbox.Definitions
{
    [MyObjectBuilderDefinition]
    public class MyObjectBuilder_CharacterListDefinition : MyObjectBuilder_DefinitionBase
    {
        public class CharacterEntry
        {
            public SerializableDefinitionId Id;
            [XmlAttribute]
            public bool Playable = true;
            [XmlAttribute]
            public bool Public = true;
        }

        [XmlArrayItem("Character")]
        public List<CharacterEntry> Characters = new List<CharacterEntry>();
    }

    [MyDefinitionType(typeof(MyObjectBuilder_CharacterListDefinition))]
    public class MyCharacterListDefinition : MyDefinitionBase
    {
        public struct CharacterEntry
        {
            public MyDefinitionId Id;
            public bool Playable;
            public bool Public;
        }

        public readonly List<CharacterEntry> Characters = new List<CharacterEntry>();

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);
            Characters.Clear();
            foreach (var entry in ((MyObjectBuilder_CharacterListDefinition)builder).Characters ?? new List<MyObjectBuilder_CharacterListDefinition.CharacterEntry>())
                Characters.Add(new CharacterEntry { Id = entry.Id, Playable = entry.Playable, Public = entry.Public });
        }
    }
}
