/*
 * Shows a dialog for creating or editing a faction. Textboxes and checkboxes are built only for
 * the sections that the permission flags allow, and the panel's height is added up from the
 * controls actually created. Both constructors first store the starting values and then call
 * RecreateControls, which reads those fields to fill the controls. OK checks the tag and name,
 * copies back the values of whichever controls exist, closes the screen and raises
 * OnFactionEditCompleted with all six values. Fields that had no control keep their starting
 * values. Cancel closes the screen without raising the event.
 */
using Sandbox;
using Sandbox.Game.GUI;
using Sandbox.Game.GUI.Controls;
using Sandbox.Gui.Layouts;
using Sandbox.Gui.Skins;
using Sandbox.Graphics;
using Sandbox.Graphics.GUI;
using Medieval.GameSystems.Factions;
using VRageMath;
using VRage.Library.Utils;
using VRage;
using VRage.Game;
using VRage.Utils;

namespace Medieval.GUI.Ingame.Faction
{
    public class MyHouseEditScreen : MyGuiScreenBase
    {    
        /// <summary>
        /// Subscribers get the final values only through this event. It is raised only from
        /// OnOkClick, after the tag and name checks pass.
        /// </summary>
        public delegate void FactionEditDelegate(string tag, string name, string publicInfo, string privateInfo, bool acceptsMembers, bool autoAcceptMembers);
        public event FactionEditDelegate OnFactionEditCompleted;

        private MyDecoratedPanel m_mainPanel;
        private MyGuiControlTextbox m_textboxShortcut;
        private MyGuiControlTextbox m_textboxName;
        private MyGuiControlTextbox m_textboxPublicInfo;
        private MyGuiControlTextbox m_textboxPrivateInfo;
        private MyGuiControlCheckbox m_checkboxAcceptsMembers;
        private MyGuiControlCheckbox m_checkboxAutoAcceptMembers;

        /// <summary>
        /// Starting values shown in the controls. OnOkClick overwrites each one from its control
        /// when that control was created.
        /// </summary>
        private string m_tag;
        private string m_name;
        private string m_publicInfo;
        private string m_privateInfo;
        private bool m_acceptsMembers;
        private bool m_autoAcceptMembers;

        /// <summary>
        /// Bit flags. A section is built only when every bit of its flag is set.
        /// </summary>
        private FactionPermission m_permissions;

        public MyHouseEditScreen(string tag, string name, string publicInfo, string privateInfo, bool acceptsMembers, bool autoAcceptMembers, FactionPermission permissions) 
            : base(guiCoordinate: new Vector2?(MyGuiManager.ComputeFullscreenGuiCoordinate(alignment: MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER, offsetX: 54, offsetY: 54)),
                   backgroundColor:default(Vector4?), 
                   backgroundScaleFactor:default(Vector2?), 
                   isTopMostScreen:false)
        {  
            this.CanHideOthers = false;
            this.EnabledBackgroundFade = true;
            this.m_isTopScreen = true;

            // These fields must be set before RecreateControls runs, because it reads them to
            // choose the title, the sections and the initial text.
            m_tag = tag;
            m_name = name;
            m_publicInfo = publicInfo;
            m_privateInfo = privateInfo;
            m_acceptsMembers = acceptsMembers;
            m_autoAcceptMembers = autoAcceptMembers;
            m_permissions = permissions;

            // Controls are built here in the constructor, so they exist as soon as the screen is
            // created.
            this.RecreateControls(true);
        }

        /// <summary>
        /// Sets up creation of a new faction. The empty tag makes RecreateControls pick the create
        /// title. Which sections appear depends on which flags DefaultPermissions_Full contains.
        /// </summary>
        public MyHouseEditScreen()
           : base(guiCoordinate: new Vector2?(MyGuiManager.ComputeFullscreenGuiCoordinate(alignment: MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER, offsetX: 54, offsetY: 54)),
                  backgroundColor: default(Vector4?),
                  backgroundScaleFactor: default(Vector2?),
                  isTopMostScreen: false)
        {
            this.CanHideOthers = false;
            this.EnabledBackgroundFade = true;
            this.m_isTopScreen = true;

            m_tag = string.Empty;
            m_name = string.Empty;
            m_publicInfo = string.Empty;
            m_privateInfo = string.Empty;
            // A new faction starts out accepting members, but not accepting them automatically.
            m_acceptsMembers = true;
            m_autoAcceptMembers = false;

            m_permissions = FactionPermission.DefaultPermissions_Full;

            this.RecreateControls(true);
        }

