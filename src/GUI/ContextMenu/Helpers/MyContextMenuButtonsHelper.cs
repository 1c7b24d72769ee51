using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Medieval.GUI.ContextMenu.DataSources;
using ObjectBuilders.Definitions.GUI;
using Sandbox.Gui.Skins;
using Sandbox.Graphics;
using Sandbox.Graphics.GUI;
using VRage;
using VRage.Utils;
using VRageMath;

namespace Medieval.GUI.ContextMenu.Helpers
{
    /// <summary>
    /// Helper class to create standard buttons for context menu controllers.
    /// </summary>
    public class MyContextMenuButtonsHelper
    {
        /// <summary>
        /// The controller whose menu context supplies the data sources and whose actions the
        /// buttons run.
        /// </summary>
        private MyContextMenuController m_parent;

        /// <summary>
        /// A button's Index equals its position in this list, and the click handler relies on that.
        /// </summary>
        private List<ButtonData> m_buttons = new List<ButtonData>();


        /// <summary>
        /// Constructs a new instance of this helper.
        /// </summary>
        /// <param name="parent">The controller owning this class</param>
        public MyContextMenuButtonsHelper(MyContextMenuController parent)
        {
            m_parent = parent;
        }

        /// <summary>
        /// Creates a button from a button definition.
        /// </summary>
        /// <param name="buttonDef">Button definition.</param>
        /// <param name="buttonSize">Button size.</param>
        /// <param name="pos">Button position.</param>
        /// <param name="onButtonClicked">Additional handler called after the default click handling.</param>
        /// <returns>A new button.</returns>
        public MyGuiControlImageButton CreateButton(MyObjectBuilder_ContextMenuControllerDefinition.ButtonDefinition buttonDef, Vector2 buttonSize, Vector2 pos = default, Action<MyGuiControlImageButton> onButtonClicked = null)
        {
            MyContextMenuAction action = MyContextMenuFactory.CreateContextMenuAction(m_parent, buttonDef.Action);

            // The last argument is the button index used to find its ButtonData on click.
            MyGuiControlImageButton button = new MyGuiControlImageButton("Button",
                pos,
                buttonSize,
                null,
                MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER,
                null,
                null,
                1f,
                MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER,
                MyGuiControlHighlightType.WHEN_ACTIVE,
                onButtonClicked == null
                    ? (Action<MyGuiControlImageButton>)OnButtonClicked
                    : b =>
                    {
                        OnButtonClicked(b);
                        onButtonClicked(b);
                    },
                GuiSounds.MouseClick,
                m_buttons.Count);

            // Set the button display text
            button.Text = MyTexts.GetString(buttonDef.TextId);

            // Set the button instructions
            string text = MyTexts.GetString(buttonDef.TooltipId);
            button.SetToolTip(text);

            // Create the condition, to check at each update if the button
            // should be able to be clicked.
            MyContextMenuCondition condition = MyContextMenuFactory.CreateContextMenuCondition(m_parent, buttonDef.EnabledCondition);

            // Assign the action to the button.
            if (action != null)
                action.SetAssociatedControl(button);

            // If the button has a style, apply it.
            if (MyGuiSkinManager.Skin != null)
            {
                MyGuiControlImageButton.StyleDefinition buttonStyle;
                // A missing style or icon simply leaves the button with its defaults.
                MyGuiSkinManager.Skin.ButtonStyles.TryGetValue(buttonDef.StyleNameId, out buttonStyle);
                if (buttonStyle != null)
                    button.ApplyStyle(buttonStyle);

                MyGuiSkinDefinition.IconStyleDefinition icon;
                if (MyGuiSkinManager.Skin.IconStyles.TryGetValue(buttonDef.IconId, out icon))
                    button.Icon = (MyGuiControlImageButton.ButtonIcon)icon;
            }

            // Get the data sources for the button.
            IMySingleValueDataSource<bool> dataSource = null;
            // A button without a DataId has no toggle state to show or change.
            if (buttonDef.DataId != MyStringId.NullOrEmpty)
                dataSource = m_parent.Menu.Context.GetDataSource<IMySingleValueDataSource<bool>>(buttonDef.DataId);

            IMySingleValueDataSource<string> textDataSource = null;
            if (buttonDef.TextDataId != MyStringId.NullOrEmpty)
                textDataSource = m_parent.Menu.Context.GetDataSource<IMySingleValueDataSource<string>>(buttonDef.TextDataId);

            // Create the data as a struct.
            ButtonData data = new ButtonData()
            {
                Definition = buttonDef,
                Action = action,
                Condition = condition,
                Button = button,
                DataSource = dataSource,
                TextDataSource = textDataSource,
                GroupId = buttonDef.ButtonGroupId
            };
            // Checked before adding, so a button is disabled from its first frame.
            CheckButtonCondition(data);
            m_buttons.Add(data);

            return button;
        }

