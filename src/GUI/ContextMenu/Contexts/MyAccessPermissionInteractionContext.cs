/*
 * Menu context for editing an access-permission component. Init expects the component and the
 * local player id. It registers three data sources under string keys: keychain, individual-player
 * and faction sharing. All three wrap the same Permissions object, so an edit made through one is
 * read by the others.
 */
using Medieval.Entities.Components;
using Medieval.GameSystems;
using Medieval.GUI.ContextMenu.Attributes;
using Medieval.GUI.ContextMenu.DataSources;
using ObjectBuilders.GUI;
using Sandbox.Game.Entities.Character.Components;
using VRage.Utils;

namespace Medieval.GUI.ContextMenu.Contexts
{
    [MyContextMenuContextType(typeof(MyObjectBuilder_AccessPermissionInteractionContext), isLocal: true)]
    public class MyAccessPermissionInteractionContext : MyContextMenuContext
    {
        public override void Init(object[] contextParams)
        {
            // The order checked here, component then player id, is the order the casts below
            // assume.
            CheckParams(contextParams, typeof(MyAccessPermissionComponent), typeof(long));

            MyAccessPermissionComponent component = contextParams[0] as MyAccessPermissionComponent;
            long playerId = (long)contextParams[1];

            m_dataSources.Add(MyStringId.GetOrCompute("Keychains"), new MyKeychainAccessDataSource(component.Permissions));
            // Only individual sharing needs the player id. The other two sources work from the
            // permissions alone.
            m_dataSources.Add(MyStringId.GetOrCompute("IndividualSharing"), new MyIndividualPlayerAccessDataSource(component.Permissions, playerId));
            m_dataSources.Add(MyStringId.GetOrCompute("FactionSharing"), new MyFactionPermissionDataSource(component.Permissions));
        }
    }
}
