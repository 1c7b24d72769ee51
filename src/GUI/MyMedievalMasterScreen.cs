/*
 * Admin panel screen for a player with admin rights. It toggles admin mode, then works in one of
 * four categories picked from a combobox: players, grids, trash removal settings and the sun.
 * RecreateControls builds a fixed header and an inner container, each Show method fills that
 * container, and HandleCategoryChange clears and refills it while a static field remembers the
 * category for the next time the screen opens. Actions needing authority go through static network
 * events to the server, which can replicate an entity to the requester and answer with
 * AttachToEntityResponse to bind the spectator camera. Trash settings are edited in
 * PreviewSettings and, on clients, uploaded whole after every change, while the container's
 * enabled state follows admin mode.
 */
using ObjectBuilders.Components.Decay;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Sandbox.Game;
using Sandbox.Game.Entities;
using Sandbox.Game.GUI.Controls;
using Sandbox.Game.GUI.Dialogs;
using Sandbox.Game.Gui;
using Sandbox.Game.SessionComponents;
using Sandbox.Game.World;
using Sandbox.Gui;
using VRage.Components;
using VRageMath;
using VRage.Collections;
using VRage.ObjectBuilders;
using VRage.Audio;
using VRage.FileSystem;
using VRage.Game;
using VRage.Game.Entity;
using VRage.Game.Entity.EntityComponents;
using VRage.Definitions.Audio;
using VRage.Game.Models;
using VRage.Definitions.Inventory;
using VRage.Game.ModAPI;
using VRage.Network;
using VRage.ObjectBuilder;
using VRage.Serialization;
using VRage.Utils;
using VRage.Voxels;
using VRage;
using VRage.Scene;
using VRage.Session;
using VRage.Components.Entity.CubeGrid;
using VRage.Definitions.Grid;
using VRage.Game.SessionComponents;
using VRage.Game.Components;
using VRage.GameServices;
using VRage.Input;
using VRageRender;
using VRageRender.Messages;
using System.Diagnostics;
using VRage.Library;
using VRage.Game.Input;
using VRage.Game.Definitions;
using VRage.Definitions.Components;
using Medieval.GameSystems.TrashRemoval;
using Sandbox.Game.Players;
using Medieval.GameSystems.DecaySystem;
using Medieval.GUI.Controls;
using Sandbox.Game.Replication;
using Sandbox.Gui.Skins;
using Sandbox.Gui.Layouts;
using Sandbox.Game.Multiplayer;
using Sandbox.Graphics.GUI;
using Sandbox.Gui.Styles;

namespace Medieval.GUI
{
    /// <summary>
    /// Marks the class as owner of the static [Event] methods below, which are raised through
    /// MyMultiplayer.RaiseStaticEvent.
    /// </summary>
    [StaticEventOwner]
    [PreloadRequired]
    public class MyMedievalMasterScreen : MyGuiScreenBase
    {
        /// <summary>
        /// Normalized GUI size: 40% of screen width and full height; the main panel reuses it
        /// through Size.Value.
        /// </summary>
        private static readonly Vector2 SCREEN_SIZE = new Vector2(0.4f, 1f);

        private MyGuiControlParent m_mainPanel;
        private MyGuiControlParent m_container;

        /// <summary>
        /// Player picked in the Players list and the target of Teleport To; HandleCategoryChange
        /// resets it to null.
        /// </summary>
        private MyPlayer m_selectedPlayer;

        /// <summary>
        /// Static so the chosen category survives closing and reopening the screen; keys 0 to 3
        /// match the category combobox items and the switch in RecreateControls.
        /// </summary>
        private static long m_lastSelectedItem = 0;
        /// <summary>
        /// Kept so the block count textbox handler can rewrite the label; it is only set while the
        /// Trash view is shown.
        /// </summary>
        private MyGuiControlLabel m_blockCountLabel;
        /// <summary>
        /// Kept so distance edits and the inverted-mode checkbox can rewrite the label text.
        /// </summary>
        private MyGuiControlLabel m_distanceLabel;
        /// <summary>
        /// Time-of-day slider in radians, 0 to 2π; Update moves it to the live sun angle while sun
        /// rotation is enabled.
        /// </summary>
        private MyGuiControlSlider m_timeOfDaySlider;

        /// <summary>
        /// Season slider in degrees; UpdateSun converts it back to radians.
        /// </summary>
        private MyGuiControlSlider m_seasonSlider;

        private MyGuiControlSlider m_sunSpeedSlider;

        private MyGuiControlSlider m_sunOffsetSlider;

        /// <summary>
        /// Scrollbar thumb texture taken from the skin, or a built-in constant, and applied to the
        /// players listbox.
        /// </summary>
        private MyGuiCompositeTexture m_thumb;

        private MyGuiCompositeTexture m_thumbHighlight;

        private MyGuiCompositeTexture m_background;

        /// <summary>
        /// Fetched on every control rebuild and cleared on close, so Update stops reading it once
        /// the screen is gone.
        /// </summary>
        private MySectorWeatherComponent m_weatherComponent;

        /// <summary>
        /// Static entity id of the grid the camera was last bound to, used as the anchor for
        /// Previous and Next; null makes RequestGrid start from the first grid.
        /// </summary>
        private static long? m_currentGrid = null;

        /// <summary>
        /// Filter key: 0 any grid, 1 large only, 2 small only; it starts at 0 to match the filter
        /// combobox's initial selection.
        /// </summary>
        private byte m_gridFilter;
        /// <summary>
        /// Sorting key: 0 by block count, 1 by distance, 2 by velocity; it starts at 0 to match the
        /// sorting combobox.
        /// </summary>
        private byte m_gridSorting;

        public MyMedievalMasterScreen()
            : base(size: SCREEN_SIZE)
        {
            // Controls are built in the constructor, so the screen is fully populated before it is
            // first drawn.
            RecreateControls(true);
        }

        public override string GetFriendlyName()
        {
            return "Medieval Master Screen";
        }