        public override string GetFriendlyName()
        {
            return nameof(MyHouseEditScreen);
        }

        public override void RecreateControls(bool constructor)
        {
            base.RecreateControls(constructor);

            m_mainPanel = new MyDecoratedPanel(MyDecoratedPanel.PanelStyle.WithTitle);
            m_mainPanel.Size = new Vector2(0.5f, 0.5f);
            // The title depends on the tag. A null, empty or whitespace tag gives the create
            // title, while a tag such as "ABC" gives the edit title.
            m_mainPanel.Title = MyTexts.GetString(string.IsNullOrWhiteSpace(m_tag) ? MyMedievalTexts.ScreenCreateFaction_CreateFaction : MyMedievalTexts.ScreenCreateFaction_EditFaction);
            // Controls are stacked vertically with a gap of 5 optimal-size units. The same gap is
            // added per control in the height sum further down.
            m_mainPanel.Layout = new MyVerticalLayoutBehavior(MyHorizontalAlignment.CENTER, m_mainPanel.Padding, 5f / MyGuiConstants.GUI_OPTIMAL_SIZE.Y);
            base.Controls.Add(m_mainPanel);
            // Height starts at the panel's vertical padding plus 45 scaled units. Each section
            // then adds the heights of the controls it creates.
            Vector2 creatingControlsSize = new Vector2(0.5f, m_mainPanel.Padding.VerticalSum + 45f / MyGuiConstants.GUI_OPTIMAL_SIZE.Y);
            // numberOfControls counts the stacked rows so the gaps between them can be added
            // afterwards. focusedControl records the first control created.
            int numberOfControls = 0;
            MyGuiControlBase focusedControl = null;

            // The tag and the name share a single permission, so they appear or disappear
            // together.
            if ((m_permissions & FactionPermission.EditFactionNameAndTag) == FactionPermission.EditFactionNameAndTag)
            {
                MyLabelledControl tagField;
                CreateTextbox(out tagField, out m_textboxShortcut);
                tagField.Label = MyTexts.GetString(MyMedievalTexts.ScreenCreateFaction_CreateFactionTag);
                m_textboxShortcut.Text = m_tag;
                // The textbox stops input at 3 characters. OnOkClick also rejects anything
                // shorter, so the tag must be exactly 3 characters.
                m_textboxShortcut.MaxLength = 3;
                m_textboxShortcut.SetToolTip(MyMedievalTexts.ScreenCreateFaction_CreateFactionTag_Tooltip);
                m_textboxShortcut.Enabled = (m_permissions & FactionPermission.EditFactionNameAndTag) == FactionPermission.EditFactionNameAndTag;

                creatingControlsSize.Y += tagField.Size.Y;

                MyLabelledControl nameField;
                CreateTextbox(out nameField, out m_textboxName);
                nameField.Label = MyTexts.GetString(MyMedievalTexts.ScreenCreateFaction_CreateFactionName);
                m_textboxName.Text = m_name;
                m_textboxName.SetToolTip(MyMedievalTexts.ScreenCreateFaction_CreateFactionName_Tooltip);
                m_textboxName.Enabled = (m_permissions & FactionPermission.EditFactionNameAndTag) == FactionPermission.EditFactionNameAndTag;

                creatingControlsSize.Y += nameField.Size.Y;

                numberOfControls += 2;
                // Because of ??, the first section built keeps focus. The priority is tag, then
                // public info, then private info, then the accepts-members checkbox.
                focusedControl = focusedControl ?? m_textboxShortcut;
            }

            if ((m_permissions & FactionPermission.EditPublicInformation) == FactionPermission.EditPublicInformation)
            {
                MyLabelledControl publicInfoField;
                CreateTextbox(out publicInfoField, out m_textboxPublicInfo);
                publicInfoField.Label = MyTexts.GetString(MyMedievalTexts.ScreenCreateFaction_CreateFactionDescription);
                m_textboxPublicInfo.Text = m_publicInfo;
                m_textboxPublicInfo.SetToolTip(MyMedievalTexts.ScreenCreateFaction_CreateFactionPublicInfo_Tooltip);
                m_textboxPublicInfo.Enabled = (m_permissions & FactionPermission.EditPublicInformation) == FactionPermission.EditPublicInformation;

                creatingControlsSize.Y += publicInfoField.Size.Y;
                numberOfControls += 1;
                focusedControl = focusedControl ?? m_textboxPublicInfo;
            }

            if ((m_permissions & FactionPermission.EditPrivateInformation) == FactionPermission.EditPrivateInformation)
            {
                MyLabelledControl privateInfoField;
                CreateTextbox(out privateInfoField, out m_textboxPrivateInfo);
                privateInfoField.Label = MyTexts.GetString(MyMedievalTexts.ScreenCreateFaction_CreateFactionPrivateInfo);
                m_textboxPrivateInfo.Text = m_privateInfo;
                m_textboxPrivateInfo.SetToolTip(MyMedievalTexts.ScreenCreateFaction_CreateFactionPrivateInfo_Tooltip);
                m_textboxPrivateInfo.Enabled = (m_permissions & FactionPermission.EditPrivateInformation) == FactionPermission.EditPrivateInformation;

                creatingControlsSize.Y += privateInfoField.Size.Y;
                numberOfControls += 1;
                focusedControl = focusedControl ?? m_textboxPrivateInfo;
            }

            // This permission adds two rows, each made of a checkbox with a label placed next to
            // it.
            if ((m_permissions & FactionPermission.AcceptDeny) == FactionPermission.AcceptDeny)
            {
                var acceptsMembersParent = new MyGuiControlParent
                {
                    LayoutStyle = MyGuiControlLayoutStyle.Fit,
                    Size = new Vector2(10f, 60f) / MyGuiConstants.GUI_OPTIMAL_SIZE,
                    Layout = new MyHorizontalLayoutBehavior(MyVerticalAlignment.CENTER, null, 10f / MyGuiConstants.GUI_OPTIMAL_SIZE.X)
                };
                // Each row is inserted into the panel's controls at the DecorationLayer index
                // instead of being appended at the end.
                m_mainPanel.Controls.Insert(m_mainPanel.DecorationLayer, acceptsMembersParent);

                m_checkboxAcceptsMembers = new MyGuiControlCheckbox();
                m_checkboxAcceptsMembers.ApplyStyle(MyGuiSkinManager.Skin.DefaultCheckbox);
                m_checkboxAcceptsMembers.IsChecked = m_acceptsMembers;
                // Only this checkbox has a handler. Toggling it updates the auto-accept checkbox.
                m_checkboxAcceptsMembers.OnCheckedChanged += OnAcceptsMembersChanged;
                m_checkboxAcceptsMembers.LayoutStyle = MyGuiControlLayoutStyle.Manual;
                acceptsMembersParent.Controls.Add(m_checkboxAcceptsMembers);

                // The label's starting point is 0.01 to the right of the checkbox and at the
                // checkbox's vertical middle.
                var acceptsMembersLabel = new MyGuiControlLabel(new Vector2(m_checkboxAcceptsMembers.Position.X + m_checkboxAcceptsMembers.Size.X + 0.01f, m_checkboxAcceptsMembers.Position.Y + m_checkboxAcceptsMembers.Size.Y / 2.0f),
                    text: MyTexts.GetString(MyMedievalTexts.ScreenCreateFaction_AcceptsMembers),
                    originAlign: MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_CENTER);
                acceptsMembersLabel.LayoutStyle = MyGuiControlLayoutStyle.Auto;
                acceptsMembersParent.Controls.Add(acceptsMembersLabel);

                creatingControlsSize.Y += acceptsMembersParent.Size.Y;

                var autoAcceptMembersParent = new MyGuiControlParent
                {
                    LayoutStyle = MyGuiControlLayoutStyle.Fit,
                    Size = new Vector2(10f, 60f) / MyGuiConstants.GUI_OPTIMAL_SIZE,
                    Layout = new MyHorizontalLayoutBehavior(MyVerticalAlignment.CENTER, null, 10f / MyGuiConstants.GUI_OPTIMAL_SIZE.X)
                };
                m_mainPanel.Controls.Insert(m_mainPanel.DecorationLayer, autoAcceptMembersParent);

                // Starts 0.01 below the first checkbox, at the same X position.
                m_checkboxAutoAcceptMembers = new MyGuiControlCheckbox(new Vector2(m_checkboxAcceptsMembers.Position.X, m_checkboxAcceptsMembers.Position.Y + m_checkboxAcceptsMembers.Size.Y + 0.01f));
                m_checkboxAutoAcceptMembers.ApplyStyle(MyGuiSkinManager.Skin.DefaultCheckbox);
                // OnAcceptsMembersChanged runs only when the first box changes, so this box's
                // enabled state is not derived from the initial accepts value here.
                m_checkboxAutoAcceptMembers.IsChecked = m_autoAcceptMembers;
                m_checkboxAutoAcceptMembers.LayoutStyle = MyGuiControlLayoutStyle.Manual;
                autoAcceptMembersParent.Controls.Add(m_checkboxAutoAcceptMembers);

                var acceptAutoMembersLabel = new MyGuiControlLabel(new Vector2(m_checkboxAutoAcceptMembers.Position.X + m_checkboxAutoAcceptMembers.Size.X + 0.01f, m_checkboxAutoAcceptMembers.Position.Y + m_checkboxAutoAcceptMembers.Size.Y / 2.0f),
                    text: MyTexts.GetString(MyMedievalTexts.ScreenCreateFaction_AutoAcceptMembers),
                    originAlign: MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_CENTER);
                acceptAutoMembersLabel.LayoutStyle = MyGuiControlLayoutStyle.Auto;
                autoAcceptMembersParent.Controls.Add(acceptAutoMembersLabel);

                creatingControlsSize.Y += autoAcceptMembersParent.Size.Y;
                numberOfControls += 2;
                focusedControl = focusedControl ?? m_checkboxAcceptsMembers;
            }

            FocusedControl = focusedControl;
            // N rows have N−1 gaps. With all four sections there are 6 controls, so 5 gaps of 5
            // units are added. With no sections the count is 0, and one gap's height is subtracted
            // instead.
            creatingControlsSize.Y += ((float)numberOfControls - 1.0f) * (5.0f / MyGuiConstants.GUI_OPTIMAL_SIZE.Y);

            // The size is set only after every section has been counted, because the buttons below
            // are positioned from the final panel size.
            m_mainPanel.Size = creatingControlsSize;

            var okButton = new MyGuiControlImageButton(
                name: "Button",
                toolTip: null,
                text: MyTexts.Get(MyCommonTexts.Ok),
                textScale: 1f,
                textAlignment: MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER,
                highlightType: MyGuiControlHighlightType.WHEN_ACTIVE,
                onButtonClick: OnOkClick);
            okButton.ApplyStyle("BookButton");         
            // Positions are taken relative to the panel's center. X is a quarter of the width to
            // the left. Y is at the bottom edge, pulled up by half the bottom padding and half the
            // button height. For example, with height 0.4, bottom padding 0.04 and button height
            // 0.05, Y = 0.2 − 0.02 − 0.025 = 0.155.
            okButton.Position = new Vector2((-0.25f) * m_mainPanel.Size.X, (0.5f) * m_mainPanel.Size.Y - (0.5f) * m_mainPanel.Padding.Bottom - (0.5f) * okButton.Size.Y);
            // Ignore keeps the vertical layout from moving the button out of its computed
            // position.
            okButton.LayoutStyle = MyGuiControlLayoutStyle.Ignore;
            m_mainPanel.Controls.Add(okButton);

            var cancelButton = new MyGuiControlImageButton(
                name: "Button",
                toolTip: null,
                text: MyTexts.Get(MyCommonTexts.Cancel),
                textScale: 1f,
                textAlignment: MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER,
                highlightType: MyGuiControlHighlightType.WHEN_ACTIVE,
                onButtonClick: OnCancelClick);
            cancelButton.ApplyStyle("BookButton");
            // Mirrors the OK button at a quarter of the width to the right, with the same Y
            // calculation.
            cancelButton.Position = new Vector2(0.25f * m_mainPanel.Size.X, (0.5f) * m_mainPanel.Size.Y - (0.5f) * m_mainPanel.Padding.Bottom - (0.5f) * cancelButton.Size.Y);
            cancelButton.LayoutStyle = MyGuiControlLayoutStyle.Ignore;
            m_mainPanel.Controls.Add(cancelButton);
        }

