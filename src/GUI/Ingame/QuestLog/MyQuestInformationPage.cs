/*
 * Shows one quest inside a book page: a preview image, the title, a scrollable column of step
 * texts and images, and an abandon button. DisplayQuest stores a definition and an optional
 * running quest, and RefreshDisplayedQuest rebuilds the column from them. Between OnPageOpened and
 * OnPageClosed the page listens to the static quest-completion event and clears or redraws itself
 * when the shown quest ends. AddQuestStep adds controls and grows m_totalHeight, and
 * RefreshDisplayedQuest then uses that total to size the column and stack the controls. Abandoning
 * goes through a yes/no message box before the quest's owner is asked to drop it.
 */
using System.Collections.Generic;
using System.Text;
using Medieval.Definitions.Quests;
using Medieval.Entities.Components.Quests;
using Medieval.GUI.Ingame.Common;
using Sandbox.Game.GUI;
using Sandbox.Graphics;
using Sandbox.Graphics.GUI;
using Sandbox.Gui.Skins;
using VRage;
using VRage.Utils;
using VRageMath;

namespace Medieval.GUI.Ingame.QuestLog
{
    public class MyQuestInformationPage : MyBookPage
    {
        public delegate void QuestTrackingChangedDelegate(MyStringHash questArcId, MyStringHash questId);

        public event QuestTrackingChangedDelegate OnQuestAbandoned;

        public readonly MyStringId DefaultButtonStyleId = MyStringId.GetOrCompute("BookButton");
        public readonly MyStringId TextLabelStyleId = MyStringId.GetOrCompute("QuestInformationText");

        /// <summary>
        /// Filled from the current skin in the constructor; they stay at their default values if
        /// there is no skin or the style key is missing.
        /// </summary>
        private MyGuiControlImageButton.StyleDefinition m_defaultButtonStyle;
        private MyGuiControlLabel.StyleDefinition m_textLabelStyle;

        private MyGuiControlImage m_questPreviewImage;
        private MyGuiControlImageButton m_abandonQuestButton;
        private MyGuiControlParent m_questInformation;
        private MyGuiControlScrollablePanel m_questInformationPanel;

        private MyQuestDefinition m_displayedQuestDefinition;
        private MyQuest m_displayedQuest;

        /// <summary>
        /// Running height of everything AddQuestStep has put in m_questInformation since the last
        /// rebuild; RefreshDisplayedQuest resets it to zero and later sizes the column from it.
        /// </summary>
        private float m_totalHeight;

        public MyQuestInformationPage() : base(true)
        {
            var skin = MyGuiSkinManager.Skin;

            if (skin != null)
            {
                skin.ButtonStyles.TryGetValue(DefaultButtonStyleId, out m_defaultButtonStyle);
                skin.LabelStyles.TryGetValue(TextLabelStyleId, out m_textLabelStyle);
            }
            
            // The image is centred vertically at first so that the position below puts its top
            // edge at the page's top, and then its origin is switched to the top edge;
            // OnSizeChanged moves it under the title later.
            m_questPreviewImage = new MyGuiControlImage(size: new Vector2(Size.X, 100f / MyGuiConstants.GUI_OPTIMAL_SIZE.Y), originAlign: MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER);
            m_questPreviewImage.SetTexture("Textures\\GUI\\Book\\QuestBook_Quest_Thumbnail.png");
            m_questPreviewImage.Position = new Vector2(0f, (-Size.Y / 2f) + (m_questPreviewImage.Size.Y / 2f));
            m_questPreviewImage.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_TOP;

            Controls.Add(m_questPreviewImage);
            
            m_questInformation = new MyGuiControlParent();

            // Placed just under the title with a 0.01 gap; OnSizeChanged later shrinks it to fit
            // between the preview image and the abandon button.
            m_questInformationPanel = new MyGuiControlScrollablePanel(m_questInformation)
            {
                OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_TOP,
                Size = new Vector2(Size.X, Size.Y - (m_titleLabel.Size.Y + 0.01f)),
                Position = new Vector2(0f, m_titleLabel.Position.Y + m_titleLabel.Size.Y + 0.01f),
                ScrollbarVEnabled = true,
                ScrollBarOffset = new Vector2(16f / MyGuiConstants.GUI_OPTIMAL_SIZE.X, 0f),
                ScrollbarColor = new Color(255, 225, 178)
            };

            m_questInformationPanel.ApplyScrollbarVStyle(MyStringId.GetOrCompute("BookVScrollbarThumb"), MyStringId.GetOrCompute("BookVScrollbarThumbHighlight"), MyStringId.GetOrCompute("BookVScrollbarBackground"));
            
            Controls.Add(m_questInformationPanel);

            m_abandonQuestButton = new MyGuiControlImageButton();
            m_abandonQuestButton.ApplyStyle(m_defaultButtonStyle);
            m_abandonQuestButton.Text = MyTexts.GetString(MyMedievalTexts.QuestInformation_AbandonQuest);
            m_abandonQuestButton.SetToolTip(MyMedievalTexts.QuestInformation_AbandonQuest_Tooltip);
            m_abandonQuestButton.ShowTooltipWhenDisabled = true;
            m_abandonQuestButton.Size = new Vector2(180f, 40f) / MyGuiConstants.GUI_OPTIMAL_SIZE;
            // Bottom-left corner of the page: half the button's size is added back because its
            // position is its centre.
            m_abandonQuestButton.Position = new Vector2(-Size.X / 2f + m_abandonQuestButton.Size.X / 2f, Size.Y / 2f - m_abandonQuestButton.Size.Y / 2f);
            m_abandonQuestButton.ButtonClicked += m_abandonQuestButton_ButtonClicked;
            Controls.Add(m_abandonQuestButton);

            m_questInformation.Size = new Vector2(m_questInformationPanel.Size.X - m_questInformationPanel.ScrollbarVSizeX, 100f / MyGuiConstants.GUI_OPTIMAL_SIZE.Y);
            
            // Called last because it sets the visibility of the image, button and column built
            // above, so the page starts hidden with an empty title.
            ClearQuest();
        }

