// Stand-in for the engine's Sandbox.Game.WorldEnvironment.ObjectBuilders: builders of environment modules, of a saved environment sector and of growable and farmable item definitions.
using System.Collections.Generic;
using System.Xml.Serialization;
using VRage.Game;
using VRage.ObjectBuilders;

namespace Sandbox.Game.WorldEnvironment.ObjectBuilders
{
    public class MyObjectBuilder_GrowableEnvironmentItemDefinition : MyObjectBuilder_DefinitionBase
    {
    }

    public class MyObjectBuilder_FarmableEnvironmentItemDefinition : MyObjectBuilder_GrowableEnvironmentItemDefinition
    {
    }

    public class MyObjectBuilder_EnvironmentModuleBase : MyObjectBuilder_Base
    {
    }

    public class MyObjectBuilder_GrowableEnvironmentModule : MyObjectBuilder_EnvironmentModuleBase
    {
        public struct GrowthStepInfo
        {
            [XmlAttribute]
            public int Position;
            [XmlAttribute]
            public int Step;
            [XmlAttribute]
            public long Time;
            [XmlAttribute]
            public short DefinitionIndex;
        }

        public List<GrowthStepInfo> SavedGrowthSteps = new List<GrowthStepInfo>();
    }

    public class MyObjectBuilder_EnvironmentSector : MyObjectBuilder_Base
    {
        public struct Module
        {
            public MyObjectBuilder_EnvironmentModuleBase Builder;
        }

        public long SectorId;
        public List<Module> SavedModules;
    }
}
