/*
 * A modal editor for one MyServerFilter: it builds a decorated panel of two comboboxes and four
 * checkboxes, each seeded from the filter's current values. The edits stay in the controls until
 * OK is pressed. OK copies every control value back into the same filter object the caller passed
 * in, closes the screen, and then hands that object to the caller's callback. Cancel and the
 * panel's close button only close the screen, so the filter is left untouched.
 */
#region Using

using Medieval.GUI.MainMenu.JoinWorld;
using VRage;
using VRage.Utils;
using VRageMath;
using Sandbox.Game.GUI.Controls;
using Sandbox.Gui.Skins;
using VRage.Game;
using VRage.GameServices;
using Sandbox.Graphics.GUI;
using Sandbox.Game;

#endregion

namespace Medieval.GUI.MainMenu.JoinWorld
{
    /// <summary>
    /// Edits the caller's filter in place rather than on a copy, so the caller sees the changes
    /// through its own reference as well as through the callback.
    /// </summary>
    class MyCustomizeServerFilterScreen : MyGuiScreenBase
    {
        /// <summary>
        /// The caller-owned filter that seeds the controls and receives their values on OK; the
        /// constructor sets it before RecreateControls runs.
        /// </summary>
        private MyServerFilter m_serverFilterToCustomize;

        private MyDecoratedPanel m_panel;
        private MyGuiControlCombobox m_gameModeCombobox;
        private MyGuiControlCombobox m_serverModeCombobox;
        private MyGuiControlCheckbox m_gameVersionCheckbox;
        private MyGuiControlCheckbox m_gameDataCheckbox;
        private MyGuiControlCheckbox m_groupAllowedCheckbox;
        private MyGuiControlCheckbox m_vanillaCheckbox;
        /// <summary>
        /// Must be non-null by the time OK is pressed, because okButton_ButtonClicked invokes it
        /// directly.
        /// </summary>
        private FilterUpdatedCallback OnFilterUpdated;

        /// <summary>
        /// The screen is centred at (0.5, 0.5) in normalized screen space and has no background
        /// colour of its own.
        /// </summary>
        public MyCustomizeServerFilterScreen(MyServerFilter filter, FilterUpdatedCallback filterUpdatedCallback) :
            base(new Vector2(0.5f, 0.5f), backgroundColor: null)
        {
            m_isTopScreen = true;

            m_serverFilterToCustomize = filter;

            EnabledBackgroundFade = true;
            CanBeHidden = false;
            CanHideOthers = false;

            // Runs before OnFilterUpdated is assigned, which works only because building the
            // controls never touches the callback.
            RecreateControls(true);

            OnFilterUpdated = filterUpdatedCallback;
        }

        public override string GetFriendlyName()
        {
            return "MyGuiScreenCustomizeServerFilter";
        }

