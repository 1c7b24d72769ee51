// Stand-in for the engine's VRage.Game: the object builders of scenario definitions (the world generator operations they run) and scenario presets (settings, mods and base scenario of a new world).
using System.Collections.Generic;
using System.Xml.Serialization;
using VRage.ObjectBuilders;

namespace VRage.Game
{
    [MyObjectBuilderDefinition]
    public class MyObjectBuilder_ScenarioDefinition : MyObjectBuilder_DefinitionBase
    {
        public bool IsDefault;
        public bool SupportsModdedPlanets;

        [XmlArrayItem("Operation")]
        public List<MyObjectBuilder_WorldGeneratorOperation> WorldGeneratorOperations = new List<MyObjectBuilder_WorldGeneratorOperation>();
    }

    [MyObjectBuilderDefinition]
    public class MyObjectBuilder_ScenarioPreset : MyObjectBuilder_DefinitionBase
    {
        public enum ModTypes
        {
            None,
            Official,
            World,
            Planet,
        }

        public string Thumbnail;
        public bool StartsImmediately;
        public bool IsDefault;
        public SerializableDefinitionId BaseScenario;
        public ulong? ModId;
        public ModTypes? ModType;
        public MyObjectBuilder_SessionSettings Settings;
        public List<SerializableModReference> Mods = new List<SerializableModReference>();

        [XmlIgnore]
        public MyModContext Package = MyModContext.BaseGame;
    }
}
