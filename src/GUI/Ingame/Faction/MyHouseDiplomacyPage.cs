/*
 * Shows one faction's diplomacy page in a book-style screen: the faction name as title, the
 * current diplomatic status between the local player's side and that faction, and one button for
 * each status change the local side may request. DisplayFaction rebuilds the status text and the
 * buttons from the relationship's status definition. OnPageOpened subscribes to the static
 * status-change event and forces a rebuild, and OnPageClosed unsubscribes. A button click asks for
 * confirmation and then asks the local faction to change status. The event handler then either
 * rebuilds the page or shows an error box.
 */
using Medieval.Definitions.GameSystems.Factions;
using Medieval.GameSystems.Factions;
using Medieval.GUI.Ingame.Common;
using Sandbox.Game;
using Sandbox.Game.GUI;
using Sandbox.Game.World;
using Sandbox.Graphics;
using Sandbox.Graphics.GUI;
using System;
using System.Collections.Generic;
using System.Text;
using VRage;
using VRage.Audio;
using VRage.Game;
using VRage.Utils;
using VRageMath;
namespace Medieval.GUI.Ingame.Faction
{
    public class MyHouseDiplomacyPage : MyBookPage
    {
        private MyGuiControlLabel m_subtitleLabel;
        private MyGuiControlLabel m_diplomaticStatusLabel;
        private MyGuiControlLabel m_diplomaticOptionsLabel;

        public MyFaction DisplayedFaction { get; private set; }

        /// <summary>
        /// Holds only the buttons added by the last rebuild, so the next rebuild can remove exactly
        /// those from Controls while the labels stay.
        /// </summary>
        private List<MyGuiControlImageButton> m_diplomacyButtons = new List<MyGuiControlImageButton>();

        public MyHouseDiplomacyPage() : base(true)
        {
            m_subtitleLabel = new MyGuiControlLabel();
            m_subtitleLabel.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP;
            m_subtitleLabel.ApplyStyle(MyStringId.GetOrCompute("HouseTextLabel"));
            m_subtitleLabel.Text = MyTexts.GetString(MyMedievalTexts.ScreenFaction_Diplomacy_Status);
            m_subtitleLabel.AutoEllipsis = true;
            Controls.Add(m_subtitleLabel);

            m_diplomaticStatusLabel = new MyGuiControlLabel();
            m_diplomaticStatusLabel.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_TOP;
            m_diplomaticStatusLabel.ApplyStyle(MyStringId.GetOrCompute("HouseTextLabel"));
            m_diplomaticStatusLabel.AutoEllipsis = true;
            Controls.Add(m_diplomaticStatusLabel);

            m_diplomaticOptionsLabel = new MyGuiControlLabel();
            m_diplomaticOptionsLabel.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP;
            m_diplomaticOptionsLabel.ApplyStyle(MyStringId.GetOrCompute("HouseTextLabel"));
            m_diplomaticOptionsLabel.Text = MyTexts.GetString(MyMedievalTexts.ScreenFaction_Diplomacy_Options_Label);
            m_diplomaticOptionsLabel.AutoEllipsis = true;
            // Stays hidden until a rebuild finds a displayed faction whose current status has at
            // least one transition.
            m_diplomaticOptionsLabel.Visible = false;
            Controls.Add(m_diplomaticOptionsLabel);
        }

        protected override void OnSizeChanged()
        {
            base.OnSizeChanged();

            // Rows stack under the title with a 0.01 gap, and the left-aligned labels use
            // -Size.X/2 as their left edge because x = 0 is the page centre. For example, a
            // subtitle at Y 0.10 puts the status row at 0.13 and the options label at 0.17, which
            // leaves a 0.01 gap below the 0.03-high status row.
            m_subtitleLabel.Position = new Vector2(-Size.X / 2f, m_titleLabel.Position.Y + m_titleLabel.Size.Y + 0.01f);
            m_subtitleLabel.Size = new Vector2(Size.X, 0.03f);

            m_diplomaticStatusLabel.Position = new Vector2(0, m_subtitleLabel.Position.Y + m_subtitleLabel.Size.Y);
            m_diplomaticStatusLabel.Size = new Vector2(Size.X, 0.03f);

            m_diplomaticOptionsLabel.Position = new Vector2(-Size.X / 2f, m_subtitleLabel.Position.Y + m_subtitleLabel.Size.Y + 0.04f);
            m_diplomaticOptionsLabel.Size = new Vector2(Size.X, 0.03f);
        }

        public override void OnPageOpened()
        {
            base.OnPageOpened();

            // The event is static, so it holds a reference to this page until it is removed in
            // OnPageClosed. While the page is closed, status changes do not rebuild it.
            MyFaction.OnSetDiplomaticStatus += MyFaction_OnSetDiplomaticStatus;

            // The refresh is forced because the faction may be unchanged while its relationship
            // changed during the time the page was closed.
            DisplayFaction(DisplayedFaction, true);
        }

        public override void OnPageClosed()
        {
            base.OnPageClosed();

            MyFaction.OnSetDiplomaticStatus -= MyFaction_OnSetDiplomaticStatus;
        }