        /// <summary>
        /// Creates a labelled wrapper holding an unstyled textbox and adds it to the main panel.
        /// m_mainPanel must already exist. The caller fills in the label, the text and the tooltip.
        /// </summary>
        private void CreateTextbox(out MyLabelledControl labelledControl, out MyGuiControlTextbox childControl)
        {
            // The wrapper's size is 100 by 125 optimal-size units, converted to screen fractions.
            // Its height is what the section adds to the panel height.
            labelledControl = new MyLabelledControl(true)
            {
                LayoutStyle = MyGuiControlLayoutStyle.Fit,
                Size = new Vector2(100f, 1.25f * 100f) / MyGuiConstants.GUI_OPTIMAL_SIZE,
            };
            childControl = new MyGuiControlTextbox()
            {
                LayoutStyle = MyGuiControlLayoutStyle.Auto
            };
            childControl.ApplyStyle("TextboxWithoutBackground");
            childControl.TextScale = 0.9f;
            childControl.SlidingWindowOffset = 0.0005f;
            labelledControl.Child = childControl;
            m_mainPanel.Controls.Insert(m_mainPanel.DecorationLayer, labelledControl);
        }

        /// <summary>
        /// Unchecking accepts-members disables auto-accept and clears it. Checking it again
        /// re-enables auto-accept but leaves it unchecked, so auto-accept is never left on while
        /// members are refused.
        /// </summary>
        private void OnAcceptsMembersChanged(MyGuiControlCheckbox checkbox)
        {
            m_checkboxAutoAcceptMembers.Enabled = checkbox.IsChecked;

            if (!checkbox.IsChecked)
                m_checkboxAutoAcceptMembers.IsChecked = false;
        }

