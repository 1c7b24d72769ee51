// Stand-in for the engine's Sandbox.Engine.Networking: mod lists and the mods of a session, plain.
using System.Collections.Generic;
using VRage;
using VRage.GameServices;

namespace Sandbox.Engine.Networking
{
    public class MyModSetup : List<SerializableModReference>
    {
    }

    public class MySessionMod
    {
        public SerializableModReference Reference;
        public MyWorkshopItem WorkshopItem;
    }
}
