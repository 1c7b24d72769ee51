/*
 * Context-menu condition that passes while the client's recorded last respawn point is still
 * usable. The answer comes from the medieval planet respawn component's client data on every call.
 */
using Medieval.GUI.ContextMenu.Attributes;
using ObjectBuilders.GUI.Conditions;
using Medieval.Players;

namespace Medieval.GUI.ContextMenu.Conditions
{
    [MyContextMenuConditionType(typeof(MyObjectBuilder_LastRespawnCondition), isLocal: true)]
    public class MyLastRespawnCondition : MyContextMenuCondition
    {
        public override bool IsValid()
        {
            return MyMedievalPlanetRespawnComponent.Static.ClientData.IsLastRespawnValid();
        }
    }
}