        public override void RecreateControls(bool constructor)
        {
            // Each of the three lookups falls back to a built-in scrollbar texture when the skin
            // has no entry with that name.
            if (!MyGuiSkinManager.Skin.Textures.TryGetValue(MyStringId.GetOrCompute("BookVScrollbarThumb"), out m_thumb))
            {
                m_thumb = MyGuiConstants.TEXTURE_SCROLLBAR_V_THUMB;
            }
            if (!MyGuiSkinManager.Skin.Textures.TryGetValue(MyStringId.GetOrCompute("BookVScrollbarThumbHighlight"), out m_thumbHighlight))
            {
                m_thumbHighlight = MyGuiConstants.TEXTURE_SCROLLBAR_V_THUMB_HIGHLIGHT;
            }
            if (!MyGuiSkinManager.Skin.Textures.TryGetValue(MyStringId.GetOrCompute("BookVScrollbarBackground"), out m_background))
            {
                m_background = MyGuiConstants.TEXTURE_SCROLLBAR_V_BACKGROUND;
            }

            m_mainPanel = new MyGuiControlParent();
            m_mainPanel.Size = Size.Value;

            // Centred vertical stack with 0.02 borders; spacing of 10 pixels is converted to
            // normalized units by dividing by the optimal GUI height.
            m_mainPanel.Layout = new MyVerticalLayoutBehavior(VRage.Utils.MyHorizontalAlignment.Center, new MyGuiBorderThickness(0.02f, 0.02f), 10f / MyGuiConstants.GUI_OPTIMAL_SIZE.Y);
            Controls.Add(m_mainPanel);

            var title = new MyGuiControlLabel();
            title.ApplyStyle("TitleLabel");
            title.Text = MyTexts.GetString(MyMedievalTexts.ScreenDebugAdminMenu_Caption);
            m_mainPanel.Controls.Add(title);

            // The checkbox starts at the session's current admin-mode state, and toggling it
            // routes through ToggleAdminMode.
            var adminToggleControl = CreateCheckbox(m_mainPanel, MyTexts.GetString(MyCommonTexts.ScreenDebugAdminMenu_EnableAdminMode), MySession.Static.IsAdminModeEnabled(Sync.MyId), ToggleAdminMode);
            // Players without admin rights see the checkbox disabled, so they cannot switch admin
            // mode from here.
            adminToggleControl.Enabled = MySession.Static.HasPlayerAdminRights(Sync.MyId);
            FocusedControl = adminToggleControl;

            var combobox = new MyGuiControlCombobox();

            combobox.LayoutStyle = MyGuiControlLayoutStyle.LeftToRight;
            combobox.Size = new Vector2(100f, 60f) / MyGuiConstants.GUI_OPTIMAL_SIZE;

            combobox.AddItem(0, "Players", null, "Manage players");
            combobox.AddItem(1, "Grids", null, "Manage grids");
            combobox.AddItem(2, "Trash", null, "Manage trash removal");
            combobox.AddItem(3, "Sun", null, "Manage sun");

            // The category is restored before the handler is attached, so any selection event this
            // raises never reaches HandleCategoryChange; the switch below fills the container
            // instead.
            combobox.SelectItemByKey(m_lastSelectedItem, true);
            combobox.ItemSelected += HandleCategoryChange;

            m_mainPanel.Controls.Add(combobox);

            var separator = new Medieval.GUI.Controls.MySeparatorControl();
            separator.LayoutStyle = MyGuiControlLayoutStyle.LeftToRight;
            separator.LineSize = 0.002f;
            separator.Size = new Vector2(0.1f, 0.01f);
            separator.ColorMask = new Color(62, 30, 0);
            m_mainPanel.Controls.Add(separator);

            // Holds only the current category's controls; this is the part cleared and rebuilt on
            // category change and enabled or disabled with admin mode.
            m_container = new MyGuiControlParent();
            m_container.LayoutStyle = MyGuiControlLayoutStyle.Column;
            m_container.Layout = new MyVerticalLayoutBehavior(VRage.Utils.MyHorizontalAlignment.Left, default(MyGuiBorderThickness?), 5f / MyGuiConstants.GUI_OPTIMAL_SIZE.Y);
            m_mainPanel.Controls.Add(m_container);
            // Must be fetched before the switch below, because ShowSun reads the weather component
            // while building its sliders.
            m_weatherComponent = MySession.Static.Components.Get<MySectorWeatherComponent>();

            switch (m_lastSelectedItem)
            {
                case 0:
                    ShowPlayers();
                    break;
                case 1:
                    ShowGrids();
                    break;
                case 2:
                    ShowTrash();
                    break;
                case 3:
                    ShowSun();
                    break;
            }

            // All category controls follow admin mode; SetSunSlidersState then re-applies the
            // sun-specific split, which a blanket enable would otherwise override.
            SetControlsEnabled(m_container, adminToggleControl.IsChecked);
            if (adminToggleControl.IsChecked)
            {
                SetSunSlidersState();
            }
        }

        protected override void SetupInput()
        {
            base.SetupInput();
            // Pressing the AdminMenu action while this screen has input closes it through
            // HandleAdminToggleInput.
            m_inputContext.RegisterAction(MyStringHash.GetOrCompute("AdminMenu"), HandleAdminToggleInput);
        }

        protected override void OnClosed()
        {
            // Clearing this makes Update skip the slider refresh after the screen closes.
            m_weatherComponent = null;
            base.OnClosed();
        }

        public override bool Update(bool hasFocus)
        {
            if (m_weatherComponent != null && m_weatherComponent.Enabled)
            {
                // While rotation runs the sliders mirror the live sun; the season angle is stored
                // in radians but shown in degrees.
                m_timeOfDaySlider?.SetValue(m_weatherComponent.GetDayAngle(), false);
                m_seasonSlider?.SetValue(MathHelper.ToDegrees(m_weatherComponent.SeasonAngle), false);
            }

            return base.Update(hasFocus);
        }

        /// <summary>
        /// Changes admin mode for the local player in the session, then enables or disables the
        /// category controls to match.
        /// </summary>
        private void ToggleAdminMode(bool enabled)
        {
            MySession.Static.EnableAdminMode(Sync.MyId, enabled);
            SetControlsEnabled(m_container, enabled);
            if (enabled)
            {
                SetSunSlidersState();
            }
        }

        private void SetControlsEnabled(bool enabled)
        {

        }

        /// <summary>
        /// Recursive: sets the control's own state, then descends into the children of any
        /// MyGuiControlParent, so nested panels follow too.
        /// </summary>
        private void SetControlsEnabled(MyGuiControlBase control, bool enabled)
        {
            control.Enabled = enabled;

            if (control is MyGuiControlParent controlParent)
            {
                foreach (MyGuiControlBase childControl in controlParent.Controls)
                {
                    SetControlsEnabled(childControl, enabled);
                }
            }
        }

        /// <summary>
        /// Clears the container and nulls the per-view control fields, so Update and
        /// SetSunSlidersState do not act on controls from the previous category.
        /// </summary>
        private void HandleCategoryChange(MyGuiControlCombobox combobox, long selectedItemKey)
        {
            m_container.Controls.Clear(true);
            m_selectedPlayer = null;
            m_blockCountLabel = null;
            m_distanceLabel = null;
            m_timeOfDaySlider = null;
            m_seasonSlider = null;
            m_sunSpeedSlider = null;

            switch (selectedItemKey)
            {
                case 0:
                    ShowPlayers();
                    break;
                case 1:
                    ShowGrids();
                    break;
                case 2:
                    ShowTrash();
                    break;
                case 3:
                    ShowSun();
                    break;
            }

            // Admin state is read from the session because the admin checkbox is not kept in a
            // field.
            bool controlsEnabled = MySession.Static.IsAdminModeEnabled(Sync.MyId);
            SetControlsEnabled(m_container, controlsEnabled);
            if (controlsEnabled)
            {
                SetSunSlidersState();
            }

            // Stored last so the next RecreateControls reopens this category.
            m_lastSelectedItem = selectedItemKey;
        }

        #region Players

        private void ShowPlayers()
        {
            // Falls back to the skin's default listbox style when the icon-less style is missing.
            if (!MyGuiSkinManager.Skin.ListboxStyles.TryGetValue(MyStringId.GetOrCompute("ListboxWithoutIcons"), out MyGuiControlListbox.StyleDefinition listBoxStyle))
            {
                listBoxStyle = MyGuiSkinManager.Skin.DefaultListbox;
            }

            MyListbox listbox = new MyListbox(Vector2.Zero, m_container.Size, listBoxStyle);
            listbox.LayoutStyle = MyGuiControlLayoutStyle.Row;
            listbox.ApplyScrollbarStyle(m_thumb, m_thumbHighlight, m_background, new Color(255, 225, 178));


            listbox.MultiSelect = false;
            listbox.ItemsSelected += HandlePlayerSelected;

            m_container.Controls.Add(listbox);

            // One row per known player, showing the display name and carrying the player object in
            // UserData for HandlePlayerSelected.
            foreach (var playerKey in MyPlayers.Static.GetAllPlayers())
            {
                MyPlayer player = playerKey.Value;

                listbox.Items.Add(new MyListbox.Item(player.Identity.DisplayName, userData: player));
            }

            // The button acts on whichever player HandlePlayerSelected stored last.
            CreateButton(m_container, "Teleport To", HandleTeleportTo);
        }