        protected override void OnSizeChanged()
        {
            base.OnSizeChanged();

            m_questPreviewImage.Size = new Vector2(Size.X, 100f / MyGuiConstants.GUI_OPTIMAL_SIZE.Y);
            m_questPreviewImage.Position = new Vector2(0f, m_titleLabel.Position.Y + m_titleLabel.Size.Y + 0.01f);

            // Height is the page minus the title, preview and button heights, each with its 0.01
            // gap, minus one more 0.01, so the panel fills exactly the space between preview and
            // button.
            m_questInformationPanel.Size = new Vector2(Size.X, Size.Y - (m_titleLabel.Size.Y + 0.01f) - (m_questPreviewImage.Size.Y + 0.01f) - (m_abandonQuestButton.Size.Y + 0.01f) - 0.01f);
            m_questInformationPanel.Position = new Vector2(0f, m_questPreviewImage.Position.Y + m_questPreviewImage.Size.Y + 0.01f);

            m_abandonQuestButton.Position = new Vector2(-Size.X / 2f + m_abandonQuestButton.Size.X / 2f, Size.Y / 2f - m_abandonQuestButton.Size.Y / 2f);
        }

        public override void OnPageOpened()
        {
            base.OnPageOpened();

            // Redraws whatever was stored before, so a quest set while the page was closed, or one
            // that changed meanwhile, is shown in its current state.
            DisplayQuest(m_displayedQuestDefinition, m_displayedQuest);
            // The event is static, so this handler stays attached until OnPageClosed removes it;
            // opening twice without closing would attach it twice.
            MyQuestEntityComponent.OnQuestCompleted += MyQuestEntityComponent_OnQuestCompleted;
        }

        private void MyQuestEntityComponent_OnQuestCompleted(MyQuestEntityComponent questComponent, MyStringHash questSubtypeId, CompletionCause completionCause)
        {
            // Matching uses only the quest subtype id, not which quest component raised the event.
            if (completionCause == CompletionCause.LastStepCompleted)
            {
                if (m_displayedQuestDefinition != null && m_displayedQuestDefinition.Id.SubtypeId == questSubtypeId)
                {
                    // A quest finished through its last step is removed from the page completely,
                    // leaving it blank with an empty title.
                    ClearQuest();
                }
            }
            else if (m_displayedQuestDefinition != null && m_displayedQuestDefinition.Id.SubtypeId == questSubtypeId)
            {
                // For any other cause, on the displayed quest, the quest instance is dropped but the
                // definition stays. The page then shows every step as completed and hides the
                // abandon button.
                m_displayedQuest = null;
                RefreshDisplayedQuest();
            }
        }
        
        public override void OnPageClosed()
        {
            base.OnPageClosed();
            // Must pair with the subscription in OnPageOpened.
            MyQuestEntityComponent.OnQuestCompleted -= MyQuestEntityComponent_OnQuestCompleted;
        }

        public override IReadOnlyList<MyBookmark> GetBookmarks()
        {
            // Each call returns a new empty list.
            var result = new List<MyBookmark>();

            return result;
        }

