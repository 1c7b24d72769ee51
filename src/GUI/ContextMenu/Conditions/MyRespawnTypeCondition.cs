/*
 * Context-menu condition that passes when the client knows at least one respawn location of a
 * given kind. Init turns the builder's RespawnType into a concrete location type through
 * MyRespawnLocation.Factory. IsValid counts the client's respawns of that type on each call.
 */
using Medieval.GUI.ContextMenu.Attributes;
using ObjectBuilders.GUI;
using ObjectBuilders.GUI.Conditions;
using System;
using Medieval.Entities.Components;
using Medieval.ObjectBuilders.Definitions.GUI;
using VRage.Serialization;
using Medieval.Players;

namespace Medieval.GUI.ContextMenu.Conditions
{
    [MyContextMenuConditionType(typeof(MyObjectBuilder_RespawnTypeCondition), isLocal: true)]
    public class MyRespawnTypeCondition : MyContextMenuCondition
    {
        private Type m_validRespawnType;

        public override void Init(MyContextMenuController parent, MyObjectBuilder_ContextMenuCondition conditionBuilder)
        {
            base.Init(parent, conditionBuilder);

            MyObjectBuilder_RespawnTypeCondition builder = conditionBuilder as MyObjectBuilder_RespawnTypeCondition;
            // The type is resolved once here, so IsValid only filters by it and never touches the
            // factory again.
            m_validRespawnType = MyRespawnLocation.Factory.GetProducedType(builder.RespawnType);
        }

        public override bool IsValid()
        {
            int respawnCount = MyMedievalPlanetRespawnComponent.Static.ClientData.GetAllRespawns(m_validRespawnType).Count;

            return respawnCount > 0;
        }
    }
}