        private void HandlePlayerSelected(MyListbox obj)
        {
            // MultiSelect is off, so the first selected item is the only choice.
            m_selectedPlayer = (MyPlayer)obj.SelectedItems[0].UserData;
            if (m_selectedPlayer == null)
                return;
            // If the controlled entity is known locally the camera binds at once; a client
            // otherwise asks the server to replicate it, and a server with no controlled entity
            // does nothing.
            if (m_selectedPlayer.ControlledEntity != null)
            {
                TryAttachCamera(m_selectedPlayer.ControlledEntity.EntityId);
            }
            else if (!Sync.IsServer)
                MyMultiplayer.RaiseStaticEvent(x => MyMedievalMasterScreen.RequestPlayerEntity, m_selectedPlayer.Id.SteamId);
        }

        /// <summary>
        /// Server side: replicates the player's controlled entity to the requester before sending
        /// its id, so the client can find it in its scene when AttachToEntityResponse arrives.
        /// </summary>
        [Event, Reliable, Server, Trusted]
        private static void RequestPlayerEntity(ulong steamId)
        {
            MyPlayer.PlayerId playerID = new MyPlayer.PlayerId(steamId);
            MyPlayer player = MyPlayers.Static.GetPlayer(playerID);
            if (player.ControlledEntity != null)
            {
                MyMultiplayer.ReplicateImmediately(player.ControlledEntity, MyEventContext.Current.Sender);
                MyMultiplayer.RaiseStaticEvent(x => MyMedievalMasterScreen.AttachToEntityResponse, player.ControlledEntity.EntityId, MyEventContext.Current.Sender);
            }
        }

        /// <summary>
        /// Does nothing with no selection or when the selected player is the local one, since
        /// teleporting onto yourself is pointless.
        /// </summary>
        private void HandleTeleportTo(MyGuiControlImageButton obj)
        {
            if (m_selectedPlayer == null)
                return;

            if (m_selectedPlayer.Id.SteamId == Sync.MyId)
                return;

            MyMultiplayer.RaiseStaticEvent(x => MyMedievalMasterScreen.RequestTeleportTo, m_selectedPlayer.Id.SteamId);
        }

        /// <summary>
        /// Runs on the server and moves the requesting player (the host when invoked locally) to a
        /// free spot near the target player.
        /// </summary>
        [Event, Reliable, Server, Trusted]
        private static void RequestTeleportTo(ulong steamId)
        {
            // A remote request moves the sender; a local call moves the host's own player.
            ulong localSteamId = MyEventContext.Current.IsLocallyInvoked ? Sync.MyId : MyEventContext.Current.Sender.Value;

            if (MyEventContext.Current.IsLocallyInvoked && steamId == Sync.MyId)
                return;

            if (steamId == localSteamId)
                return;

            MyPlayer.PlayerId targetPlayerID = new MyPlayer.PlayerId(steamId);
            MyPlayer targetPlayer = MyPlayers.Static.GetPlayer(targetPlayerID);
            MyPlayer.PlayerId localPlayerID = new MyPlayer.PlayerId(localSteamId);
            MyPlayer localPlayer = MyPlayers.Static.GetPlayer(localPlayerID);

            if (targetPlayer.ControlledEntity != null && localPlayer.ControlledEntity != null)
            {
                // Searches for free space around the target's position with a 2.5 radius; if none
                // is found, nobody moves.
                Vector3D? toleranceRange = MyEntities.FindFreePlace(targetPlayer.ControlledEntity.PositionComp.GetPosition(), 2.5f);
                if (toleranceRange != null)
                {
                    localPlayer.ControlledEntity.PositionComp.SetPosition(toleranceRange.Value);
                }
            }
        }

        #endregion

        #region Grids
        /// <summary>
        /// Builds the filter and sorting comboboxes plus First, Previous and Next; all cycling goes
        /// through RequestGrid with the anchor in m_currentGrid.
        /// </summary>
        private void ShowGrids()
        {
            CreateLabel(m_container, "Grid Cycling", "TitleLabel");

            // Filters

            CreateLabel(m_container, "Grid Filter", null);

            var filterCombobox = new MyGuiControlCombobox();

            filterCombobox.LayoutStyle = MyGuiControlLayoutStyle.LeftToRight;
            filterCombobox.Size = new Vector2(100f, 60f) / MyGuiConstants.GUI_OPTIMAL_SIZE;

            filterCombobox.AddItem(0, "Any grid", null, "Cycles through all grids.");
            filterCombobox.AddItem(1, "Large only", null, "Only cycles through large grids.");
            filterCombobox.AddItem(2, "Small only", null, "Only cycles through small grids.");

            filterCombobox.SelectItemByIndex(0);
            filterCombobox.ItemSelected += HandleGridFilterChange;

            m_container.Controls.Add(filterCombobox);

            // Sortings

            CreateLabel(m_container, "Grid Sorting", null);

            var sortingCombobox = new MyGuiControlCombobox();

            sortingCombobox.LayoutStyle = MyGuiControlLayoutStyle.LeftToRight;
            sortingCombobox.Size = new Vector2(100f, 60f) / MyGuiConstants.GUI_OPTIMAL_SIZE;

            sortingCombobox.AddItem(0, "By block count", null, "Sorts by block count.");
            sortingCombobox.AddItem(1, "By distance", null, "Sorts by distance to the local player.");
            sortingCombobox.AddItem(2, "By velocity", null, "Sorts by how fast the grid is moving.");

            sortingCombobox.SelectItemByIndex(0);
            sortingCombobox.ItemSelected += HandleGridSortingChange;

            m_container.Controls.Add(sortingCombobox);

            var separator = new Medieval.GUI.Controls.MySeparatorControl();
            separator.LayoutStyle = MyGuiControlLayoutStyle.LeftToRight;
            separator.LineSize = 0.002f;
            separator.Size = new Vector2(0.1f, 0.01f);
            separator.ColorMask = new Color(62, 30, 0);
            m_container.Controls.Add(separator);

            CreateButton(m_container, "First", HandleGridCycle_First);
            // Created without a parent so they can be placed as the left and right halves of the
            // anchored row below.
            MyGuiControlImageButton previousButton = CreateButton(null, "Previous", HandleGridCycle_Previous);
            MyGuiControlImageButton nextButton = CreateButton(null, "Next", HandleGridCycle_Next);

            var cyclingButtonsContainer = new MyHorizontalAnchoredControlParent();
            cyclingButtonsContainer.LayoutStyle = MyGuiControlLayoutStyle.LeftToRight;
            // The row keeps its width and takes the height of the buttons.
            cyclingButtonsContainer.Size = new Vector2(cyclingButtonsContainer.Size.X, previousButton.Size.Y);
            cyclingButtonsContainer.LeftControl = previousButton;
            cyclingButtonsContainer.RightControl = nextButton;
            m_container.Controls.Add(cyclingButtonsContainer);
        }