        /// <summary>
        /// Checks the condition and toggles button state.
        /// </summary>
        /// <param name="data">The button's data struct.</param>
        private static void CheckButtonCondition(ButtonData data)
        {
            // If the button has a condition, check it.
            if (data.Condition != null)
            {
                // The button is disabled while the condition is false and enabled again once it
                // becomes true.
                if (!(bool)data.Condition)
                {
                    data.Button.Enabled = false;

                    string descr = string.Empty;
                    if (!string.IsNullOrWhiteSpace(data.Condition.DisabledDescription))
                    {
                        // Falls back to the raw description text when it has no translation.
                        descr = MyTexts.GetString(data.Condition.DisabledDescription);
                        if (string.IsNullOrWhiteSpace(descr))
                            descr = data.Condition.DisabledDescription;
                    }

                    // Rebuilt from the base tooltip on each update, so the description is never
                    // appended twice.
                    string tooltip = MyTexts.GetString(data.Definition.TooltipId);
                    if (!string.IsNullOrWhiteSpace(descr))
                        tooltip += "\n\n" + descr;
                    data.Button.SetToolTip(tooltip);
                }
                else
                {
                    data.Button.Enabled = true;
                    data.Button.SetToolTip(MyTexts.GetString(data.Definition.TooltipId));
                }
            }
        }

        /// <summary>
        /// Updates the buttons.
        /// </summary>
        public void Update()
        {
            foreach (ButtonData data in m_buttons)
            {
                CheckButtonCondition(data);

                // The data source overrides the checked state on every update, including any set
                // by a click.
                if (data.DataSource != null)
                    data.Button.Checked = data.DataSource.GetData();
                if (data.TextDataSource != null)
                    data.Button.Text = data.TextDataSource.GetData();
            }
        }

        /// <summary>
        /// Called when a button is clicked.
        /// </summary>
        /// <param name="button">The clicked button.</param>
        protected void OnButtonClicked(MyGuiControlImageButton button)
        {
            ButtonData data = m_buttons[button.Index];

            MyStringId group = data.GroupId;
            if (group != MyStringId.NullOrEmpty)
            {
                for (int i = 0; i < m_buttons.Count; i++)
                {
                    ButtonData otherData = m_buttons[i];
                    // Buttons in the same group act like radio buttons: the others are unchecked.
                    if (otherData.GroupId == group)
                    {
                        if (otherData.Button != button)
                            otherData.Button.Checked = false;
                    }
                }
            }

            // The toggle flips before the action runs, so the action sees the new value.
            if (data.DataSource != null)
                data.DataSource.SetData(!data.DataSource.GetData());

            MyContextMenuAction action = data.Action;
            if (action != null)
                action.Run();
        }

        /// <summary>
        /// Single button element.
        /// </summary>
        private struct ButtonData
        {
            public MyObjectBuilder_ContextMenuControllerDefinition.ButtonDefinition Definition;
            public MyContextMenuAction Action;
            public MyContextMenuCondition Condition;
            public MyGuiControlImageButton Button;
            public MyStringId GroupId;
            public IMySingleValueDataSource<bool> DataSource;
            public IMySingleValueDataSource<string> TextDataSource;
        }
    }
}