        public void DisplayQuest(MyQuestDefinition questDefinition, MyQuest quest)
        {
            m_displayedQuestDefinition = questDefinition;
            m_displayedQuest = quest;

            // Either argument may be null: a null definition hides everything, and a null quest
            // shows every step as completed.
            RefreshDisplayedQuest();
        }

        public void RefreshDisplayedQuest()
        {
            if (m_displayedQuestDefinition == null)
            {
                m_questPreviewImage.Visible = false;
                m_abandonQuestButton.Visible = false;
                m_questInformation.Visible = false;
                return;
            }

            m_questPreviewImage.Visible = true;
            // Abandoning needs a live quest instance to act on, so a definition alone never shows
            // the button.
            m_abandonQuestButton.Visible = m_displayedQuest != null && m_displayedQuestDefinition.IsAbandonable;
            m_questInformation.Visible = true;

            if (m_displayedQuestDefinition != null && m_displayedQuestDefinition.Icons != null && m_displayedQuestDefinition.Icons.Length > 0)
            {
                // Only the first icon is used; without icons the default thumbnail is restored,
                // because the image may still hold the texture of a previous quest.
                m_questPreviewImage.SetTexture(m_displayedQuestDefinition.Icons[0]);
            }
            else
            {
                m_questPreviewImage.SetTexture("Textures\\GUI\\Book\\QuestBook_Quest_Thumbnail.png");
            }

            SetTitle(m_displayedQuestDefinition.DisplayNameText);

            // Every rebuild starts from an empty column, so refreshing repeatedly does not stack
            // duplicate steps.
            m_questInformation.Controls.Clear(true);

            m_totalHeight = 0;
            m_questInformation.Size = new Vector2(m_questInformationPanel.Size.X - m_questInformationPanel.ScrollbarVSizeX, m_totalHeight);

            for (int i = 0; i < m_displayedQuestDefinition.Steps.Count; i++)
            {
                var stepDefinition = m_displayedQuestDefinition.Steps[i];

                // Steps before the current index are shown as done, the current step uses the live
                // quest's text and condition, and the break hides all later steps. With no quest
                // instance, or a current index past the last step, every step is shown as
                // completed.
                if (m_displayedQuest != null && m_displayedQuest.CurrentStepIndex == i)
                {
                    var description = MyKeysToString.ProcessString(m_displayedQuest.CurrentStepDescriptionFull);
                    var conditionTexts = m_displayedQuest.CurrentStepCondition.GetDescription();

                    AddQuestStep(description, stepDefinition.Images, conditionTexts);

                    break;
                }
                else
                {
                    var description = MyKeysToString.ProcessString(m_displayedQuestDefinition.Steps[i].FullDescriptionText);
                    var conditionTexts = new List<string>();

                    if (m_displayedQuestDefinition.Steps[i].Condition != null)
                    {
                        conditionTexts = m_displayedQuestDefinition.Steps[i].Condition.GetCompletedDescription();
                    }

                    AddQuestStep(description, stepDefinition.Images, conditionTexts);
                }
            }

            m_questInformationPanel.RefreshInternals();
            // Scrolling to the bottom keeps the newest, current step in view.
            m_questInformationPanel.ScrollToBottom();
            m_questInformation.Size = new Vector2(m_questInformationPanel.Size.X - m_questInformationPanel.ScrollbarVSizeX, m_totalHeight);

            // AddQuestStep's positions are overwritten here. Every control has a top origin, so
            // stacking starts at minus half the total height. For example, a total of 0.6 with
            // controls 0.2, 0.3 and 0.1 high places them at -0.3, -0.1 and 0.2. This relies on
            // Controls keeping the order in which they were added.
            var accumulatedHeight = -m_totalHeight / 2f;

            foreach (var control in m_questInformation.Controls)
            {
                control.Position = new Vector2(control.Position.X, accumulatedHeight);

                accumulatedHeight += control.Size.Y;
            }
        }