        public void DisplayFaction(MyFaction faction)
        {
            // Does nothing if the same faction is already displayed.
            DisplayFaction(faction, false);
        }

        public void DisplayFaction(MyFaction faction, bool forceRefresh)
        {
            // A null faction is accepted and gives an empty title with neutral status text.
            if (DisplayedFaction == faction && forceRefresh == false)
            {
                return;
            }

            DisplayedFaction = faction;

            foreach (MyGuiControlImageButton button in m_diplomacyButtons)
            {
                Controls.Remove(button, true);
            }

            m_diplomacyButtons.Clear();

            SetTitle(DisplayedFaction != null ? DisplayedFaction.FactionName : String.Empty);

            // Update the relationship panel.
            MyFaction localFaction = MyFactionManager.GetPlayerFaction(MySession.Static.LocalIdentityId);

            // The local player's side defaults to the player's own identity and is replaced by
            // their faction if they belong to one.
            MyDiplomaticParty party1 = new MyDiplomaticParty(MySession.Static.LocalIdentityId);
            if (localFaction != null)
            {
                party1 = new MyDiplomaticParty(localFaction);
            }

            MyDiplomaticParty party2 = new MyDiplomaticParty(DisplayedFaction);

            MyDiplomaticRelationship relationship = MyDiplomacyManager.GetDiplomaticRelationshipBetweenParties(party1, party2);
            // With no status definition the page shows neutral text and no options. The old
            // buttons were already removed above.
            if (relationship.StatusDefinition == null)
            {
                m_diplomaticStatusLabel.Text = MyTexts.GetString(MyMedievalTexts.ScreenFaction_Diplomacy_StatusNeutral);
                m_diplomaticStatusLabel.Size = new Vector2(Size.X, 0.03f);
                m_diplomaticOptionsLabel.Visible = false;
                return;
            }

            m_diplomaticStatusLabel.Text = relationship.StatusDefinition.DisplayNameText;
            m_diplomaticStatusLabel.Size = new Vector2(Size.X, 0.03f);

            // The status is still shown for a null faction, but no buttons are built.
            if (DisplayedFaction == null || relationship.StatusDefinition.Transitions.Count == 0)
            {
                m_diplomaticOptionsLabel.Visible = false;
                return;
            }

            m_diplomaticOptionsLabel.Visible = true;

            // Populate the diplomacy actions panel, based on the possible transitions for the faction's diplomatic state.
            float nextButtonPosY = m_diplomaticOptionsLabel.Position.Y + m_diplomaticOptionsLabel.Size.Y + 0.01f;
            foreach (MyDiplomaticStatusDefinition.Transition transition in relationship.StatusDefinition.Transitions)
            {
                // Because && binds tighter than ||, the first two lines form one clause. A
                // transition is shown if it belongs to neither party, or if the relationship side
                // it belongs to is not the displayed faction. That side is checked with CompareTo
                // against the relationship's own Party1/Party2, not assumed from the local
                // variables.
                if (transition.AssociatedParty != (int)MyDiplomaticStatusDefinition.PartyIndex.Party1 &&
                    transition.AssociatedParty != (int)MyDiplomaticStatusDefinition.PartyIndex.Party2 ||
                    (transition.AssociatedParty == (int)MyDiplomaticStatusDefinition.PartyIndex.Party1 && relationship.Party1.CompareTo(party2) != 0) ||
                    (transition.AssociatedParty == (int)MyDiplomaticStatusDefinition.PartyIndex.Party2 && relationship.Party2.CompareTo(party2) != 0))
                {
                    // Allow the transition.
                    MyGuiControlImageButton diplomacyButton = CreateDiplomacyButton(transition);
                    // Buttons are centred on x = 0 and stacked downward from 0.01 below the
                    // options label.
                    diplomacyButton.Position = new Vector2(0, nextButtonPosY);

                    Controls.Add(diplomacyButton);
                    m_diplomacyButtons.Add(diplomacyButton);

                    // Each new button starts at the previous button's top plus its height plus a
                    // 0.01 gap.
                    nextButtonPosY += diplomacyButton.Size.Y + 0.01f;
                }
            }
        }

