/*
 * A debug screen that, on each update, casts a 3 meter ray from the active camera and picks the
 * first entity hit if it carries a wonder marker component. The entity is shown in a label, and a
 * combo box is kept in line with the marker's name. Picking a combo entry asks that marker to take
 * the chosen wonder's name and texture. The button closes the marker entity, either directly on
 * the server or through a server event that checks admin rights. Update fills the selection fields
 * that both handlers read, so they act on whatever was under the crosshair at the last update.
 */
using System;
using Sandbox.Game.Gui;
using Sandbox.Graphics.GUI;
using VRage;
using VRage.Utils;
using VRageMath;
using Medieval.Definitions.Features;
using VRage.Game;
using Medieval.Definitions.Crafting;
using VRage.Library.Collections;
using VRage.ModAPI;
using VRage.Serialization;
using Sandbox.Game;
using VRage.Network;
using Medieval.Definitions;
using VRage.Components.Entity.Camera;
using VRage.Game.Entity;
using VRage.Game.Models;
using VRage.Components.Physics;
using Sandbox.Game.Entities;
using VRage.Scene;
using VRage.Session;
using Medieval.Entities.Components.Features;
using Medieval.Entities.Components;
using Sandbox.Game.Multiplayer;

namespace Medieval.GUI.DebugScreens
{
    [MyDebugScreen("Medieval", "Wonders")]
    class MyGuiScreenDebugWonders : MyGuiScreenDebugBase, IMyEventOwner
    {
        /// <summary>
        /// Loaded by name in RecreateControls. Its wonder list fills the combo and is searched
        /// again when an entry is picked.
        /// </summary>
        private MyWondersDefinition m_wondersDefinition = null;
        private MyGuiControlCombobox m_wonderTypesCombo;
        private MyGuiControlLabel m_selectedEntityLabel;

        private MyEntity m_selectedEntity;
        /// <summary>
        /// Holds the previous update's selection, so the label text is rewritten only when the
        /// target changes.
        /// </summary>
        private MyEntity m_lastSelectedEntity;

        private MyWonderMarkerComponent m_selectedWonderComp;

        public MyGuiScreenDebugWonders()
        {
            RecreateControls(true);
        }

        public override string GetFriendlyName()
        {
            return "Wonders Debug";
        }

        public override void RecreateControls(bool constructor)
        {
            base.RecreateControls(constructor);

            m_currentPosition = -m_size.Value / 2 + new Vector2(0.02f, 0.13f);

            m_wondersDefinition = MyDefinitionManager.Get<MyWondersDefinition>("Default");

            AddLabel("Selected Entity:", Color.White, 1f);
            m_selectedEntityLabel = AddLabel("None", Color.White, 1f);

            AddLabel("Select icon:", Color.White, 1f);
            m_wonderTypesCombo = AddCombo();
            // Blank first entry, keyed the same way as the wonder entries by the hash of its name.
            m_wonderTypesCombo.AddItem(MyStringHash.GetOrCompute("").GetHashCode(), "");
            foreach(var wonder in m_wondersDefinition.Wonders)
            {
                // Items are keyed by name hash so that Update can select an entry straight from a
                // marker's name hash.
                m_wonderTypesCombo.AddItem(wonder.Name.GetHashCode(), wonder.Name.String);
            }
            m_wonderTypesCombo.ItemSelected += OnWonderTypeSelected;

            AddButton("Remove wonder marker", OnRemoveMarker);
        }

        private void OnRemoveMarker(MyGuiControlButton myGuiControlButton)
        {
            if (m_selectedEntity == null)
                return;

            // The server closes the entity itself. A client can only send the entity id and let
            // the server act.
            if (Sync.IsServer)
            {
                m_selectedEntity.Close();
            }
            else
            {
                MyMultiplayer.RaiseStaticEvent<long>(x => RequestClose_Server, m_selectedEntity.EntityId);
            }
        }

