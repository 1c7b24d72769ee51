/*
 * Requests a respawn in the currently selected location, then closes the context menu screen and
 * turns the minimal HUD off. When configured, it first selects the last respawn.
 */
using Medieval.Entities.Components;
using Medieval.GUI.ContextMenu.Attributes;
using Medieval.Players;
using ObjectBuilders.GUI;
using ObjectBuilders.GUI.Actions;
using Sandbox.Game.Gui;
using System;

namespace Medieval.GUI.ContextMenu.Actions
{
    /// <summary>
    /// Action request respawn and close the Menu Screen
    /// </summary>
    [MyContextMenuActionType(typeof(MyObjectBuilder_RespawnAction))]
    public class MyRespawnAction : MyContextMenuAction
    {
        private bool m_spawnInLastRespawn;
        
        /// <inheritdoc/>
        public override void Init(MyContextMenuController parent, MyObjectBuilder_ContextMenuAction builder)
        {
            base.Init(parent, builder);

            var attr = builder as MyObjectBuilder_RespawnAction;

            m_spawnInLastRespawn = attr.SpawnInLastRespawn;
        }

        /// <inheritdoc/>
        public override void Run()
        {
            // Selection runs before the request, so the request that follows uses the last
            // respawn.
            if ( m_spawnInLastRespawn )
                MyMedievalPlanetRespawnComponent.Static.ClientData.SelectLastRespawn();
            MyMedievalPlanetRespawnComponent.Static.RequestRespawnInSelectedLocation();
            MyContextMenuScreen.CloseMenu();
            MyHud.MinimalHud = false;
        }
    }
}