        /// <summary>
        /// Runs for any faction's status change, and the faction argument is not checked. On
        /// success the currently displayed faction is rebuilt. CannotSetOnSelf, Pending and
        /// unlisted results show nothing.
        /// </summary>
        private void MyFaction_OnSetDiplomaticStatus(MyFaction faction, MyFaction.SetDiplomaticStatusResult result, DiplomaticPartyType partyType, long partyId, MyStringHash status)
        {
            switch (result)
            {
                case MyFaction.SetDiplomaticStatusResult.Ok:
                    // The refresh must be forced because the faction is the same one, so the
                    // non-forced overload would return early.
                    DisplayFaction(DisplayedFaction, true);
                    break;
                case MyFaction.SetDiplomaticStatusResult.AdminNotAMember:
                case MyFaction.SetDiplomaticStatusResult.NoPermission:
                    MyMessageBox.Show(MyMedievalTexts.ScreenFaction_Diplomacy_SetStatusNoPermission_Dialog, MyCommonTexts.MessageBoxCaptionError);
                    break;
                case MyFaction.SetDiplomaticStatusResult.PartyNotFound:
                    MyMessageBox.Show(MyMedievalTexts.ScreenFaction_Diplomacy_SetStatusPartyNotFound_Dialog, MyCommonTexts.MessageBoxCaptionError);
                    break;
                case MyFaction.SetDiplomaticStatusResult.CannotSetOnSelf:
                    break;
                case MyFaction.SetDiplomaticStatusResult.InvalidTransition:
                    MyMessageBox.Show(MyMedievalTexts.ScreenFaction_Diplomacy_SetStatusInvalidTransition_Dialog, MyCommonTexts.MessageBoxCaptionError);
                    break;
                case MyFaction.SetDiplomaticStatusResult.Pending:
                    break;
                case MyFaction.SetDiplomaticStatusResult.DiplomacyNotAvailable:
                    MyMessageBox.Show(
                        MyMedievalTexts.ScreenFaction_Diplomacy_SetStatusDiplomacyNotAvailable_Dialog, MyCommonTexts.MessageBoxCaptionError);
                    break;
                default:
                    break;
            }
        }

        private void diplomacyButton_ButtonClicked(MyGuiControlImageButton clickedButton)
        {
            if (DisplayedFaction == null)
            {
                return;
            }

            // The transition comes from UserData, set in CreateDiplomacyButton. The Enabled check
            // repeats the button's own Enabled flag.
            var transition = clickedButton.UserData as MyDiplomaticStatusDefinition.Transition;
            if (transition == null || !transition.Enabled)
            {
                return;
            }

            // The target is captured when the button is clicked. The callback below reads
            // DisplayedFaction only when the player confirms.
            MyStringHash targetId = transition.Target;
            // Only a player who belongs to a faction can request a change; any other player gets
            // an error box instead.
            MyFaction localFaction = MyFactionManager.GetPlayerFaction(MySession.Static.LocalIdentityId);
            if (localFaction != null)
            {
                ShowConfirmBox(MyMedievalTexts.ScreenFaction_Diplomacy_SetState_Dialog, delegate
                {
                    // The outcome is not returned here. It arrives through OnSetDiplomaticStatus,
                    // which this page handles while open.
                    localFaction.SetDiplomaticStatus(MySession.Static.LocalIdentityId, DiplomaticPartyType.Faction,
                        DisplayedFaction.FactionId, targetId);
                });
            }
            else
            {
                MyMessageBox.Show(MyMedievalTexts.ScreenFaction_Diplomacy_SetStatusNoHouse_Dialog, MyCommonTexts.MessageBoxCaptionError);
            }
        }

        private MyGuiControlImageButton CreateDiplomacyButton(MyDiplomaticStatusDefinition.Transition transition)
        {
            // The target status definition is looked up only to choose the button icon.
            MyDiplomaticStatusDefinition targetStatusDefinition = MyDiplomacyManager.GetDiplomaticStatusDefinition(transition.Target);

            // The 376 by 94 pixel size is divided by GUI_OPTIMAL_SIZE to convert it to normalized
            // screen units.
            MyGuiControlImageButton diplomacyButton = new MyGuiControlImageButton("Button", Vector2.Zero, new Vector2(376f, 94f) / MyGuiConstants.GUI_OPTIMAL_SIZE, null, MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_TOP, null, null, 1.08f, MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER, MyGuiControlHighlightType.WHEN_ACTIVE, null, GuiSounds.MouseClick, null, false, null, null, false);
            diplomacyButton.ApplyStyle(MyStringId.GetOrCompute("DiplomacyButton"));
            diplomacyButton.SetTextAndTooltip(new TextTooltipTuple(transition.DisplayName, transition.Description), true);
            // Disabled transitions still get a button so they stay visible, but they cannot be
            // clicked.
            diplomacyButton.Enabled = transition.Enabled;
            diplomacyButton.UserData = transition;
            diplomacyButton.ButtonClicked += diplomacyButton_ButtonClicked;

            // Set icon, if necessary
            if (targetStatusDefinition.Icons != null && targetStatusDefinition.Icons.Length > 0)
            {
                // Only the first icon of the target status is used. A status with a null or empty
                // icon array falls back to the neutral icon.
                diplomacyButton.Icon.Normal = targetStatusDefinition.Icons[0];
            }
            else
            {
                diplomacyButton.Icon.Normal = "Textures/GUI/Book/Status_Icon_Neutral.png";
            }

            return diplomacyButton;
        }

        private void ShowConfirmBox(MyStringId text, Action callback)
        {
            // The callback runs only on a Yes answer. No, or closing the box, leaves the status
            // unchanged.
            MyMessageBox.Show(text, MyCommonTexts.MessageBoxCaptionPleaseConfirm, 
                MyMessageBoxButtons.YesNo, MyMessageBoxIcon.Question, MyMessageBoxDefaultButton.ButtonYes, 
                delegate (MyDialogResult result)
                {
                    if (result == MyDialogResult.Yes)
                    {
                        callback?.Invoke();
                    }
                });
        }
    }
}