        [Event, Reliable, Server]
        private static void RequestClose_Server(long entityId)
        {
            // Calls made locally skip the check. A remote sender without admin rights fails
            // validation and nothing is closed.
            if (!MyEventContext.Current.IsLocallyInvoked && !MySession.Static.HasPlayerAdminRights(MyEventContext.Current.Sender.Value))
            {
                MyEventContext.ValidationFailed();
                return;
            }
            if (MyEntities.TryGetEntityById((EntityId)entityId, out MyEntity entity))
            {
                // Only entities that carry a marker component may be closed through this event. An
                // id that matches no entity is ignored without failing.
                if (entity.Components.Get<MyWonderMarkerComponent>() == null)
                {
                    MyEventContext.ValidationFailed();
                    return;
                }
                entity.Close();
            }
        }

        private MyEntity GetWonderEntity(LineD testLine, out MyWonderMarkerComponent markerComponent)
        {
            markerComponent = null;

            // The player's own entity is passed as excluded, so the ray does not stop on the
            // player.
            var result = MyEntities.GetIntersectionWithLine(
                           ref testLine,
                           MySession.Static.PlayerEntity,
                           null);

            if (result == null)
            {
                return null;
            }

            // Only the first entity hit is checked. A marker hidden behind another entity is not
            // found.
            markerComponent = result.Value.Entity.Components.Get<MyWonderMarkerComponent>();
            if (markerComponent == null)
            {
                return null;
            }

            return result.Value.Entity;
        }

        public override bool Update(bool hasFocus)
        {
            base.Update(hasFocus);

            // Saved before the fields below are overwritten, so the comparison further down sees
            // the old target.
            m_lastSelectedEntity = m_selectedEntity;

            if (MyCameraComponent.ActiveCamera == null)
            {
                m_selectedEntity = null;
                m_selectedWonderComp = null;
                m_selectedEntityLabel.Text = "";
                return false;
            }

            var camPos = MyCameraComponent.ActiveCamera.GetPosition();
            // Example: a camera at the origin facing down negative Z tests the segment to (0, 0,
            // -3).
            var targetPos = camPos + MyCameraComponent.ActiveCamera.GetWorldMatrix().Forward * 3; //pointing at 3 meters away
            var testLine = new LineD(camPos, targetPos);
            var selectedEntity = GetWonderEntity(testLine, out MyWonderMarkerComponent selectedWonderComp);

            if (selectedEntity == null)
            {
                m_selectedEntity = null;
                m_selectedWonderComp = null;
                m_selectedEntityLabel.Text = "";
                return false;
            }

            m_selectedEntity = selectedEntity;
            m_selectedWonderComp = selectedWonderComp;

            if(m_lastSelectedEntity != m_selectedEntity)
            {
                m_selectedEntityLabel.Text = m_selectedEntity.ToString();
            }

            // Selecting only when the keys differ avoids re-selecting the same item on every
            // update.
            if(selectedWonderComp.Name.GetHashCode() != m_wonderTypesCombo.GetSelectedKey())
            {
                m_wonderTypesCombo.SelectItemByKey(selectedWonderComp.Name.GetHashCode(), false);
            }

            return true;
        }

        private void OnWonderTypeSelected(MyGuiControlCombobox combobox, long selectedItemKey)
        {
            if (m_selectedEntity == null)
                return;

            // Matching is done on the displayed text. If no wonder's name equals that text, the
            // marker is left unchanged.
            var selectedContent = m_wonderTypesCombo.GetSelectedValue().ToString();
            foreach (var wonder in m_wondersDefinition.Wonders)
            {
                if (wonder.Name.String == selectedContent)
                {
                    // Update sets this together with m_selectedEntity, so it is non-null once the
                    // null check above has passed.
                    m_selectedWonderComp.SetNameAndTextureRequest(wonder.Name.String, wonder.Texture.String);
                    break;
                }
            }
        }
    }
}
