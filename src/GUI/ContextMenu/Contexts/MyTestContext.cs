/*
 * Menu context that registers three respawn-count data sources, one each for bed, claimed-area and
 * safezone locations. It takes no parameters.
 */
using Medieval.GUI.ContextMenu.Attributes;
using Medieval.GUI.ContextMenu.DataSources;
using ObjectBuilders.Definitions.GUI;
using ObjectBuilders.GUI;
using VRage.Utils;
using Sandbox.Game.Entities;
using Medieval.Entities;
using Medieval.Definitions;
using VRage.Game;
using VRage.Game.Entity;
using Medieval.Entities.Components;

namespace Medieval.GUI.ContextMenu.Contexts
{
    [MyContextMenuContextType(typeof(MyObjectBuilder_TestContext), isLocal: true)]
    public class MyTestContext : MyContextMenuContext
    {
        public override void Init(object[] contextParams)
        {
            m_dataSources.Add(MyStringId.GetOrCompute("RespawnCountBed"), new MyRespawnCountDataSource<MyBindableRespawnLocation>());
            m_dataSources.Add(MyStringId.GetOrCompute("RespawnCountClaimedArea"), new MyRespawnCountDataSource<MyClaimedAreaRespawnLocation>());
            // The "RespawnCountStarterArea" key is backed by safezone respawn locations, unlike
            // MyRespawnContext, which uses "RespawnCountSafezone" for the same type.
            m_dataSources.Add(MyStringId.GetOrCompute("RespawnCountStarterArea"), new MyRespawnCountDataSource<MySafezoneRespawnLocation>());
        }
    }
}
