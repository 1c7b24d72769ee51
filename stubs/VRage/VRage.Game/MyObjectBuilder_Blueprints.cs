// Stand-in for the engine's VRage.Game: an old-format blueprint file (a "Definitions" root holding ship blueprints with their grids as a sub-scene).
using System;
using System.Xml.Serialization;
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Scene;

namespace VRage.Game
{
    [MyObjectBuilderDefinition]
    [XmlRoot("Definitions")]
    public class MyObjectBuilder_Blueprints : MyObjectBuilder_Base
    {
        [XmlElement("Version")]
        public string VersionText;

        [XmlArrayItem("ShipBlueprint")]
        public MyObjectBuilder_ShipBlueprintDefinition[] ShipBlueprints;

        [XmlIgnore]
        public Version Version
        {
            get => Version.TryParse(VersionText, out var version) ? version : new Version(0, 0);
            set => VersionText = value?.ToString();
        }
    }

    [MyObjectBuilderDefinition]
    public class MyObjectBuilder_ShipBlueprintDefinition : MyObjectBuilder_DefinitionBase
    {
        public ulong? WorkshopId;
        public ulong OwnerSteamId;
        public MyObjectBuilder_Scene SubScene = new MyObjectBuilder_Scene();
    }
}
