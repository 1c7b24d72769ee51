/*
 * Serialized ambience settings. Each optional time stays null when absent from the data, so
 * MyAmbienceComponentDefinition.Init keeps its 3 s, 2 s and 2 s defaults.
 */
using System.Xml.Serialization;
using VRage.Game;
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Definitions;

namespace Medieval.GameSystems.Ambience
{
    [XmlSerializerAssembly("MedievalEngineers.ObjectBuilders.XmlSerializers")]
    [MyObjectBuilderDefinition(null)]
    public class MyObjectBuilder_AmbienceComponentDefinition : MyObjectBuilder_SessionComponentDefinition
    {
        public TimeDefinition? MinimumCrossfadeDuration;
        public TimeDefinition? AudioFxInterpolationTime;
        public TimeDefinition? AmbienceVolumeInterpolationTime;
    }
}
