/*
 * Session component whose only state is a public list of rope object builders.
 */
using System.Collections.Generic;
using VRage.Game;
using VRage.Session;

namespace Medieval.GameSystems
{
    public class MyRopeComponent : MySessionComponent
    {
        public List<MyObjectBuilder_Rope> RopesForCompat;
    }
}
