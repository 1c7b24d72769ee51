using Medieval.Entities.Components;
using Medieval.GUI.ContextMenu.Attributes;
using Medieval.Players;
using ObjectBuilders.GUI;
using ObjectBuilders.GUI.Actions;
using System;

namespace Medieval.GUI.ContextMenu.Actions
{
    /// <summary>
    /// Action executes the AddController action if
    /// there are A minimum number of specified respawns in MyMedievalPlanetRespawnComponent.Static.ClientData
    /// if not, it selects the next respawn of the specified type in MyMedievalPlanetRespawnComponent.Static.ClientData.
    /// </summary>
    [MyContextMenuActionType(typeof(MyObjectBuilder_ExploreRespawnsAction))]
    public class MyExploreRespawnsAction : MyAddControllerAction
    {
        private Type m_respawnType;
        /// <summary>
        /// 3 is kept only until Init, which replaces it with the builder's value.
        /// </summary>
        private int m_minListRespawnCount = 3;

        /// <inheritdoc/>
        public override void Init(MyContextMenuController parent, MyObjectBuilder_ContextMenuAction builder)
        {
            base.Init(parent, builder);

            var attr = builder as MyObjectBuilder_ExploreRespawnsAction;

            m_respawnType = MyRespawnLocation.Factory.GetProducedType(attr.RespawnType);
            m_minListRespawnCount = attr.MinListRespawnCount;
        }

        /// <inheritdoc/>
        public override void Run()
        {
            // A respawn type the factory cannot produce makes the action do nothing.
            if (m_respawnType == null)
                return;

            // With enough respawns a list is opened; with fewer, each click selects the next
            // respawn instead.
            if (MyMedievalPlanetRespawnComponent.Static.ClientData.GetRespawnCount(m_respawnType) >= m_minListRespawnCount)
                base.Run();
            else
                MyMedievalPlanetRespawnComponent.Static.ClientData.SelectNextRespawn(m_respawnType);
        }
    }
}