        /// <summary>
        /// Next sends direction 1 with the current anchor; a client raises the event, while the
        /// server calls RequestGrid directly as a local invocation.
        /// </summary>
        private void HandleGridCycle_Next(MyGuiControlImageButton obj)
        {
            if (!Sync.IsServer)
            {
                MyMultiplayer.RaiseStaticEvent(x => MyMedievalMasterScreen.RequestGrid, m_currentGrid, 1, m_gridFilter, m_gridSorting);
                return;
            }

            RequestGrid(m_currentGrid, 1, m_gridFilter, m_gridSorting);
        }

        /// <summary>
        /// Previous sends direction -1 and otherwise mirrors Next.
        /// </summary>
        private void HandleGridCycle_Previous(MyGuiControlImageButton obj)
        {
            if (!Sync.IsServer)
            {
                MyMultiplayer.RaiseStaticEvent(x => MyMedievalMasterScreen.RequestGrid, m_currentGrid, -1, m_gridFilter, m_gridSorting);
                return;
            }

            RequestGrid(m_currentGrid, -1, m_gridFilter, m_gridSorting);
        }

        /// <summary>
        /// Clearing the anchor first makes RequestGrid select the first grid in the new order.
        /// </summary>
        private void HandleGridCycle_First(MyGuiControlImageButton obj)
        {
            m_currentGrid = null;
            if (!Sync.IsServer)
            {
                MyMultiplayer.RaiseStaticEvent(x => MyMedievalMasterScreen.RequestGrid, m_currentGrid, 0, m_gridFilter, m_gridSorting);
                return;
            }

            RequestGrid(m_currentGrid, 0, m_gridFilter, m_gridSorting);
        }

        /// <summary>
        /// A new sort order invalidates the anchor's position, so cycling restarts at the first
        /// grid.
        /// </summary>
        private void HandleGridSortingChange(MyGuiControlCombobox combobox, long selectedItemKey)
        {
            m_gridSorting = (byte)selectedItemKey;
            HandleGridCycle_First(null);
        }

        /// <summary>
        /// A new filter can drop the anchor from the list, so cycling restarts at the first grid.
        /// </summary>
        private void HandleGridFilterChange(MyGuiControlCombobox combobox, long selectedItemKey)
        {
            m_gridFilter = (byte)selectedItemKey;
            HandleGridCycle_First(null);
        }

        /// <summary>
        /// Walks the filtered and sorted live grids once while remembering the previous entity:
        /// direction 0 or no anchor gives the first grid, -1 the grid before the anchor, 1 the grid
        /// after it. With order A, B, C: anchor A and -1 wraps to C; anchor B and 1 gives C; anchor
        /// C and 1 ends the loop with no response.
        /// </summary>
        [Event, Reliable, Server, Trusted]
        static void RequestGrid([VRage.Serialization.Nullable] long? gridEntityId, int direction, byte filter, byte sorting)
        {
            IEnumerable<MyGridDataComponent> grids = null;

            switch (filter)
            {
                case 0:
                    // Skips components whose entity is missing or already marked for close.
                    grids = MyTrashRemoval.Static.Grids.Where(x => x.Entity != null && !x.Entity.MarkedForClose);
                    break;
                case 1:
                    grids = MyTrashRemoval.Static.Grids.Where(x => x.Entity != null && !x.Entity.MarkedForClose && x.Entity.HasTag(MyGridFamilyDefinition.LargeGridTag));
                    break;
                case 2:
                    grids = MyTrashRemoval.Static.Grids.Where(x => x.Entity != null && !x.Entity.MarkedForClose && x.Entity.HasTag(MyGridFamilyDefinition.SmallGridTag));
                    break;
            }

            IOrderedEnumerable<MyGridDataComponent> sortedGrids = null;

            switch (sorting)
            {
                case 0:
                    // Largest grids first.
                    sortedGrids = grids.OrderByDescending(x => x.BlockCount);
                    break;
                case 1:
                    // Distance is measured from the requester's controlled entity: the sender
                    // remotely, or the host locally.
                    ulong steamId = MyEventContext.Current.IsLocallyInvoked ? Sync.MyId : MyEventContext.Current.Sender.Value;
                    MyPlayer.PlayerId playerId = new MyPlayer.PlayerId(steamId);
                    MyPlayer player = MyPlayers.Static.GetPlayer(playerId);

                    if (player?.ControlledEntity != null)
                    {
                        // Squared distance gives the same order as true distance without a square
                        // root; nearest first.
                        sortedGrids = grids.OrderBy(x => Vector3D.DistanceSquared(x.Entity.PositionComp.GetPosition(),
                            player.ControlledEntity.PositionComp.GetPosition()));
                    }
                    else
                    {
                        // With no controlled entity to measure from, grids fall back to ascending
                        // block count.
                        sortedGrids = grids.OrderBy(x => x.BlockCount);
                    } 
                    
                    break;

                case 2:

                    // Fastest first, ordered by squared linear speed.
                    sortedGrids = grids.OrderByDescending(x => x.Entity.Physics.LinearVelocity.LengthSquared());
                    break;
            }

            MyEntity lastGrid = null;

            foreach (MyGridDataComponent gridComponent in sortedGrids)
            {
                // Covers both the First button and an unset anchor: the first grid in the order
                // wins.
                if (!gridEntityId.HasValue || direction == 0)
                {
                    // A remote requester gets the entity replicated and then its id; a local call
                    // binds the camera directly.
                    if (!MyEventContext.Current.IsLocallyInvoked)
                    {
                        MyMultiplayer.ReplicateImmediately(gridComponent.Entity, MyEventContext.Current.Sender);
                        MyMultiplayer.RaiseStaticEvent(s => AttachToEntityResponse, gridComponent.Entity.EntityId, MyEventContext.Current.Sender);
                    }
                    else
                    {
                        AttachToEntityResponse(gridComponent.Entity.EntityId);
                    }
                    break;
                }
                else if (gridComponent.Entity.EntityId == gridEntityId.Value && direction == -1)
                {
                    if (lastGrid != null)
                    {
                        if (!MyEventContext.Current.IsLocallyInvoked)
                        {
                            MyMultiplayer.ReplicateImmediately(lastGrid, MyEventContext.Current.Sender);
                            MyMultiplayer.RaiseStaticEvent(s => AttachToEntityResponse, lastGrid.EntityId, MyEventContext.Current.Sender);
                        }
                        else
                        {
                            AttachToEntityResponse(lastGrid.EntityId);
                        }
                        break;
                    }
                    else
                    {
                        // The anchor is first in the list, so the result wraps to the last grid;
                        // Last re-enumerates the sorted sequence.
                        MyGridDataComponent lastGridComponent = Enumerable.Last(sortedGrids);

                        if (!MyEventContext.Current.IsLocallyInvoked)
                        {
                            MyMultiplayer.ReplicateImmediately(lastGridComponent.Entity, MyEventContext.Current.Sender);
                            MyMultiplayer.RaiseStaticEvent(s => AttachToEntityResponse, lastGridComponent.Entity.EntityId, MyEventContext.Current.Sender);
                        }
                        else
                        {
                            AttachToEntityResponse(lastGridComponent.Entity.EntityId);
                        }
                        break;
                    }
                }
                else if (lastGrid != null && lastGrid.EntityId == gridEntityId.Value && direction == 1)
                {
                    if (!MyEventContext.Current.IsLocallyInvoked)
                    {
                        MyMultiplayer.ReplicateImmediately(gridComponent.Entity, MyEventContext.Current.Sender);
                        MyMultiplayer.RaiseStaticEvent(s => AttachToEntityResponse, gridComponent.Entity.EntityId, MyEventContext.Current.Sender);
                    }
                    else
                    {
                        AttachToEntityResponse(gridComponent.Entity.EntityId);
                    }
                    break;
                }

                // Remembered for both directions: as the answer for -1 and as the anchor test for
                // 1.
                lastGrid = gridComponent.Entity;
            }
        }
        #endregion