        /// <summary>
        /// Checks run in order: tag, then name. A failure shows an error box and returns with the
        /// screen still open. A valid tag is already stored in m_tag before the name is checked.
        /// </summary>
        protected void OnOkClick(MyGuiControlImageButton sender)
        {
            if (m_textboxShortcut != null)
            {
                // The length must be exactly 3. For example, "AB" fails.
                if (m_textboxShortcut.Text.Length != 3)
                {
                    MyMessageBox.Show(MyCommonTexts.MessageBoxErrorFactionsTag, MyCommonTexts.MessageBoxCaptionError,
                                      MyMessageBoxButtons.OK, MyMessageBoxIcon.Error);
                    return;
                }

                m_tag = m_textboxShortcut.Text;
            }
            
            if (m_textboxName != null)
            {
                // The name must be at least 5 characters. For example, "Keep" (4 characters) fails
                // and "Keeps" passes.
                if (m_textboxName.Text.Length < 5)
                {
                    MyMessageBox.Show(MyCommonTexts.MessageBoxErrorFactionsNameTooShort, MyCommonTexts.MessageBoxCaptionError,
                                      MyMessageBoxButtons.OK, MyMessageBoxIcon.Error);
                    return;
                }

                m_name = m_textboxName.Text;
            }            

            // The screen closes before the remaining controls are read and the event is raised.
            // The reads use the control references kept in fields.
            CloseScreenNow();

            // A null control means its section wasn't built for lack of permission. In that case
            // the starting value passes through unchanged.
            if (m_textboxPublicInfo != null)
                m_publicInfo = m_textboxPublicInfo.Text;

            if (m_textboxPrivateInfo != null)
                m_privateInfo = m_textboxPrivateInfo.Text;

            if (m_checkboxAcceptsMembers != null)
                m_acceptsMembers = m_checkboxAcceptsMembers.IsChecked;

            if (m_checkboxAutoAcceptMembers != null)
                m_autoAcceptMembers = m_checkboxAutoAcceptMembers.IsChecked;

            // Nothing is raised when there are no subscribers. The values are still copied into
            // the fields.
            if (OnFactionEditCompleted != null)
                OnFactionEditCompleted.Invoke(m_tag, m_name, m_publicInfo, m_privateInfo, m_acceptsMembers, m_autoAcceptMembers);
        }

        /// <summary>
        /// Closes without copying any values or raising OnFactionEditCompleted, so subscribers
        /// never learn of the cancelled edit.
        /// </summary>
        protected void OnCancelClick(MyGuiControlImageButton sender)
        {
            CloseScreenNow();
        }
    }
}
