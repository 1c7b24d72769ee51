// Stand-in for the engine's Sandbox.Game.WorldEnvironment.ObjectBuilders: builders of environment modules and of a saved environment sector.
using System.Collections.Generic;
using VRage.ObjectBuilders;

namespace Sandbox.Game.WorldEnvironment.ObjectBuilders
{
    public class MyObjectBuilder_EnvironmentModuleBase : MyObjectBuilder_Base
    {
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