        private void AddQuestStep(string description, IEnumerable<string> images, List<string> conditionTexts)
        {
            // Width inside the scrollbar with a 0.01 margin; the padded width is 20 optimal-size
            // pixels narrower for the indented condition text.
            var controlWidth = m_questInformationPanel.Size.X - m_questInformationPanel.ScrollbarVSizeX - 0.01f;
            var controlWidthWithPadding = controlWidth - 20f / MyGuiConstants.GUI_OPTIMAL_SIZE.X;

            var descriptionLabel = new MyGuiControlLabel();

            descriptionLabel.ApplyStyle(m_textLabelStyle);

            descriptionLabel.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP;
            descriptionLabel.SetText(description);
            // Wrapping has to come before RecalculateSize so that the measured height includes
            // every wrapped line; 10 pixels of spacing are then added under the text.
            descriptionLabel.Wordwrap(controlWidth);
            descriptionLabel.RecalculateSize();

            descriptionLabel.Size = new Vector2(controlWidth, descriptionLabel.Size.Y + 10f / MyGuiConstants.GUI_OPTIMAL_SIZE.Y);
            descriptionLabel.Position = new Vector2(-m_questInformation.Size.X / 2, 0f);

            m_questInformation.Controls.Add(descriptionLabel);
            m_totalHeight += descriptionLabel.Size.Y;

            // Each image takes the description's width and a fixed 300 pixel height whatever its
            // own aspect, drawn at 0.9 alpha, and its height is added to the running total.
            if (images != null)
            {
                foreach (var image in images)
                {
                    var imageControl = new MyGuiControlImage();

                    imageControl.SetTexture(image);
                    imageControl.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP;
                    imageControl.Size = new Vector2(descriptionLabel.Size.X, 300f / MyGuiConstants.GUI_OPTIMAL_SIZE.Y);
                    imageControl.Position = new Vector2(-m_questInformation.Size.X / 2, m_totalHeight);
                    imageControl.ColorMask = new Color(1f, 1f, 1f, 0.9f);
                    
                    m_questInformation.Controls.Add(imageControl);

                    m_totalHeight += imageControl.Size.Y;
                }
            }

            // A null or empty list adds no condition label; otherwise each text ends with a
            // newline, so the label has a trailing blank line.
            if (conditionTexts != null && conditionTexts.Count > 0)
            {
                var conditionStringBuilder = new StringBuilder();

                foreach (var conditionText in conditionTexts)
                {
                    conditionStringBuilder.Append(conditionText);
                    conditionStringBuilder.Append("\n");
                }

                var conditionString = MyKeysToString.ProcessString(conditionStringBuilder.ToString());

                descriptionLabel = new MyGuiControlLabel();

                descriptionLabel.ApplyStyle(m_textLabelStyle);

                descriptionLabel.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP;
                descriptionLabel.SetText(conditionString);
                descriptionLabel.Wordwrap(controlWidthWithPadding);
                descriptionLabel.RecalculateSize();

                descriptionLabel.Size = new Vector2(controlWidthWithPadding, descriptionLabel.Size.Y + 10f / MyGuiConstants.GUI_OPTIMAL_SIZE.Y);
                // Indented by the same 20 pixels that were taken off its width, so its right edge
                // lines up with the description's.
                descriptionLabel.Position = new Vector2((-m_questInformation.Size.X / 2) + (20f / MyGuiConstants.GUI_OPTIMAL_SIZE.X), 0f);

                m_questInformation.Controls.Add(descriptionLabel);
                m_totalHeight += descriptionLabel.Size.Y;
            }
        }

        public void ClearQuest()
        {
            // Only local state is reset; the quest itself is untouched, and a later OnPageOpened
            // will show nothing until DisplayQuest is called again.
            m_displayedQuest = null;
            m_displayedQuestDefinition = null;

            m_questPreviewImage.Visible = false;
            m_abandonQuestButton.Visible = false;
            m_questInformation.Visible = false;

            SetTitle("");
        }

        private void m_abandonQuestButton_ButtonClicked(MyGuiControlImageButton obj)
        {
            // The confirmation names the displayed quest; the button is visible only when a
            // definition and a quest are both set.
            MyMessageBox.Show(MyTexts.GetString(MyMedievalTexts.QuestInformation_AbandonQuest_Confirm, m_displayedQuestDefinition.DisplayNameText), MyTexts.GetString(MyCommonTexts.MessageBoxCaptionWarning), MyMessageBoxButtons.YesNo, MyMessageBoxIcon.Warning, MyMessageBoxDefaultButton.ButtonWithFocus, OnConfirmationCallback);
        }

        private void OnConfirmationCallback(MyDialogResult result)
        {
            if (result == MyDialogResult.Yes)
            {
                // The completion handler can set m_displayedQuest to null while the message box is
                // open, so the quest is checked again before the abandon request.
                if (m_displayedQuest != null)
                {
                    // The request goes to the quest's owning component by subtype id; this method
                    // does not change the page itself.
                    m_displayedQuest.Owner.AbandonQuest(m_displayedQuest.DefinitionId.SubtypeId);
                }
            }
        }
    }
}