        #region Trash

        /// <summary>
        /// Builds controls that mirror PreviewSettings; every edit writes back into
        /// PreviewSettings, and clients upload the whole settings object.
        /// </summary>
        private void ShowTrash()
        {
            CreateLabel(m_container, MyTexts.GetString(MyCommonTexts.ScreenDebugAdminMenu_TrashRemoval), "TitleLabel");

            AddTrashCheckbox(MyTrashRemovalFlags.Enabled);
            CreateCheckbox(m_container, MyTexts.GetString(MyCommonTexts.ScreenDebugAdminMenu_ShowTrashAdminView), MyTrashRemoval.Static.PreviewEnabled, TogglePreview);

            MyTrashRemovalSettings settings = MyTrashRemoval.Static.PreviewSettings;

            // Motion type

            long motionType = 0;
            // Flags map to combobox keys: Static gives 1; Dynamic gives 2, 3 with Stationary or 4
            // with Moving; no flag gives 0 (any). Static is tested first and wins if both are set.
            if (settings.HasFlag(MyTrashRemovalFlags.Static))
            {
                motionType = 1;
            }
            else if (settings.HasFlag(MyTrashRemovalFlags.Dynamic))
            {
                motionType = 2;
                if (settings.HasFlag(MyTrashRemovalFlags.Stationary))
                {
                    motionType = 3;
                }
                else if (settings.HasFlag(MyTrashRemovalFlags.Moving))
                {
                    motionType = 4;
                }
            }

            var motionTypeCombobox = new MyGuiControlCombobox();
            motionTypeCombobox.LayoutStyle = MyGuiControlLayoutStyle.LeftToRight;
            motionTypeCombobox.Size = new Vector2(100f, 60f) / MyGuiConstants.GUI_OPTIMAL_SIZE;
            motionTypeCombobox.AddItem(0, MyCommonTexts.ScreenDebugAdminMenu_TrashRemoval_MotionType_Any);
            motionTypeCombobox.AddItem(1, MyCommonTexts.ScreenDebugAdminMenu_TrashRemoval_MotionType_Static);
            motionTypeCombobox.AddItem(2, MyCommonTexts.ScreenDebugAdminMenu_TrashRemoval_MotionType_Dynamic);
            motionTypeCombobox.AddItem(3, MyCommonTexts.ScreenDebugAdminMenu_TrashRemoval_MotionType_DynamicStationary);
            motionTypeCombobox.AddItem(4, MyCommonTexts.ScreenDebugAdminMenu_TrashRemoval_MotionType_DynamicMoving);

            // Preselects the key worked out from the current flags.
            motionTypeCombobox.SelectItemByKey(motionType);

            motionTypeCombobox.ItemSelected += OnGridTypeSelected;
            m_container.Controls.Add(motionTypeCombobox);

            // Size

            long gridSize = 0;

            // Large wins over Small if both are set; neither gives key 0 (any).
            if (settings.HasFlag(MyTrashRemovalFlags.Large))
            {
                gridSize = 1;
            }
            else if (settings.HasFlag(MyTrashRemovalFlags.Small))
            {
                gridSize = 2;
            }

            var gridSizeCombobox = new MyGuiControlCombobox();
            gridSizeCombobox.LayoutStyle = MyGuiControlLayoutStyle.LeftToRight;
            gridSizeCombobox.Size = new Vector2(100f, 60f) / MyGuiConstants.GUI_OPTIMAL_SIZE;
            gridSizeCombobox.AddItem(0, MyCommonTexts.ScreenDebugAdminMenu_TrashRemoval_GridSize_Any);
            gridSizeCombobox.AddItem(1, MyCommonTexts.ScreenDebugAdminMenu_TrashRemoval_GridSize_Large);
            gridSizeCombobox.AddItem(2, MyCommonTexts.ScreenDebugAdminMenu_TrashRemoval_GridSize_Small);

            gridSizeCombobox.SelectItemByKey(gridSize);

            gridSizeCombobox.ItemSelected += OnGridSizeSelected;
            m_container.Controls.Add(gridSizeCombobox);

            // Claim state

            long claimState = 0;

            // Claimed wins over Unclaimed if both are set; neither gives key 0 (any).
            if (settings.HasFlag(MyTrashRemovalFlags.Claimed))
            {
                claimState = 1;
            }
            else if (settings.HasFlag(MyTrashRemovalFlags.Unclaimed))
            {
                claimState = 2;
            }

            var claimStateCombobox = new MyGuiControlCombobox();
            claimStateCombobox.LayoutStyle = MyGuiControlLayoutStyle.LeftToRight;
            claimStateCombobox.Size = new Vector2(100f, 60f) / MyGuiConstants.GUI_OPTIMAL_SIZE;
            claimStateCombobox.AddItem(0, MyCommonTexts.ScreenDebugAdminMenu_TrashRemoval_ClaimState_Any);
            claimStateCombobox.AddItem(1, MyCommonTexts.ScreenDebugAdminMenu_TrashRemoval_ClaimState_Claimed);
            claimStateCombobox.AddItem(2, MyCommonTexts.ScreenDebugAdminMenu_TrashRemoval_ClaimState_Unclaimed);

            claimStateCombobox.SelectItemByKey(claimState);

            claimStateCombobox.ItemSelected += OnClaimStateSelected;
            m_container.Controls.Add(claimStateCombobox);

            AddTrashCheckbox(MyTrashRemovalFlags.WithBlockCount);

            // The label embeds the current threshold in localized text and is kept so
            // OnBlockCountChanged can update it.
            m_blockCountLabel = CreateLabel(m_container, MyTexts.GetString(MyCommonTexts.ScreenDebugAdminMenu_TrashRemoval_WithBlockCount_Value, settings.BlockCountThreshold));
            // Digits only with at most six characters, so any accepted text parses into an int.
            var blockCountControl = new MyGuiControlTextbox(type: MyGuiControlTextboxType.DigitsOnly);
            blockCountControl.ApplyStyle("ContextMenuTextbox");
            blockCountControl.MaxLength = 6;
            blockCountControl.Text = settings.BlockCountThreshold.ToString();
            blockCountControl.LayoutStyle = MyGuiControlLayoutStyle.LeftToRight;
            blockCountControl.TextChanged += OnBlockCountChanged;
            m_container.Controls.Add(blockCountControl);

            // This checkbox also decides whether the distance label reads "closer to" or "further
            // from", through GetDistanceLabel.
            AddTrashCheckbox(MyTrashRemovalFlags.DistanceModeInverted);
            m_distanceLabel = CreateLabel(m_container, MyTexts.GetString(GetDistanceLabel(), settings.PlayerDistanceThreshold));
            var distanceControl = new MyGuiControlTextbox(type: MyGuiControlTextboxType.DigitsOnly);
            distanceControl.ApplyStyle("ContextMenuTextbox");
            distanceControl.MaxLength = 6;
            distanceControl.Text = settings.PlayerDistanceThreshold.ToString();
            distanceControl.LayoutStyle = MyGuiControlLayoutStyle.LeftToRight;
            distanceControl.TextChanged += OnDistanceChanged;
            m_container.Controls.Add(distanceControl);

            var separator = new Medieval.GUI.Controls.MySeparatorControl();
            separator.LayoutStyle = MyGuiControlLayoutStyle.LeftToRight;
            separator.LineSize = 0.002f;
            separator.Size = new Vector2(0.1f, 0.01f);
            separator.ColorMask = new Color(62, 30, 0);
            m_container.Controls.Add(separator);

            // The floating-removal button goes through the server; the fractures button runs
            // OnDeleteFractures directly.
            CreateButton(m_container, MyTexts.GetString(MyCommonTexts.ScreenDebugAdminMenu_RemoveFloating), OnRemoveFloating);
            CreateButton(m_container, MyTexts.GetString(MyMedievalTexts.ScreenGameplayOptions_Fractures), OnDeleteFractures);
        }