        /// <summary>
        /// All positions are relative to the panel's centre, so x and y run from -half size to
        /// +half size. Each row is placed from the position and size of the row above it, so rows
        /// cannot be reordered without also changing their anchors.
        /// </summary>
        public override void RecreateControls(bool constructor)
        {
            base.RecreateControls(constructor);

            m_panel = new MyDecoratedPanel(MyDecoratedPanel.PanelStyle.Panel_center_0);
            m_panel.Title = MyTexts.GetString(MyMedievalTexts.CustomizeFilterScreen_Caption);

            m_panel.Size = new Vector2(0.45f, 0.6f);
            m_panel.OnTopRightButtonClicked += HandleCloseClicked;

            Controls.Add(m_panel);

            // vMargin is the vertical gap between rows; hMargin is the gap between a checkbox and
            // its label.
            float vMargin = 0.02f;
            float hMargin = 0.02f;
            MyGuiBorderThickness padding = m_panel.Padding;

            // Inner edges of the panel after padding. For example, a 0.45 width with a left
            // padding of 0.02 gives leftX = -0.225 + 0.02 = -0.205.
            float leftX = -0.5f * m_panel.Size.X + padding.Left;
            float rightX = 0.5f * m_panel.Size.X - padding.Right;
            float topY = -0.5f * m_panel.Size.Y + padding.Top;
            float bottomY = 0.5f * m_panel.Size.Y - padding.Bottom;

            // Placed at topY only for now; its Y is corrected once the combobox beside it exists
            // and its height is known.
            MyGuiControlLabel gameModeLabel = new MyGuiControlLabel(new Vector2(leftX, topY), null, MyTexts.GetString(MyMedievalTexts.CustomizeFilterScreen_GameMode_Label), null, 1f, null, null, MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_CENTER)
            {
                OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_CENTER
            };
            gameModeLabel.ApplyStyle(MyGuiSkinManager.Skin.DefaultLabel);
            gameModeLabel.SetToolTip(MyMedievalTexts.CustomizeFilterScreen_GameMode_Tooltip);
            m_panel.Controls.Add(gameModeLabel);

            // Right-aligned and top-anchored at the panel's top-right inner corner, so the whole
            // form grows downward from here.
            m_gameModeCombobox = new MyGuiControlCombobox(new Vector2?(new Vector2(rightX, topY)), null, null, null, 10, null, false, MyTexts.GetString(MyMedievalTexts.CustomizeFilterScreen_GameMode_Tooltip), MyGuiDrawAlignEnum.HORISONTAL_RIGHT_AND_VERTICAL_TOP, null);
            // Key 3 equals GameMode.Any (Survival 1 | Creative 2), so choosing "unfiltered" and
            // pressing OK writes Any back into the filter.
            m_gameModeCombobox.AddItem(3, MyMedievalTexts.CustomizeFilterScreen_GameMode_Unfiltered, null, MyMedievalTexts.CustomizeFilterScreen_GameMode_Unfiltered_Tooltip);
            m_gameModeCombobox.AddItem(1, MyMedievalTexts.CustomizeFilterScreen_GameMode_SurvivalOnly, null, MyMedievalTexts.CustomizeFilterScreen_GameMode_SurvivalOnly_Tooltip);
            m_gameModeCombobox.AddItem(2, MyMedievalTexts.CustomizeFilterScreen_GameMode_CreativeOnly, null, MyMedievalTexts.CustomizeFilterScreen_GameMode_CreativeOnly_Tooltip);
            // Only Survival and Creative have a matching item; None, Any or any other value falls
            // back to key 3. A filter holding None therefore comes back as Any after OK.
            if (m_serverFilterToCustomize.ServerGameMode == MyServerFilter.GameMode.Survival || m_serverFilterToCustomize.ServerGameMode == MyServerFilter.GameMode.Creative)
            {
                m_gameModeCombobox.SelectItemByKey((long)m_serverFilterToCustomize.ServerGameMode);
            }
            else
            {
                m_gameModeCombobox.SelectItemByKey(3);
            }
            m_gameModeCombobox.ApplyStyle(MyGuiSkinManager.Skin.DefaultCombobox);
            m_panel.Controls.Add(m_gameModeCombobox);

            // Centres the label vertically on the combobox row: the top edge plus half the
            // combobox height.
            gameModeLabel.Position = new Vector2(leftX, m_gameModeCombobox.Position.Y + (m_gameModeCombobox.Size.Y / 2.0f));

            MyGuiControlLabel serverModeLabel  = new MyGuiControlLabel(new Vector2(leftX, topY), null, MyTexts.GetString(MyMedievalTexts.CustomizeFilterScreen_ServerMode_Label), null, 1, null, null, MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_CENTER)
            {
                OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_CENTER
            };
            serverModeLabel.ApplyStyle(MyGuiSkinManager.Skin.DefaultLabel);
            serverModeLabel.SetToolTip(MyMedievalTexts.CustomizeFilterScreen_ServerMode_Tooltip);
            m_panel.Controls.Add(serverModeLabel);

            // The second row starts one combobox height plus vMargin below the first.
            m_serverModeCombobox = new MyGuiControlCombobox(new Vector2?(new Vector2(rightX, m_gameModeCombobox.Position.Y + m_gameModeCombobox.Size.Y + vMargin)), null, null, null, 10, null, false, MyTexts.GetString(MyMedievalTexts.CustomizeFilterScreen_ServerMode_Tooltip), MyGuiDrawAlignEnum.HORISONTAL_RIGHT_AND_VERTICAL_TOP, null);
            m_serverModeCombobox.AddItem((long)MyServerFilter.ServerType.Any, MyMedievalTexts.CustomizeFilterScreen_ServerMode_Unfiltered, null, MyMedievalTexts.CustomizeFilterScreen_ServerMode_Unfiltered_Tooltip);
            m_serverModeCombobox.AddItem((long)MyServerFilter.ServerType.DedicatedServer, MyMedievalTexts.CustomizeFilterScreen_ServerMode_Dedicated, null, MyMedievalTexts.CustomizeFilterScreen_ServerMode_Dedicated_Tooltip);
            m_serverModeCombobox.AddItem((long)MyServerFilter.ServerType.ClientHosted, MyMedievalTexts.CustomizeFilterScreen_ServerMode_ClientHosted, null, MyMedievalTexts.CustomizeFilterScreen_ServerMode_ClientHosted_Tooltip);
            m_serverModeCombobox.AddItem((long)MyServerFilter.ServerType.Favourite, MyMedievalTexts.CustomizeFilterScreen_ServerMode_Favorite, null, MyMedievalTexts.CustomizeFilterScreen_ServerMode_Favorite_Tooltip);
            m_serverModeCombobox.AddItem((long)MyServerFilter.ServerType.History, MyMedievalTexts.CustomizeFilterScreen_ServerMode_History, null, MyMedievalTexts.CustomizeFilterScreen_ServerMode_History_Tooltip);
            m_serverModeCombobox.AddItem((long)MyServerFilter.ServerType.LAN, MyMedievalTexts.CustomizeFilterScreen_ServerMode_LAN, null, MyMedievalTexts.CustomizeFilterScreen_ServerMode_LAN_Tooltip);
            m_serverModeCombobox.AddItem((long)MyServerFilter.ServerType.Friends, MyMedievalTexts.CustomizeFilterScreen_ServerMode_Friends, null, MyMedievalTexts.CustomizeFilterScreen_ServerMode_Friends_Tooltip);
            // Only the six single-bit host types can be selected directly. None, Any and composite
            // values such as Remote (31) all show as Any, so saving turns them into Any.
            switch (m_serverFilterToCustomize.ServerHostType)
            {
                case MyServerFilter.ServerType.None:
                    m_serverModeCombobox.SelectItemByKey((long)MyServerFilter.ServerType.Any);
                    break;

                case MyServerFilter.ServerType.DedicatedServer:
                case MyServerFilter.ServerType.ClientHosted:
                case MyServerFilter.ServerType.Favourite:
                case MyServerFilter.ServerType.History:
                case MyServerFilter.ServerType.LAN:
                case MyServerFilter.ServerType.Friends:
                    m_serverModeCombobox.SelectItemByKey((long)m_serverFilterToCustomize.ServerHostType);
                    break;

                case MyServerFilter.ServerType.Any:
                    m_serverModeCombobox.SelectItemByKey((long)MyServerFilter.ServerType.Any);
                    break;

                default:
                    m_serverModeCombobox.SelectItemByKey((long)MyServerFilter.ServerType.Any);
                    break;
            }
            m_serverModeCombobox.ApplyStyle(MyGuiSkinManager.Skin.DefaultCombobox);
            m_panel.Controls.Add(m_serverModeCombobox);

            // Same vertical centring as the game-mode label, against the second combobox.
            serverModeLabel.Position = new Vector2(leftX, m_serverModeCombobox.Position.Y + (m_serverModeCombobox.Size.Y / 2.0f));

            // The checkbox rows stack down the left edge, each one checkbox height plus vMargin
            // below the row above.
            m_gameVersionCheckbox = new MyGuiControlCheckbox(new Vector2(leftX, m_serverModeCombobox.Position.Y + m_serverModeCombobox.Size.Y + vMargin), null, MyTexts.GetString(MyMedievalTexts.CustomizeFilterScreen_MatchVersion_Tooltip), false, MyGuiControlCheckboxStyleEnum.Default, MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP);
            m_gameVersionCheckbox.ApplyStyle(MyGuiSkinManager.Skin.DefaultCheckbox);
            m_gameVersionCheckbox.IsChecked = m_serverFilterToCustomize.VersionMatches;
            m_panel.Controls.Add(m_gameVersionCheckbox);

            // The label sits to the right of its checkbox, offset by the checkbox width plus
            // hMargin, and is centred on the checkbox's vertical midpoint.
            MyGuiControlLabel gameVersionLabel = new MyGuiControlLabel(new Vector2(m_gameVersionCheckbox.Position.X + m_gameVersionCheckbox.Size.X + hMargin, m_gameVersionCheckbox.Position.Y + (m_gameVersionCheckbox.Size.Y/2.0f)), null, MyTexts.GetString(MyMedievalTexts.CustomizeFilterScreen_MatchVersion_Label), null, 1f, null, null, MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_CENTER);
            gameVersionLabel.ApplyStyle(MyGuiSkinManager.Skin.DefaultLabel);
            gameVersionLabel.SetToolTip(MyMedievalTexts.CustomizeFilterScreen_MatchVersion_Tooltip);
            m_panel.Controls.Add(gameVersionLabel);

            m_gameDataCheckbox = new MyGuiControlCheckbox(new Vector2(leftX, m_gameVersionCheckbox.Position.Y + m_gameVersionCheckbox.Size.Y + vMargin), null, MyTexts.GetString(MyMedievalTexts.CustomizeFilterScreen_MatchData_Tooltip), false, MyGuiControlCheckboxStyleEnum.Default, MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP);
            m_gameDataCheckbox.ApplyStyle(MyGuiSkinManager.Skin.DefaultCheckbox);
            m_gameDataCheckbox.IsChecked = m_serverFilterToCustomize.GameDataMatches;
            m_panel.Controls.Add(m_gameDataCheckbox);

            MyGuiControlLabel gameDataLabel = new MyGuiControlLabel(new Vector2(m_gameDataCheckbox.Position.X + m_gameDataCheckbox.Size.X + hMargin, m_gameDataCheckbox.Position.Y + (m_gameDataCheckbox.Size.Y/2.0f)), null, MyTexts.GetString(MyMedievalTexts.CustomizeFilterScreen_MatchData_Label), null, 1f, null, null, MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_CENTER);
            gameDataLabel.ApplyStyle(MyGuiSkinManager.Skin.DefaultLabel);
            gameDataLabel.SetToolTip(MyMedievalTexts.CustomizeFilterScreen_MatchData_Tooltip);
            m_panel.Controls.Add(gameDataLabel);

            m_groupAllowedCheckbox = new MyGuiControlCheckbox(new Vector2(leftX, m_gameDataCheckbox.Position.Y + m_gameDataCheckbox.Size.Y + vMargin), null, MyTexts.GetString(MyMedievalTexts.CustomizeFilterScreen_GroupAllows_Tooltip), false, MyGuiControlCheckboxStyleEnum.Default, MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP);
            m_groupAllowedCheckbox.ApplyStyle(MyGuiSkinManager.Skin.DefaultCheckbox);
            m_groupAllowedCheckbox.IsChecked = m_serverFilterToCustomize.IsInServerGroup;
            m_panel.Controls.Add(m_groupAllowedCheckbox);

            MyGuiControlLabel groupAllowedLabel = new MyGuiControlLabel(new Vector2(m_groupAllowedCheckbox.Position.X + m_groupAllowedCheckbox.Size.X + hMargin, m_groupAllowedCheckbox.Position.Y + (m_groupAllowedCheckbox.Size.Y/2.0f)), null, MyTexts.GetString(MyMedievalTexts.CustomizeFilterScreen_GroupAllows_Label), null, 1f, null, null, MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_CENTER);
            groupAllowedLabel.ApplyStyle(MyGuiSkinManager.Skin.DefaultLabel);
            groupAllowedLabel.SetToolTip(MyMedievalTexts.CustomizeFilterScreen_GroupAllows_Tooltip);
            m_panel.Controls.Add(groupAllowedLabel);

            m_vanillaCheckbox = new MyGuiControlCheckbox(new Vector2(leftX, m_groupAllowedCheckbox.Position.Y + m_groupAllowedCheckbox.Size.Y + vMargin), null, MyTexts.GetString(MyMedievalTexts.CustomizeFilterScreen_Vanilla_Tooltip), false, MyGuiControlCheckboxStyleEnum.Default, MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP);
            m_vanillaCheckbox.ApplyStyle(MyGuiSkinManager.Skin.DefaultCheckbox);
            m_vanillaCheckbox.IsChecked = m_serverFilterToCustomize.VanillaServer;
            m_panel.Controls.Add(m_vanillaCheckbox);

            MyGuiControlLabel vanillaLabel = new MyGuiControlLabel(new Vector2(m_vanillaCheckbox.Position.X + m_vanillaCheckbox.Size.X + hMargin, m_vanillaCheckbox.Position.Y + (m_vanillaCheckbox.Size.Y / 2.0f)), null, MyTexts.GetString(MyMedievalTexts.CustomizeFilterScreen_Vanilla_Label), null, 1f, null, null, MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_CENTER);
            vanillaLabel.ApplyStyle(MyGuiSkinManager.Skin.DefaultLabel);
            vanillaLabel.SetToolTip(MyMedievalTexts.CustomizeFilterScreen_Vanilla_Tooltip);
            m_panel.Controls.Add(vanillaLabel);

            //
            // Buttons
            //
            var okButton = new MyGuiControlImageButton("Button", new Vector2(leftX, bottomY), null, null, MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_BOTTOM, null, MyTexts.Get(MyCommonTexts.Ok));
            // OK and Cancel are anchored to the bottom-left and bottom-right inner corners,
            // independent of the rows above.
            okButton.ApplyStyle("DecoratedPanel_Button");
            okButton.ButtonClicked += okButton_ButtonClicked;
            m_panel.Controls.Add(okButton);

            var cancelButton = new MyGuiControlImageButton("Button", new Vector2(rightX, bottomY), null, null, MyGuiDrawAlignEnum.HORISONTAL_RIGHT_AND_VERTICAL_BOTTOM, null, MyTexts.Get(MyCommonTexts.Cancel));
            cancelButton.ApplyStyle("DecoratedPanel_Button");
            cancelButton.ButtonClicked += cancelButton_ButtonClicked;
            m_panel.Controls.Add(cancelButton);
        }

