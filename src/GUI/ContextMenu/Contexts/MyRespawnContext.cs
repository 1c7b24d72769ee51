/*
 * Menu context for the respawn screen. Init ignores its parameters and registers five data
 * sources. Three give respawn counts per location type (bed, claimed area and safezone), and two
 * give lists for claimed-area and safezone locations. Bed locations have a count but no list
 * source.
 */
using Medieval.Entities.Components;
using Medieval.GUI.ContextMenu.Attributes;
using Medieval.GUI.ContextMenu.DataSources;
using ObjectBuilders.GUI;
using VRage.Utils;

namespace Medieval.GUI.ContextMenu.Contexts
{
    [MyContextMenuContextType(typeof(MyObjectBuilder_RespawnContext), isLocal: true)]
    public class MyRespawnContext : MyContextMenuContext
    {
        public override void Init(object[] contextParams)
        {
            m_dataSources.Add(MyStringId.GetOrCompute("RespawnCountBed"),           new MyRespawnCountDataSource<MyBindableRespawnLocation>());
            m_dataSources.Add(MyStringId.GetOrCompute("RespawnCountClaimedArea"),   new MyRespawnCountDataSource<MyClaimedAreaRespawnLocation>());
            m_dataSources.Add(MyStringId.GetOrCompute("RespawnCountSafezone"),      new MyRespawnCountDataSource<MySafezoneRespawnLocation>());

            m_dataSources.Add(MyStringId.GetOrCompute("ClaimedAreaRespawnList"),  new MyRespawnListDataSource<MyClaimedAreaRespawnLocation>());
            m_dataSources.Add(MyStringId.GetOrCompute("SafezoneRespawnList"),     new MyRespawnListDataSource<MySafezoneRespawnLocation>());
        }
    }
}