        /// <summary>
        /// Toggles the trash admin preview locally; nothing is sent to the server here.
        /// </summary>
        private void TogglePreview(bool obj)
        {
            MyTrashRemoval.Static.PreviewEnabled = obj;
        }

        /// <summary>
        /// Clears all four motion flags, then sets exactly the key's combination, the inverse of
        /// the decoding in ShowTrash. For example, key 3 gives Dynamic|Stationary and key 0 leaves
        /// none set (any).
        /// </summary>
        private void OnGridTypeSelected(MyGuiControlCombobox combobox, long selectedItemKey)
        {
            MyTrashRemovalSettings settings = MyTrashRemoval.Static.PreviewSettings;
            // Clear old state
            settings.Flags &= ~MyTrashRemovalFlags.Static;
            settings.Flags &= ~MyTrashRemovalFlags.Dynamic;
            settings.Flags &= ~MyTrashRemovalFlags.Stationary;
            settings.Flags &= ~MyTrashRemovalFlags.Moving;

            // Apply new state
            switch (selectedItemKey)
            {
                case 1:
                    settings.Flags |= MyTrashRemovalFlags.Static;
                    break;
                case 2:
                    settings.Flags |= MyTrashRemovalFlags.Dynamic;
                    break;
                case 3:
                    settings.Flags |= MyTrashRemovalFlags.Dynamic;
                    settings.Flags |= MyTrashRemovalFlags.Stationary;
                    break;
                case 4:
                    settings.Flags |= MyTrashRemovalFlags.Dynamic;
                    settings.Flags |= MyTrashRemovalFlags.Moving;
                    break;

            }

            MyTrashRemoval.Static.PreviewSettings = settings;

            if (!Sync.IsServer)
            {
                // Clients send the full settings; the server handler rejects senders without admin
                // rights.
                MyMultiplayer.RaiseStaticEvent(x => UploadSettingsToServer, MyTrashRemoval.Static.PreviewSettings);
            }
        }

        /// <summary>
        /// Same clear-then-set pattern for size: key 1 Large, key 2 Small, key 0 neither.
        /// </summary>
        private void OnGridSizeSelected(MyGuiControlCombobox combobox, long selectedItemKey)
        {
            MyTrashRemovalSettings settings = MyTrashRemoval.Static.PreviewSettings;
            // Clear old state
            settings.Flags &= ~MyTrashRemovalFlags.Large;
            settings.Flags &= ~MyTrashRemovalFlags.Small;

            // Apply new state
            switch (selectedItemKey)
            {
                case 1:
                    settings.Flags |= MyTrashRemovalFlags.Large;
                    break;
                case 2:
                    settings.Flags |= MyTrashRemovalFlags.Small;
                    break;
            }

            MyTrashRemoval.Static.PreviewSettings = settings;

            if (!Sync.IsServer)
            {
                MyMultiplayer.RaiseStaticEvent(x => UploadSettingsToServer, MyTrashRemoval.Static.PreviewSettings);
            }
        }

        /// <summary>
        /// Same clear-then-set pattern for claim state: key 1 Claimed, key 2 Unclaimed, key 0
        /// neither.
        /// </summary>
        private void OnClaimStateSelected(MyGuiControlCombobox combobox, long selectedItemKey)
        {
            MyTrashRemovalSettings settings = MyTrashRemoval.Static.PreviewSettings;
            // Clear old state
            settings.Flags &= ~MyTrashRemovalFlags.Claimed;
            settings.Flags &= ~MyTrashRemovalFlags.Unclaimed;

            // Apply new state
            switch (selectedItemKey)
            {
                case 1:
                    settings.Flags |= MyTrashRemovalFlags.Claimed;
                    break;
                case 2:
                    settings.Flags |= MyTrashRemovalFlags.Unclaimed;
                    break;
            }

            MyTrashRemoval.Static.PreviewSettings = settings;

            if (!Sync.IsServer)
            {
                MyMultiplayer.RaiseStaticEvent(x => UploadSettingsToServer, MyTrashRemoval.Static.PreviewSettings);
            }
        }

        /// <summary>
        /// Decays every entity using the default fracture-piece decay component definition.
        /// </summary>
        private void OnDeleteFractures(MyGuiControlImageButton button)
        {
            MyObjectBuilderType fractureType = new MyObjectBuilderType(typeof(MyObjectBuilder_FracturePieceDecayComponent));
            MyDefinitionId fractureId = new MyDefinitionId(fractureType, "Default");
            MyDecaySystem.Static.DecayEntitiesOfType(fractureId);
        }

        /// <summary>
        /// A client asks the server to do the removal; on the server it runs at once.
        /// </summary>
        private void OnRemoveFloating(MyGuiControlImageButton obj)
        {
            if (!Sync.IsServer)
            {
                MyMultiplayer.RaiseStaticEvent(x => RemoveFloating_Implementation);
            }
            else
            {
                RemoveFloating_Implementation();
            }
        }

