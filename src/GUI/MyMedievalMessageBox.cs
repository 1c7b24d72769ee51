/*
 * Shows a dialog with a caption, an icon beside the body text, and a row of one to three buttons.
 * Each button stores the MyDialogResult it stands for in its UserData. The constructor stores
 * every setting through the properties before calling RecreateControls. RecreateControls measures
 * and wraps the text, sizes the panel, and builds the buttons through CreateButtons. Clicking a
 * button, or confirming while a button has focus, passes that button's result to ResultCallback
 * and closes the screen. Caption and Text push later changes into the panel and label that have
 * already been built.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Sandbox.Game.GUI;
using Sandbox;
using Sandbox.Graphics;
using Sandbox.Graphics.GUI;
using Sandbox.Game;
using Sandbox.Game.Entities;
using Sandbox.Engine;
using VRage.Input;
using VRage;
using VRage.Utils;
using VRageMath;
using VRage.Game.Entity;
using VRage.Game.Input;
using Sandbox.Gui.Skins;
using VRage.Profiler;
using VRage.Game;
using Sandbox.Gui.Styles;
using Sandbox.Game.GUI.Controls;
using Sandbox.Gui.Layouts;
using Sandbox.Gui.Utility;
using VRage.Library.Extensions;
using Medieval.Constants;

namespace Medieval.GUI
{
    public class MyMedievalMessageBox : MyMessageBox
    {
        /// <summary>
        /// This is the same list instance as m_buttons, so its contents change whenever
        /// CreateButtons rebuilds the buttons.
        /// </summary>
        protected IReadOnlyList<MyGuiControlImageButton> MessageBoxButtons => m_buttons;

        /// <summary>
        /// Indexes 0 to 2 follow the order the buttons are created, which is the order
        /// DefaultButton Button1 to Button3 and SetButtonText refer to; a capacity of 3 fits the
        /// largest button set.
        /// </summary>
        private List<MyGuiControlImageButton> m_buttons = new List<MyGuiControlImageButton>(3);

        private MyDecoratedPanel m_panel;
        private MyGuiControlParent m_iconLabelContainer;
        private MyGuiControlImage m_icon;
        private MyGuiControlLabel m_label;
        private MyGuiControlParent m_buttonContainer;
        /// <summary>
        /// Both start empty rather than null, so the inequality checks in the setters compare
        /// against a real string before any control exists.
        /// </summary>
        private string m_caption = string.Empty;
        private string m_text = string.Empty;

        public string Caption
        {
            get => m_caption;
            set
            {
                // Before RecreateControls has created m_panel, the value is only stored;
                // RecreateControls copies Caption into the new panel's Title when it builds it.
                if (m_caption != value)
                {
                    m_caption = value;
                    if (m_panel != null) m_panel.Title = m_caption;
                }
            }
        }

        public override string Text
        {
            get => m_text;
            set
            {
                if (m_text != value)
                {
                    m_text = value;
                    // Before the label exists the value is only stored and picked up by
                    // RecreateControls; afterwards the label is re-wrapped to its current width,
                    // because the width chosen in RecreateControls is not recomputed here.
                    if (m_label != null)
                    {
                        m_label.Text = m_text;
                        m_label.Wordwrap(m_label.Size.X);
                    }
                }
            }
        }

        public MyMedievalMessageBox(string text, string caption, MyMessageBoxButtons buttons, MyMessageBoxIcon icon, MyMessageBoxDefaultButton defaultButton, ResultDelegate resultCallback)
            : base()
        {
            CanHideOthers = false;
            EnabledBackgroundFade = true;
            m_isTopScreen = true;

            // All settings are assigned before RecreateControls, because building reads Caption,
            // Text, Buttons and DefaultButton.
            Caption = caption;
            Text = text;
            Buttons = buttons;
            Icon = icon;
            DefaultButton = defaultButton;
            ResultCallback = resultCallback;

            RecreateControls(true);
            // Confirmation is hooked only after the buttons exist, because HandleConfirmation
            // looks for the focused entry in m_buttons.
            OnConfirmationCallback = HandleConfirmation;
        }

        public override string GetFriendlyName()
        {
            return "Message Box";
        }

        protected override void SetupInput()
        {
            base.SetupInput();
        }

        /// <summary>
        /// Keeps the screen and the panel the same size; m_panel is null until RecreateControls has
        /// run.
        /// </summary>
        protected void UpdateSize(Vector2 size)
        {
            Size = size;
            m_panel.Size = size;
        }

        public override void RecreateControls(bool constructor)
        {
            base.RecreateControls(constructor);

            // If the skin defines no "Body" style, the text is measured with the skin's default
            // font style.
            MyFontStyle bodyStyle;
            if (!MyGuiSkinManager.Skin.FontStyles.TryGetValue(MyStringId.GetOrCompute("Body"), out bodyStyle))
            {
                bodyStyle = MyGuiSkinManager.Skin.DefaultFontStyle;
            }

            // The button count is needed before any button exists, both for the minimum width and
            // for CreateButtons; OK and any unlisted value give one button.
            int nrButtons = 1;
            switch (Buttons)
            {
                case MyMessageBoxButtons.ABORTRETRYIGNORE:
                case MyMessageBoxButtons.YESNOCANCEL:
                    nrButtons = 3;
                    break;
                case MyMessageBoxButtons.RETRYCANCEL:
                case MyMessageBoxButtons.YESNO:
                case MyMessageBoxButtons.OKCANCEL:
                    nrButtons = 2;
                    break;
                default:
                    nrButtons = 1;
                    break;
            }

            // Width of a row of 200-unit buttons with 15-unit gaps, in normalized units; for three
            // buttons that is 3*200 + 2*15 = 630 units divided by the optimal GUI width.
            float minWidth = (200f * nrButtons + (nrButtons - 1) * 15f) / MyGuiConstants.GUI_OPTIMAL_SIZE.X;
            Vector2 textSize = MyFontHelper.MeasureString(bodyStyle, Text);
            var textBuilder = new StringBuilder(Text);
            // Text wider than 0.7 is wrapped at 0.68, slightly narrower than the limit, and
            // measured again to get its wrapped height; the width is then fixed at 0.7.
            if (textSize.X > 0.7f)
            {
                textBuilder.Autowrap(0.68f, bodyStyle.Font, bodyStyle.Size);
                textSize = MyFontHelper.MeasureString(bodyStyle, textBuilder);
                textSize.X = 0.7f;
            }

            // Keeps the text area at least as wide as the button row, so short messages do not
            // produce a panel narrower than its buttons.
            if (textSize.X < minWidth)
            {
                textSize.X = minWidth;
            }

            // Each call builds a new panel; its Padding is read once and reused for the panel size
            // and the layout margin below.
            m_panel = new MyDecoratedPanel(MyDecoratedPanel.PanelStyle.MessageBox);
            var panelPadding = m_panel.Padding;

            m_panel.Title = Caption;
            Controls.Add(m_panel);
            m_iconLabelContainer = new MyGuiControlParent
            {
                LayoutStyle = MyGuiControlLayoutStyle.Horizontal
            };
            m_panel.Controls.Insert(m_panel.DecorationLayer, m_iconLabelContainer);

            // The icon is a fixed 64 by 64 unit image, and the same texture is set for every Icon
            // value.
            m_icon = new MyGuiControlImage
            {
                Size = new Vector2(64f, 64f) / MyGuiConstants.GUI_OPTIMAL_SIZE
            };
            m_icon.SetTexture(@"Textures/GUI/Controls/button_info_symbol.png");
            m_iconLabelContainer.Controls.Add(m_icon);

            m_label = new MyGuiControlLabel();
            m_label.ApplyStyle("ContextMenuLabel");
            m_label.LayoutStyle = MyGuiControlLayoutStyle.Horizontal;
            // The label is capped at 0.7 in both directions, and content beyond that is ellipsized
            // and clipped.
            m_label.MaxSize = new Vector2(0.7f, 0.7f);
            m_label.AutoEllipsis = true;
            // The label gets the wrapped text from textBuilder, not the raw Text.
            m_label.Text = textBuilder.ToString();
            m_label.Size = textSize;
            m_label.ScissorContent = true;
            m_iconLabelContainer.Controls.Add(m_label);
            // The extra 65 units cover the layout applied further down: a 30-unit margin on each
            // side plus the 5-unit spacing between icon and label (30 + 30 + 5). The row height is
            // the taller of the icon and the label.
            m_iconLabelContainer.Size = new Vector2(
                m_icon.Size.X + m_label.Size.X + 65f / MyGuiConstants.GUI_OPTIMAL_SIZE.X,
                Math.Max(m_icon.Size.Y, m_label.Size.Y));

            // This width is only provisional; CreateButtons overwrites it with the exact width of
            // the button row.
            m_buttonContainer = new MyGuiControlParent
            {
                Size = new Vector2(textSize.X, 90f / MyGuiConstants.GUI_OPTIMAL_SIZE.Y),
                LayoutStyle = MyGuiControlLayoutStyle.Horizontal
            };
            m_panel.Controls.Insert(m_panel.DecorationLayer, m_buttonContainer);

            // This must run after m_buttonContainer exists, because the buttons are added to it.
            // The switch below indexes m_buttons and relies on CreateButtons having made nrButtons
            // entries.
            CreateButtons(nrButtons);
            switch (Buttons)
            {
                case MyMessageBoxButtons.OK:
                    m_buttons[0].Text = MyTexts.GetString(MyCommonTexts.Ok);
                    m_buttons[0].UserData = MyDialogResult.OK;
                    break;
                case MyMessageBoxButtons.OKCANCEL:
                    m_buttons[0].Text = MyTexts.GetString(MyCommonTexts.Ok);
                    m_buttons[1].Text = MyTexts.GetString(MyCommonTexts.Cancel);
                    m_buttons[0].UserData = MyDialogResult.OK;
                    m_buttons[1].UserData = MyDialogResult.Cancel;
                    break;
                case MyMessageBoxButtons.ABORTRETRYIGNORE:
                    m_buttons[0].Text = MyTexts.GetString(MyCommonTexts.Abort);
                    m_buttons[1].Text = MyTexts.GetString(MyCommonTexts.Retry);
                    m_buttons[2].Text = MyTexts.GetString(MyCommonTexts.Cancel);
                    m_buttons[0].UserData = MyDialogResult.Abort;
                    m_buttons[1].UserData = MyDialogResult.Retry;
                    m_buttons[2].UserData = MyDialogResult.Cancel;
                    break;
                case MyMessageBoxButtons.YESNOCANCEL:
                    m_buttons[0].Text = MyTexts.GetString(MyCommonTexts.Yes);
                    m_buttons[1].Text = MyTexts.GetString(MyCommonTexts.No);
                    m_buttons[2].Text = MyTexts.GetString(MyCommonTexts.Cancel);
                    m_buttons[0].UserData = MyDialogResult.Yes;
                    m_buttons[1].UserData = MyDialogResult.No;
                    m_buttons[2].UserData = MyDialogResult.Cancel;
                    break;
                case MyMessageBoxButtons.YESNO:
                    m_buttons[0].Text = MyTexts.GetString(MyCommonTexts.Yes);
                    m_buttons[1].Text = MyTexts.GetString(MyCommonTexts.No);
                    m_buttons[0].UserData = MyDialogResult.Yes;
                    m_buttons[1].UserData = MyDialogResult.No;
                    break;
                case MyMessageBoxButtons.RETRYCANCEL:
                    m_buttons[0].Text = MyTexts.GetString(MyCommonTexts.Retry);
                    m_buttons[1].Text = MyTexts.GetString(MyCommonTexts.Cancel);
                    m_buttons[0].UserData = MyDialogResult.Retry;
                    m_buttons[1].UserData = MyDialogResult.Cancel;
                    break;
            }

            // The focused button is the one HandleConfirmation acts on when the screen is
            // confirmed.
            switch (DefaultButton)
            {
                case MyMessageBoxDefaultButton.Button1:
                    FocusedControl = m_buttons[0];
                    break;
                case MyMessageBoxDefaultButton.Button2:
                    FocusedControl = m_buttons[1];
                    break;
                case MyMessageBoxDefaultButton.Button3:
                    FocusedControl = m_buttons[2];
                    break;
            }

            // The panel is as wide as the wider of the text area and the icon-and-label row. Its
            // height stacks the padding, the icon-and-label row and the button row.
            float panelWidth = Math.Max(textSize.X, m_iconLabelContainer.Size.X);
            m_panel.Size = new Vector2(panelPadding.HorizontalSum + panelWidth,
                panelPadding.VerticalSum + m_iconLabelContainer.Size.Y + m_buttonContainer.Size.Y);
            m_iconLabelContainer.Layout = new MyHorizontalLayoutBehavior(
                verticalAlignment: MyVerticalAlignment.Center,
                margin:
                    new MyGuiBorderThickness(30f / MyGuiConstants.GUI_OPTIMAL_SIZE.X, 0f),
                spacing: 5f / MyGuiConstants.GUI_OPTIMAL_SIZE.X);
            m_buttonContainer.Layout = new MyHorizontalLayoutBehavior(spacing: 15f / MyGuiConstants.GUI_OPTIMAL_SIZE.X);
            // The vertical layout adds a 0.02 border on top of the panel padding and puts 15 units
            // between the icon-and-label row and the button row.
            m_panel.Layout = new MyVerticalLayoutBehavior(
                margin: panelPadding + new MyGuiBorderThickness(0f, 0f, 0.02f, 0f),
                spacing: 15f / MyGuiConstants.GUI_OPTIMAL_SIZE.Y);
        }

        /// <summary>
        /// Removes the previous buttons from the container and clears the list before creating new
        /// ones. New buttons are 200 by 50 units, start with empty text, and are wired to
        /// HandleButtonClick. The container is then sized to fit them; for two buttons that is
        /// 2*200 + 15 = 415 units wide and 90 units tall.
        /// </summary>
        private void CreateButtons(int nrButtons)
        {
            foreach (var button in m_buttons)
            {
                m_buttonContainer.Controls.Remove(button, true);
            }

            m_buttons.Clear();
            Vector2 buttonSize = new Vector2(200f, 50f) / MyGuiConstants.GUI_OPTIMAL_SIZE;

            for (int i = 0; i < nrButtons; i++)
            {
                var button = new MyGuiControlImageButton();
                button.ApplyStyle("DecoratedPanel_Button_Small");
                button.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_RIGHT_AND_VERTICAL_TOP;
                button.Size = buttonSize;
                button.Text = string.Empty;
                button.ButtonClicked += HandleButtonClick;
                m_buttons.Add(button);
                m_buttonContainer.Controls.Add(button);
            }

            m_buttonContainer.Size = new Vector2(nrButtons * buttonSize.X + (nrButtons - 1) * (15f / MyGuiConstants.GUI_OPTIMAL_SIZE.X),
                90f / MyGuiConstants.GUI_OPTIMAL_SIZE.Y);
        }

        private void HandleButtonClick(MyGuiControlImageButton obj)
        {
            // The result comes from the UserData that RecreateControls assigned. The screen closes
            // even when no callback is set.
            MyDialogResult answer = (MyDialogResult)obj.UserData;
            ResultCallback?.Invoke(answer);
            CloseScreen();
        }

        public override void SetButtonText(int buttonIndex, MyStringId text)
        {
            // Resolves the localized string and delegates to the string overload.
            SetButtonText(buttonIndex, MyTexts.GetString(text));
        }

        public override void SetButtonText(int buttonIndex, string text)
        {
            // Indexes outside the current buttons are ignored. Any text set here is replaced the
            // next time RecreateControls relabels the buttons.
            if (buttonIndex < 0 || buttonIndex >= m_buttons.Count)
            {
                return;
            }

            m_buttons[buttonIndex].Text = text;
        }

        private void HandleConfirmation()
        {
            // Only a focused button answers a confirmation; when none has focus nothing happens
            // and the screen stays open.
            foreach (var control in m_buttons)
            {
                if (control.HasFocus)
                {
                    MyDialogResult answer = (MyDialogResult)control.UserData;
                    ResultCallback?.Invoke(answer);
                    CloseScreen();
                    return;
                }
            }
        }

        public void SetupCloseOnHelp()
        {
            // After this call, the help-screen input action closes the box, through the adapter
            // overload below.
            m_inputContext.RegisterAction(MyInputActionConstants.HelpScreen, CloseScreen);
        }

        /// <summary>
        /// Matches the input-action delegate signature; the event data is not used.
        /// </summary>
        private void CloseScreen(ref MyInputContext.ActionEvent action)
        {
            CloseScreen();
        }
    }
}