        /// <summary>
        /// Behaves like Cancel: the screen closes and nothing is written to the filter.
        /// </summary>
        private void HandleCloseClicked(MyDecoratedPanel obj)
        {
            CloseScreen();
        }

        /// <summary>
        /// Copies all six control values into the filter in one pass; the combobox keys are cast
        /// straight back to the enums because the keys were created from those same enum values.
        /// </summary>
        private void okButton_ButtonClicked(MyGuiControlImageButton obj)
        {
            m_serverFilterToCustomize.ServerGameMode = (MyServerFilter.GameMode)m_gameModeCombobox.GetSelectedKey();
            m_serverFilterToCustomize.ServerHostType = (MyServerFilter.ServerType)m_serverModeCombobox.GetSelectedKey();
            m_serverFilterToCustomize.VersionMatches = m_gameVersionCheckbox.IsChecked;
            m_serverFilterToCustomize.GameDataMatches = m_gameDataCheckbox.IsChecked;
            m_serverFilterToCustomize.IsInServerGroup = m_groupAllowedCheckbox.IsChecked;
            m_serverFilterToCustomize.VanillaServer = m_vanillaCheckbox.IsChecked;

            CloseScreen();

            // The callback runs after CloseScreen, and it receives the same instance the caller
            // supplied.
            OnFilterUpdated.Invoke(m_serverFilterToCustomize);
        }

        /// <summary>
        /// Discards the edits, because the control values are only ever copied on OK.
        /// </summary>
        private void cancelButton_ButtonClicked(MyGuiControlImageButton obj)
        {
            CloseScreen();
        }

        /// <summary>
        /// Receives the edited filter after the screen has closed.
        /// </summary>
        public delegate void FilterUpdatedCallback(MyServerFilter updatedFilter);
    }

}