        /// <summary>
        /// Server event: a remote sender without admin rights fails validation, and a local host
        /// call is accepted. It then closes every floating object and inventory bag in all active
        /// scenes.
        /// </summary>
        [Event, Reliable, Server]
        static void RemoveFloating_Implementation()
        {
            if (!MyEventContext.Current.IsLocallyInvoked && !MySession.Static.HasPlayerAdminRights(MyEventContext.Current.Sender.Value))
            {
                MyEventContext.ValidationFailed();
                return;
            }
            if (Sync.IsServer)
            {
                foreach (MyScene activeScene in MyScene.ActiveScenes)
                {
                    foreach (MyEntity item in activeScene.Entities)
                    {
                        if (item is MyFloatingObject floatingObject)
                            floatingObject.Close();
                        if (item is MyInventoryBagEntity inventoryBag)
                            inventoryBag.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Text that does not parse, such as an empty box, is ignored; otherwise the threshold, the
        /// label and, on clients, the server copy are updated.
        /// </summary>
        private void OnDistanceChanged(MyGuiControlTextbox obj)
        {
            if (int.TryParse(obj.Text, out int value))
            {
                MyTrashRemoval.Static.PreviewSettings.PlayerDistanceThreshold = value;
                m_distanceLabel.Text = MyTexts.GetString(GetDistanceLabel(), value);
                if (!Sync.IsServer)
                {
                    MyMultiplayer.RaiseStaticEvent(x => UploadSettingsToServer, MyTrashRemoval.Static.PreviewSettings);
                }
            }
        }

        /// <summary>
        /// Same as the distance handler, but for the block count threshold and its label.
        /// </summary>
        private void OnBlockCountChanged(MyGuiControlTextbox obj)
        {
            if (int.TryParse(obj.Text, out int value))
            {
                MyTrashRemoval.Static.PreviewSettings.BlockCountThreshold = value;
                m_blockCountLabel.Text = MyTexts.GetString(MyCommonTexts.ScreenDebugAdminMenu_TrashRemoval_WithBlockCount_Value, value);
                if (!Sync.IsServer)
                {
                    MyMultiplayer.RaiseStaticEvent(x => UploadSettingsToServer, MyTrashRemoval.Static.PreviewSettings);
                }
            }
        }

        /// <summary>
        /// The flag's display name is a format string whose placeholder is filled with an empty
        /// string; the lambda captures the flag so one method serves every trash checkbox.
        /// </summary>
        private void AddTrashCheckbox(MyTrashRemovalFlags flag)
        {
            string text = string.Format(MyTrashRemoval.GetName(flag), string.Empty);
            CreateCheckbox(m_container, text, MyTrashRemoval.Static.PreviewSettings.HasFlag(flag), x => UpdateTrashFlag(flag, x));
        }

        /// <summary>
        /// Replaces the server's preview settings whole; a remote sender needs admin rights, while
        /// a host call is local and accepted.
        /// </summary>
        [Event, Reliable, Server]
        static void UploadSettingsToServer(MyTrashRemovalSettings newSettings)
        {
            if (!MyEventContext.Current.IsLocallyInvoked && !MySession.Static.HasPlayerAdminRights(MyEventContext.Current.Sender.Value))
            {
                MyEventContext.ValidationFailed();
                return;
            }
            MyTrashRemoval.Static.PreviewSettings = newSettings;
        }

        /// <summary>
        /// Sets or clears the single flag bit, then re-renders the distance label when the
        /// inverted-mode flag changed, because the label's wording depends on it.
        /// </summary>
        private void UpdateTrashFlag(MyTrashRemovalFlags flag, bool enabled)
        {
            if (enabled)
            {
                MyTrashRemoval.Static.PreviewSettings.Flags |= flag;
            }
            else
            {
                MyTrashRemoval.Static.PreviewSettings.Flags &= ~flag;
            }

            if (flag == MyTrashRemovalFlags.DistanceModeInverted)
            {
                m_distanceLabel.Text = MyTexts.GetString(GetDistanceLabel(), MyTrashRemoval.Static.PreviewSettings.PlayerDistanceThreshold);
            }

            if (!Sync.IsServer)
            {
                MyMultiplayer.RaiseStaticEvent(x => UploadSettingsToServer, MyTrashRemoval.Static.PreviewSettings);
            }
        }

        #endregion

        #region Sun

        /// <summary>
        /// The rotation checkbox switches between two modes: when on, speed and offset are editable
        /// and time and season follow the sun; when off, time and season set a fixed sun override.
        /// </summary>
        private void ShowSun()
        {
            CreateCheckbox(m_container, "Enable Sun Rotation", m_weatherComponent.Enabled, (enabled) =>
            {
                // Writes both the component state and the session's EnableSunRotation setting.
                m_weatherComponent.Enabled = MySession.Static.Settings.EnableSunRotation = enabled;

                if (enabled)
                {
                    m_weatherComponent.SetSunOverride();
                }

                m_timeOfDaySlider.Enabled = !enabled;
                m_seasonSlider.Enabled = !enabled;
                m_sunSpeedSlider.Enabled = enabled;
                m_sunOffsetSlider.Enabled = enabled;
            });

            CreateLabel(m_container, "Time of day:");
            // Radians from 0 to 2π; Ctrl-click opens a numeric entry dialog through
            // OnSliderClicked.
            m_timeOfDaySlider = new MyGuiControlSlider(defaultValue: m_weatherComponent.GetDayAngle(), minValue: 0, maxValue: MathHelper.TwoPi, labelText: " {0}", labelDecimalPlaces: 1, labelFont: MyGuiConstants.DEBUG_FONT_ID);
            m_timeOfDaySlider.ApplyStyle(MyGuiSkinManager.Skin?.DefaultSlider);
            m_timeOfDaySlider.LayoutStyle = MyGuiControlLayoutStyle.LeftToRight;
            m_timeOfDaySlider.ValueChanged += UpdateSun;
            m_timeOfDaySlider.Enabled = !m_weatherComponent.Enabled;
            m_timeOfDaySlider.SliderClicked += OnSliderClicked;
            m_container.Controls.Add(m_timeOfDaySlider);

            CreateLabel(m_container, "Season:");
            // The season range runs symmetrically from minus to plus the solar altitude, in
            // degrees.
            float maxAngle = MathHelper.ToDegrees(m_weatherComponent.SolarAltitudeInRadians);
            m_seasonSlider = new MyGuiControlSlider(defaultValue: MathHelper.ToDegrees(m_weatherComponent.SeasonAngle), minValue: -maxAngle, maxValue: maxAngle, labelText: " {0}", labelDecimalPlaces: 2, labelFont: MyGuiConstants.DEBUG_FONT_ID);
            m_seasonSlider.ApplyStyle(MyGuiSkinManager.Skin?.DefaultSlider);
            m_seasonSlider.LayoutStyle = MyGuiControlLayoutStyle.LeftToRight;
            m_seasonSlider.ValueChanged += UpdateSun;
            m_seasonSlider.Enabled = !m_weatherComponent.Enabled;
            m_seasonSlider.SliderClicked += OnSliderClicked;
            m_container.Controls.Add(m_seasonSlider);

            CreateLabel(m_container, "Sun rotation in minutes:");
            // Day length from 0.5 to 2880 minutes (48 hours); changes apply straight to the
            // weather component.
            m_sunSpeedSlider = new MyGuiControlSlider(defaultValue: m_weatherComponent.DayDurationInMinutes, minValue: 0.5f, maxValue: 2880, labelText: " {0}", labelDecimalPlaces: 0, labelFont: MyGuiConstants.DEBUG_FONT_ID);
            m_sunSpeedSlider.ApplyStyle(MyGuiSkinManager.Skin?.DefaultSlider);
            m_sunSpeedSlider.LayoutStyle = MyGuiControlLayoutStyle.LeftToRight;
            m_sunSpeedSlider.ValueChanged += (MyGuiControlSliderBase f) =>
            {
                m_weatherComponent.DayDurationInMinutes = f.Value;
            };
            m_sunSpeedSlider.SliderClicked += OnSliderClicked;
            m_sunSpeedSlider.Enabled = m_weatherComponent.Enabled;
            m_container.Controls.Add(m_sunSpeedSlider);

            CreateLabel(m_container, "Sun offset in minutes:");
            // Offset shown in minutes and stored as a TimeSpan, over the same 0.5 to 2880 range.
            m_sunOffsetSlider = new MyGuiControlSlider(defaultValue: (float)m_weatherComponent.DayOffset.TotalMinutes, minValue: 0.5f, maxValue: 2880, labelText: " {0}", labelDecimalPlaces: 0, labelFont: MyGuiConstants.DEBUG_FONT_ID);
            m_sunOffsetSlider.ApplyStyle(MyGuiSkinManager.Skin?.DefaultSlider);
            m_sunOffsetSlider.LayoutStyle = MyGuiControlLayoutStyle.LeftToRight;
            m_sunOffsetSlider.ValueChanged += (MyGuiControlSliderBase f) =>
            {
                m_weatherComponent.DayOffset = TimeSpan.FromMinutes(f.Value);
            };
            m_sunOffsetSlider.SliderClicked += OnSliderClicked;
            m_sunOffsetSlider.Enabled = m_weatherComponent.Enabled;
            m_container.Controls.Add(m_sunOffsetSlider);
        }

        /// <summary>
        /// Each slider exists only after ShowSun has run, hence the individual null checks; the
        /// enable split mirrors the rotation checkbox.
        /// </summary>
        private void SetSunSlidersState()
        {
            if (m_weatherComponent == null)
                return;
            if (m_timeOfDaySlider != null)
            {
                m_timeOfDaySlider.Enabled = !m_weatherComponent.Enabled;
            }

            if (m_seasonSlider != null)
            {
                m_seasonSlider.Enabled = !m_weatherComponent.Enabled;
            }

            if (m_sunSpeedSlider != null)
            {
                m_sunSpeedSlider.Enabled = m_weatherComponent.Enabled;
            }

            if (m_sunOffsetSlider != null)
            {
                m_sunOffsetSlider.Enabled = m_weatherComponent.Enabled;
            }
        }

        /// <summary>
        /// With Ctrl held, opens a float dialog bounded by the slider's range and writes the result
        /// back into the slider; returning false otherwise leaves the click to the slider.
        /// </summary>
        private bool OnSliderClicked(MyGuiControlSliderBase arg)
        {
            MyGuiControlSlider slider = arg as MyGuiControlSlider;

            if (MyInput.Static.IsAnyCtrlKeyDown())
            {
                var inputDialog = new MyFloatInputDialog(MyTexts.GetString(MyCommonTexts.DialogAmount_SetValueCaption), slider.MinValue, slider.MaxValue, slider.Value);
                inputDialog.ResultCallback += (v) => slider.Value = v;
                MyGuiSandbox.AddScreen(inputDialog);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Both sliders feed one override: time passes through in radians and season is converted
        /// from degrees, so 23.5 on the slider sends about 0.41 radians.
        /// </summary>
        private void UpdateSun(MyGuiControlSliderBase obj)
        {
            m_weatherComponent?.SetSunOverride(m_timeOfDaySlider.Value, MathHelper.ToRadians(m_seasonSlider.Value));
        }

        #endregion

        /// <summary>
        /// Sent by the server after it has replicated the entity, so the client can find it in its
        /// scene.
        /// </summary>
        [Event, Reliable, Client]
        static void AttachToEntityResponse(long entityId)
        {
            TryAttachCamera(entityId);
        }

        /// <summary>
        /// Returns false when the entity is not in the local scene; otherwise it records a grid as
        /// the cycling anchor, switches to spectator mode, binds the camera and selects the entity
        /// for animation debugging.
        /// </summary>
        private static bool TryAttachCamera(long entityId)
        {
            MyEntity entity;
            if (MySession.Static.Scene.TryGetEntity(entityId, out entity))
            {
                if (entity.Get<MyGridDataComponent>() != null)
                    m_currentGrid = entityId;
                BoundingSphereD worldVolume = entity.PositionComp.WorldVolume;
                MySessionComponentSpectator.Static.Activate(true);
                MySessionComponentSpectator.Static.BindToEntity(entity);
                MySessionComponentAnimationSystem.Static.EntitySelectedForDebug = entity;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the "closer to" wording when DistanceModeInverted is set, and "further from"
        /// otherwise.
        /// </summary>
        private MyStringId GetDistanceLabel()
        {
            if (MyTrashRemoval.Static.PreviewSettings.HasFlag(MyTrashRemovalFlags.DistanceModeInverted))
            {
                return MyCommonTexts.ScreenDebugAdminMenu_TrashRemoval_DistanceMode_CloserTo;
            }

            return MyCommonTexts.ScreenDebugAdminMenu_TrashRemoval_DistanceMode_FurtherFrom;
        }

        #region Utility

        /// <summary>
        /// A style is applied only when the name is not blank; the label is added to the parent and
        /// also returned.
        /// </summary>
        private MyGuiControlLabel CreateLabel(MyGuiControlParent targetParent, string text, string style = null)
        {
            MyGuiControlLabel label = new MyGuiControlLabel();
            if (!string.IsNullOrWhiteSpace(style))
                label.ApplyStyle(style);
            label.Text = text;
            targetParent.Controls.Add(label);
            return label;
        }

        /// <summary>
        /// A null parent is allowed: the button is returned unattached for the caller to place.
        /// </summary>
        private MyGuiControlImageButton CreateButton(MyGuiControlParent targetParent, string text, Action<MyGuiControlImageButton> action)
        {
            MyGuiControlImageButton button = new MyGuiControlImageButton();
            button.ApplyStyle("DecoratedPanel_Button");
            button.LayoutStyle = MyGuiControlLayoutStyle.LeftToRight;
            button.Text = text;
            button.ButtonClicked += action;

            targetParent?.Controls.Add(button);

            return button;
        }

        /// <summary>
        /// Label on the left and checkbox on the right inside an anchored row sized to the checkbox
        /// height; the setter rides in UserData, so HandleCheckChange serves every checkbox.
        /// </summary>
        private MyGuiControlCheckbox CreateCheckbox(MyGuiControlParent targetParent, string text, bool value, Action<bool> setter)
        {
            var pair = new MyHorizontalAnchoredControlParent();
            pair.LayoutStyle = MyGuiControlLayoutStyle.LeftToRight;
            var label = new MyGuiControlLabel();
            label.Text = text;
            pair.LeftControl = label;
            var control = new MyGuiControlCheckbox(color: new Color(MyGuiSkinManager.Skin.DefaultLabel.TextColor, 0.9f), visualStyle: MyGuiControlCheckboxStyleEnum.Debug);
            control.Size = new Vector2(40f, 40f) / MyGuiConstants.GUI_OPTIMAL_SIZE;
            control.ApplyStyle("Debug");
            control.IsChecked = value;
            control.UserData = setter;
            control.OnCheckedChanged += HandleCheckChange;
            pair.RightControl = control;
            pair.Size = new Vector2(pair.Size.X, control.Size.Y);

            targetParent.Controls.Add(pair);

            return control;
        }

        /// <summary>
        /// Any UserData that is not an Action&lt;bool&gt; is ignored.
        /// </summary>
        private void HandleCheckChange(MyGuiControlCheckbox checkbox)
        {
            (checkbox.UserData as Action<bool>)?.Invoke(checkbox.IsChecked);
        }

        /// <summary>
        /// The AdminMenu action always closes the screen, whatever its state.
        /// </summary>
        private void HandleAdminToggleInput(ref MyInputContext.ActionEvent action)
        {
            CloseScreen();
        }

        #endregion
    }
}
