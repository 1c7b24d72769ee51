/*
 * Shows a fading, movable chat panel for the HUD and lets the local player type into it. Incoming
 * messages from the chat system are cached per channel and appended to a multiline text view, and
 * the whole view is rebuilt in timestamp order whenever the panel is resized. TakeFocus pushes the
 * panel's input context and focuses the textbox after a scheduled delay; sending, cancelling or
 * clicking outside leads to CancelFocus, which pops input contexts and schedules the fades. Fading
 * runs in Update: scheduled callbacks only raise flags, and HandleFading lowers the panel alpha
 * and a separate alpha for the input controls a step at a time.
 */
using Sandbox;
using Sandbox.Definitions.Chat;
using Sandbox.Game.GameSystems.Chat;
using Sandbox.Game.Players;
using Sandbox.Game.World;
using Sandbox.Graphics;
using Sandbox.Graphics.GUI;
using Sandbox.Gui.Skins;
using System;
using System.Collections.Generic;
using System.Text;
using VRage;
using VRage.Game;
using VRage.Game.Input;
using VRage.GameServices;
using VRage.Input.Input;
using VRage.Utils;
using VRageMath;
using Medieval.GameSystems.Factions;
using Medieval.GUI.Controls;

namespace Medieval.GUI.Hud
{
    public class MyChatControl : MyGuiControlMovablePanel
    {
        /// <summary>
        /// Holds every received message grouped by channel, including those from muted senders, so
        /// OnSizeChanged can clear the text view and replay the full history.
        /// </summary>
        private Dictionary<MyStringHash, List<ReceivedMessage>> m_messagesCache = new Dictionary<MyStringHash, List<ReceivedMessage>>();

        /// <summary>
        /// A true value means a StartFadeout callback is pending or waiting for the session to
        /// become ready; the property setter keeps this in step with the scheduler.
        /// </summary>
        private bool m_fadeoutScheduled;
        private bool m_fadeoutAdditionalControlsScheduled;
        /// <summary>
        /// Set by the scheduled callbacks and cleared by HandleFading once the matching alpha
        /// reaches zero.
        /// </summary>
        private bool m_fadingOut;
        private bool m_fadingOutExtraControls;
        /// <summary>
        /// Alpha shared by the textbox, channel selector, channel name label and the settings and
        /// channel buttons, faded apart from the panel's own Alpha.
        /// </summary>
        private float m_additionalControlsAlpha;

        /// <summary>
        /// Delays passed to the game update scheduler when a fade is scheduled; the second one is
        /// much shorter, so the input controls fade before the message history.
        /// </summary>
        private int m_fadeoutDelay = 10000;
        private int m_additionalControlsFadeoutDelay = 100;

        /// <summary>
        /// Records whether the latest mouse press landed on this control, so a release outside only
        /// cancels focus when the press also began outside.
        /// </summary>
        private bool m_downOnControl;

        /// <summary>
        /// Index into m_channelDefinitions, or -1 before any channel is selected;
        /// SetSelectedChannel only accepts indices inside that list.
        /// </summary>
        private int m_selectedChannel = -1;

        private MyGuiControlLabel m_selectedChannelName;
        private MyGuiControlImageButton m_channelSelector;
        private MyGuiControlTextbox m_chatTextbox;
        private MyGuiControlImage m_messageControlBackground;
        private MyGuiControlMultilineText m_messageControl;
        private MyGuiControlImageButton m_chatSettings;

        /// <summary>
        /// Holds only the channel definitions that allow input, so their indices are the ones
        /// m_selectedChannel and the channel-cycling code work with.
        /// </summary>
        private List<MyChatChannelDefinition> m_channelDefinitions = new List<MyChatChannelDefinition>();
        /// <summary>
        /// Four fixed slots; layout and fading walk them in order and stop or skip at null entries.
        /// </summary>
        private MyGuiControlImageButton[] m_chatChannels = new MyGuiControlImageButton[4];
        private MyGuiControlImageButton m_addChatChannel;

        /// <summary>
        /// Non-null only while the channel pop-up is open; several handlers test it to decide
        /// whether to close the pop-up instead of doing their usual work.
        /// </summary>
        private MyGuiControlMovablePanel m_channelSelectorPanel;

        /// <summary>
        /// Builds the child controls, loads the selectable channels, subscribes to the chat system
        /// and replays the message of the day followed by any messages passed in. OnSizeChanged
        /// later sets the real positions, sizes and text layout.
        /// </summary>
        public MyChatControl(IReadOnlyList<ReceivedMessage> receivedMessages = null)
            : base()
        {
            ScaleControlAlign = MyGuiDrawAlignEnum.TOP_RIGHT;

            // Starts invisible; OnMessageReceived or FocusTextbox raise Alpha to 1.
            Alpha = 0f;

            // Falls back to the built-in dark highlight texture when there is no skin or the skin
            // has no "WhiteGradient" entry.
            MyGuiCompositeTexture texture = MyGuiConstants.TEXTURE_HIGHLIGHT_DARK;
            if (MyGuiSkinManager.Skin != null)
                MyGuiSkinManager.Skin.Textures.TryGetValue(
                    MyStringId.GetOrCompute("WhiteGradient"),
                    out texture);

            m_messageControl = new MyGuiControlMultilineText()
            {
                Position = Vector2.Zero,
                OriginAlign = VRage.Utils.MyGuiDrawAlignEnum.TOP_LEFT
            };
            m_messageControl.Size = new Vector2(0.4f, 0.28f);

            m_messageControl.TextScale = 0.9f;
            m_messageControl.TextAlign = (VRage.Utils.MyGuiDrawAlignEnum.TOP_LEFT);
            m_messageControl.TextBoxAlign = (VRage.Utils.MyGuiDrawAlignEnum.TOP_LEFT);

            this.m_messageControl.ApplyScrollbarStyle(
                VRage.Utils.MyStringId.GetOrCompute("BookVScrollbarThumb"),
                VRage.Utils.MyStringId.GetOrCompute("BookVScrollbarThumbHighlight"),
                VRage.Utils.MyStringId.GetOrCompute("BookVScrollbarBackground"),
                new Color(255, 225, 178));

            m_messageControlBackground = new MyGuiControlImage(backgroundTexture: texture, originAlign: VRage.Utils.MyGuiDrawAlignEnum.CENTER);
            // The background is larger than the text by the texture's minimum size, so the text
            // fits inside the texture's border.
            m_messageControlBackground.Size = m_messageControl.Size + texture.MinSizeGui;
            m_messageControlBackground.ColorMask = new VRageMath.Color(VRageMath.Color.Gray, 0.7f);
            m_messageControlBackground.Alpha = 0.7f;

            Controls.Add(m_messageControlBackground);
            Controls.Add(m_messageControl);

            m_channelSelector = new MyGuiControlImageButton();
            m_channelSelector.OriginAlign = VRage.Utils.MyGuiDrawAlignEnum.BOTTOM_LEFT;
            m_channelSelector.ApplyStyle(MyStringId.GetOrCompute("ChatChannelSelectorButton"));
            m_channelSelector.ButtonClicked += OnChannelSelectionClicked;
            Controls.Add(m_channelSelector);

            m_chatTextbox = new MyGuiControlTextbox(Vector2.Zero, maxLength: MyGameService.GetChatMaxMessageSize());
            m_chatTextbox.OriginAlign = MyGuiDrawAlignEnum.BOTTOM_LEFT;
            m_chatTextbox.TextScale = 0.8f;
            m_chatTextbox.EnterPressed += m_chatTextbox_EnterPressed;
            m_chatTextbox.ApplyStyle(MyStringId.GetOrCompute("ChatTextbox"));
            m_chatTextbox.InputContext.Name = "ChatInput";
            m_chatTextbox.FocusChanged += OnTextboxFocusChanged;
            // This later assignment replaces the limit the textbox was built with.
            m_chatTextbox.MaxLength = 200;
            m_chatTextbox.OnControlChangePressed = OnControlChangePressed;
            Controls.Add(m_chatTextbox);

            m_selectedChannelName = new MyGuiControlLabel(
                position: Vector2.Zero,
                text: null,
                textScale: 1f,
                originAlign: MyGuiDrawAlignEnum.BOTTOM_LEFT);
            m_selectedChannelName.ApplyStyle(MyStringId.GetOrCompute("ChatChannelName"));
            Controls.Add(m_selectedChannelName);

            // The panel takes all input while focused, but the textbox lets input pass through.
            // The close-screen action is removed from the textbox so it reaches the panel's
            // OnCancelChat handler, which SetupInput registers.
            InputContext.ConsumesAllInput = true;
            m_chatTextbox.InputContext.ConsumesAllInput = false;
            m_chatTextbox.InputContext.UnregisterAction(MyGuiConstants.ACTION_CLOSE_SCREEN);

            m_chatSettings = new MyGuiControlImageButton();
            m_chatSettings.Size = new Vector2(0.22500001f, 3 * 0.01f);
            m_chatSettings.ApplyStyle(MyStringId.GetOrCompute("ChatSettings"));
            m_chatSettings.OriginAlign = MyGuiDrawAlignEnum.BOTTOM_LEFT;
            m_addChatChannel = new MyGuiControlImageButton();
            m_addChatChannel.Size = new Vector2(0.022499999f, 3 * 0.01f);
            m_addChatChannel.ApplyStyle(MyStringId.GetOrCompute("ChatChannelsAdd"));
            m_addChatChannel.OriginAlign = MyGuiDrawAlignEnum.BOTTOM_LEFT;

            // Keeps only channels the player may write in. The first one marked IsDefault becomes
            // the initial selection, and index 0 is used when none is marked; with an empty list
            // SetSelectedChannel rejects 0 and the selection stays -1.
            IEnumerable<MyChatChannelDefinition> channelDefinitions = MyDefinitionManager.GetOfType<MyChatChannelDefinition>();
            int defaultIndex = -1;
            foreach (MyChatChannelDefinition channelDefinition in channelDefinitions)
            {
                if (!channelDefinition.AllowInput)
                    continue;

                if (channelDefinition.IsDefault && defaultIndex == -1)
                    defaultIndex = m_channelDefinitions.Count;

                m_channelDefinitions.Add(channelDefinition);
            }

            SetSelectedChannel(defaultIndex != -1 ? defaultIndex : 0);

            if (MyChatSystem.Static != null)
            {
                MyChatSystem.Static.OnMessageReceived += OnMessageReceived;
            }

            // The message of the day uses sender 0 and the system channel, so AddMessage skips the
            // relationship lookup and draws it in the base white colour.
            if (!string.IsNullOrWhiteSpace(MySession.Static.Settings.MessageOfTheDay))
            {
                ReceivedMessage messageOfTheDay = new ReceivedMessage()
                {
                    Channel = MyChatSystem.SystemChannel,
                    Sender = 0,
                    Message = VRage.MyTexts.GetString("ServerMessageOfTheDay", new object[] { MySession.Static.Settings.MessageOfTheDay }),
                    Timestamp = DateTime.Now
                };
                OnMessageReceived(messageOfTheDay);
            }

            if (receivedMessages != null)
            {
                // Replays earlier messages through the normal receive path, so they are cached,
                // drawn and restart the fade-out as if they had just arrived.
                foreach (ReceivedMessage receivedMessage in receivedMessages)
                {
                    OnMessageReceived(receivedMessage);
                }
            }
        }

        /// <summary>
        /// Unsubscribes from the chat system so it stops calling back into a control that has been
        /// removed.
        /// </summary>
        public override void OnRemoving(bool cleanUp = true)
        {
            base.OnRemoving(cleanUp);

            if (MyChatSystem.Static != null)
            {
                MyChatSystem.Static.OnMessageReceived -= OnMessageReceived;
            }
        }

        /// <summary>
        /// Runs the base update first, then advances any active fade by one step.
        /// </summary>
        public override void Update()
        {
            base.Update();
            HandleFading();
        }

        /// <summary>
        /// Lays out children in panel coordinates centred on the panel's origin, so -0.5 * Size.X
        /// is the left edge and 0.5 * Size.Y the bottom edge.
        /// </summary>
        protected override void OnSizeChanged()
        {
            base.OnSizeChanged();
            m_chatSettings.Position = new Vector2(-0.5f * Size.X, 0.5f * Size.Y);
            m_chatSettings.Size = new Vector2(0.022499999f, 0.03f);
            m_messageControl.Position = new Vector2(-0.5f * Size.X, -0.5f * Size.Y);
            // Leaves 0.07 below the text: 0.035 and 0.005 of spacing plus the 0.03 settings button
            // height. A panel 0.35 high gets a 0.28 message area, the height the constructor
            // starts with.
            m_messageControl.Size = new Vector2(Size.X, Size.Y - 0.035f - m_chatSettings.Size.Y - 0.005f);
            m_messageControlBackground.OriginAlign = VRage.Utils.MyGuiDrawAlignEnum.CENTER;
            m_messageControlBackground.Position = m_messageControl.Position + 0.5f * m_messageControl.Size;
            m_messageControlBackground.Size = m_messageControl.Size + this.m_messageControlBackground.BackgroundTexture.MinSizeGui;
            // Clearing and replaying rewraps all text at the new width. Messages from every
            // channel are merged and sorted by Timestamp, and List.Sort is not stable, so messages
            // with equal timestamps may change order.
            m_messageControl.Clear();

            List<ReceivedMessage> sortedChat = new List<ReceivedMessage>();
            foreach (List<ReceivedMessage> messages in m_messagesCache.Values)
            {
                sortedChat.AddRange(messages);
            }

            sortedChat.Sort((m1, m2) =>
            {
                return m1.Timestamp.CompareTo(m2.Timestamp);
            });

            for (int i = 0; i < sortedChat.Count; i++)
            {
                ReceivedMessage receivedMessage = sortedChat[i];
                // Only the first replayed message skips the leading line break.
                AddMessage(receivedMessage, i == 0);
            }

            // The channel selector and textbox share one row just above the settings button; the
            // textbox starts 0.005 right of the selector and takes the remaining width.
            m_channelSelector.Position = new Vector2(
                -0.5f * Size.X,
                0.5f * Size.Y - 2 * 0.001f - m_chatSettings.Size.Y);
            m_channelSelector.Size = new Vector2(0.022499999f, 0.03f);
            m_chatTextbox.Position = new Vector2(
                -0.5f * Size.X + m_channelSelector.Size.X + 0.005f,
                0.5f * Size.Y - 2 * 0.001f - m_chatSettings.Size.Y);
            m_chatTextbox.Size = new Vector2(Size.X - m_channelSelector.Size.X - 0.005f, 0.03f);
            m_selectedChannelName.Position = new Vector2(
                -0.5f * Size.X + m_channelSelector.Size.X + 0.01f,
                (0.5f * Size.Y - m_chatSettings.Size.Y) - m_chatTextbox.Size.Y);
            //positioning special channels
            Vector2 position = m_chatSettings.Position + new Vector2(m_chatSettings.Size.X + 0.005f, 0);
            // Places the channel buttons left to right after the settings button with 0.005 gaps,
            // stopping at the first empty slot; the add button takes the next free spot.
            for (int i = 0; i < m_chatChannels.Length; ++i)
            {
                if (m_chatChannels[i] == null)
                    break;
                m_chatChannels[i].Position = position;
                position.X += m_chatChannels[i].Size.X + 0.005f;
            }
            //positioning add channel button
            m_addChatChannel.Size = new Vector2(0.022499999f, 0.03f);
            m_addChatChannel.Position = position;
        }

        /// <summary>
        /// Registers the close action on the panel's own context; the constructor removed the same
        /// action from the textbox so this handler receives it.
        /// </summary>
        protected override void SetupInput()
        {
            base.SetupInput();

            InputContext.RegisterAction(MyGuiConstants.ACTION_CLOSE_SCREEN, OnCancelChat);
        }

        /// <summary>
        /// Ignores out-of-range indices and reselecting the current channel. Otherwise it stores
        /// the index and shows the channel's name in its default colour on the label, when the
        /// label exists.
        /// </summary>
        private void SetSelectedChannel(int channelIndex)
        {
            if (channelIndex < 0 || channelIndex >= m_channelDefinitions.Count)
                return;

            if (m_selectedChannel == channelIndex)
                return;

            m_selectedChannel = channelIndex;

            if (m_selectedChannelName != null)
            {
                MyChatChannelDefinition channel = m_channelDefinitions[m_selectedChannel];
                m_selectedChannelName.Text = channel.DisplayNameText;
                m_selectedChannelName.ColorMask = channel.DefaultColor;
            }
        }

        /// <summary>
        /// Pushes the panel's input context now but moves keyboard focus into the textbox only when
        /// the scheduled FocusTextbox callback runs; optional default text is placed in the textbox
        /// right away.
        /// </summary>
        public void TakeFocus(string defaultText = null)
        {
            MyGuiScreenHudMedieval.Static.CanHaveFocus = true;
            MyGuiScreenHudMedieval.Static.FocusedControl = null;

            InputContext.Push();

            MySession.Static.GameUpdateScheduler.AddScheduledCallback(FocusTextbox, 17L);

            if (!string.IsNullOrWhiteSpace(defaultText))
            {
                m_chatTextbox.SetText(new StringBuilder(defaultText));
            }
        }

        /// <summary>
        /// Runs from the scheduler. It focuses the textbox with the caret at the end, shows the
        /// panel and input controls at full alpha, and cancels pending fades; setting the schedule
        /// properties to false also removes their queued callbacks.
        /// </summary>
        private void FocusTextbox(long deltaFrames)
        {
            m_chatTextbox.SlidingWindowOffset = 0.001f;
            MyGuiScreenHudMedieval.Static.FocusedControl = m_chatTextbox;
            m_chatTextbox.MoveCarriageToEnd();

            Alpha = 1f;
            m_additionalControlsAlpha = 1f;
            m_fadingOut = false;
            m_fadingOutExtraControls = false;
            FadeoutScheduled = false;
            FadeoutAdditionalControlsScheduled = false;
        }

        /// <summary>
        /// Reverses TakeFocus: it stops any drag or resize, clears HUD focus, pops the input
        /// contexts and schedules both fade-outs.
        /// </summary>
        private void CancelFocus()
        {
            StopDraggingAndResizing();

            MyGuiScreenHudMedieval.Static.FocusedControl = null;
            MyGuiScreenHudMedieval.Static.CanHaveFocus = false;

            m_chatTextbox.InputContext.Pop();
            InputContext.Pop();

            FadeoutScheduled = true;
            FadeoutAdditionalControlsScheduled = true;

            // Closing the pop-up schedules FocusTextbox, so that callback is removed right away to
            // keep focus from returning to the textbox.
            if (m_channelSelectorPanel != null)
            {
                CloseChannelSelectorPanel();
                MySession.Static.GameUpdateScheduler.RemoveScheduledUpdate(FocusTextbox);
            }
        }

        /// <summary>
        /// An empty or whitespace-only message only clears the textbox and cancels focus. Text
        /// without a leading slash gets the selected channel's first key as a prefix; a channel
        /// with no keys sends the text unchanged.
        /// </summary>
        private void SendMessage()
        {
            string message = m_chatTextbox.Text.Trim();

            if (string.IsNullOrWhiteSpace(message))
            {
                m_chatTextbox.SetText(new StringBuilder(""));
                CancelFocus();
                return;
            }

            if (!message.StartsWith("/"))
            {
                int channel = m_selectedChannel;
                MyChatChannelDefinition def = m_channelDefinitions[channel];
                if (def.Keys.Count > 0)
                    message = def.Keys[0] + " " + message;
            }
            else
            {
                // A slash message that exactly matches a channel key, ignoring case, switches to
                // that channel and sends nothing. With a key "/x", typing "/x" changes channel,
                // while "/x hi" matches no key and is sent as typed. The search covers all input
                // channels, not only public ones.
                foreach (MyChatChannelDefinition channelDef in m_channelDefinitions)
                {
                    foreach (string channelKey in channelDef.Keys)
                    {
                        if (channelKey.Equals(message, StringComparison.InvariantCultureIgnoreCase))
                        {
                            SetSelectedChannel(m_channelDefinitions.IndexOf(channelDef));
                            m_chatTextbox.SetText(new StringBuilder(""));
                            CancelFocus();
                            return;
                        }
                    }
                }
            }

            // Sending is skipped when there is no chat system, but the textbox is still cleared
            // and focus cancelled.
            MyChatSystem.Static?.SendMessage(message);

            m_chatTextbox.SetText(new StringBuilder(""));
            CancelFocus();
        }

        /// <summary>
        /// Returns the cached list itself rather than a copy, or null when nothing has arrived on
        /// that channel.
        /// </summary>
        public IReadOnlyList<ReceivedMessage> GetMessagesForChannel(MyStringHash channel)
        {
            List<ReceivedMessage> messages = null;
            if (!m_messagesCache.TryGetValue(channel, out messages))
            {
                return null;
            }

            return messages;
        }

        /// <summary>
        /// Closes the channel pop-up when the textbox regains focus, which happens when the
        /// scheduled FocusTextbox callback runs.
        /// </summary>
        private void OnTextboxFocusChanged(MyGuiControlBase control, bool hasFocus)
        {
            if (control != m_chatTextbox)
                return;

            if (hasFocus)
            {
                if (m_channelSelectorPanel != null)
                {
                    CloseChannelSelectorPanel();
                }
            }
        }

        /// <summary>
        /// Only sends while the textbox is focused, so an Enter event from an unfocused textbox
        /// does nothing.
        /// </summary>
        private void m_chatTextbox_EnterPressed(MyGuiControlTextbox obj)
        {
            if (obj.HasFocus)
            {
                SendMessage();
            }
        }

        /// <summary>
        /// With the pop-up open, the first close action only closes the pop-up; a second one
        /// cancels chat focus.
        /// </summary>
        private void OnCancelChat(ref MyInputContext.ActionEvent action)
        {
            if (m_channelSelectorPanel != null)
            {
                CloseChannelSelectorPanel();
                return;
            }

            CancelFocus();
        }

        /// <summary>
        /// Clicking outside the panel ends chat focus. The press position is stored, and a release
        /// cancels focus only when the press was not on this control and no child is under the
        /// mouse, so a drag that starts inside and ends outside keeps focus.
        /// </summary>
        protected override void HandleMouseInput(ref MyInputContext.ActionEvent action)
        {
            base.HandleMouseInput(ref action);

            if (action.Flags.HasFlag(MyInputStateFlags.Pressed))
            {
                m_downOnControl = CheckMouseOver();
            }

            if (action.Flags.HasFlag(MyInputStateFlags.Released)
                && !m_downOnControl && GetMouseOverControl() == null)
            {
                m_downOnControl = false;
                CancelFocus();
            }
        }

        /// <summary>
        /// Toggles the channel pop-up, which lists only public channels. Its height is 0.02 plus
        /// 0.03 per public channel, so three public channels give 0.11. It opens above and to the
        /// right of the selector button.
        /// </summary>
        private void OnChannelSelectionClicked(MyGuiControlImageButton obj)
        {
            obj.CanHaveFocus = false;

            if (m_channelSelectorPanel == null)
            {
                MyGuiCompositeTexture texture = MyGuiConstants.TEXTURE_HIGHLIGHT_DARK;
                if (MyGuiSkinManager.Skin != null)
                    MyGuiSkinManager.Skin.Textures.TryGetValue(
                        MyStringId.GetOrCompute("WhiteGradient"),
                        out texture);

                int validChannels = 0;
                foreach (MyChatChannelDefinition channelDefinition in m_channelDefinitions)
                {
                    if (!channelDefinition.Public)
                        continue;

                    ++validChannels;
                }


                m_channelSelectorPanel = new MyGuiControlMovablePanel()
                {
                    ClampPositionToScreen = false
                };
                m_channelSelectorPanel.Position = m_channelSelector.Position + new Vector2(m_channelSelector.Size.X, -m_channelSelector.Size.Y);
                m_channelSelectorPanel.Size = new Vector2(0.1f, 0.02f + 0.03f * validChannels);
                m_channelSelectorPanel.OriginAlign = VRage.Utils.MyGuiDrawAlignEnum.BOTTOM_LEFT;
                m_channelSelectorPanel.BackgroundTexture = texture;
                m_channelSelectorPanel.ColorMask = new Color(Color.Black, 0.99f);
                m_channelSelectorPanel.CanBeDragged = false;
                m_channelSelectorPanel.CanBeResized = false;
                this.Controls.Add(m_channelSelectorPanel);

                // Buttons are top-aligned, starting 0.01 below the pop-up's top edge and stepping
                // down 0.03, which matches the height given to each button.
                Vector2 channelPosition = new Vector2(0f, -m_channelSelectorPanel.Size.Y * 0.5f + 0.01f);
                GetTopMostOwnerScreen().FocusedControl = null;

                MyGuiControlImageButton.StyleDefinition channelButtonStyle;
                if (!MyGuiSkinManager.Skin.ButtonStyles.TryGetValue(
                    MyStringId.GetOrCompute("ChatChannelSelectionButton"), out channelButtonStyle))
                {
                    channelButtonStyle = MyGuiSkinManager.Skin.DefaultButton;
                }

                foreach (MyChatChannelDefinition channelDefinition in m_channelDefinitions)
                {
                    if (!channelDefinition.Public)
                    {
                        continue;
                    }

                    // Each button gets its own copy of the shared style with the font tinted to
                    // the channel colour. The active and highlighted fonts are copied from the
                    // normal font, so all three states show the channel colour.
                    MyGuiControlImageButton.StyleDefinition channelStyle = channelButtonStyle.Clone();
                    channelStyle.Normal.Font = channelStyle.Normal.Font.Clone(null, null, channelDefinition.DefaultColor, null);
                    channelStyle.Active.Font = channelStyle.Normal.Font.Clone(null, null, channelDefinition.DefaultColor, null);
                    channelStyle.ActiveHighlight.Font = channelStyle.Normal.Font.Clone(null, null, channelDefinition.DefaultColor, null);

                    MyGuiControlImageButton channelButton = new MyGuiControlImageButton();
                    channelButton.ApplyStyle(channelStyle);
                    channelButton.OriginAlign = VRage.Utils.MyGuiDrawAlignEnum.TOP;
                    channelButton.AutoFitSizes = false;
                    channelButton.Size = new Vector2(0.09f, 3 * 0.01f);
                    channelButton.Text = channelDefinition.DisplayNameText;
                    channelButton.SetToolTip(MyKeysToString.ProcessString(channelDefinition.DescriptionText));
                    channelButton.Position = channelPosition;
                    // The definition stored in UserData lets the click handler map the button back
                    // to a channel index.
                    channelButton.UserData = channelDefinition;
                    channelButton.ButtonClicked += channelButton_ButtonClicked;

                    m_channelSelectorPanel.Controls.Add(channelButton);
                    channelPosition += new Vector2(0f, 3 * 0.01f);
                }

                obj.Selected = true;
            }
            else
            {
                CloseChannelSelectorPanel();
            }
        }

        /// <summary>
        /// IndexOf turns the clicked definition back into its position in m_channelDefinitions, and
        /// the pop-up closes whether or not a definition was found.
        /// </summary>
        private void channelButton_ButtonClicked(MyGuiControlImageButton obj)
        {
            MyChatChannelDefinition channelDef = obj.UserData as MyChatChannelDefinition;
            if (channelDef != null)
            {
                SetSelectedChannel(m_channelDefinitions.IndexOf(channelDef));
            }

            CloseChannelSelectorPanel();
        }

        /// <summary>
        /// Expects the pop-up to be open; every caller checks for that first. It unhooks each
        /// button's click handler, removes and disposes the pop-up, deselects the selector and
        /// schedules the textbox to take focus again.
        /// </summary>
        private void CloseChannelSelectorPanel()
        {
            foreach (MyGuiControlBase child in m_channelSelectorPanel.Controls)
            {
                MyGuiControlImageButton button = child as MyGuiControlImageButton;
                if (button != null)
                {
                    button.ButtonClicked -= channelButton_ButtonClicked;
                }
            }

            Controls.Remove(m_channelSelectorPanel, true);
            m_channelSelectorPanel = null;

            m_channelSelector.Selected = false;

            MySession.Static.GameUpdateScheduler.AddScheduledCallback(FocusTextbox, 17L);
        }

        /// <summary>
        /// firstMessage is read before the new message is cached, so it is true only for the first
        /// message ever received, which then has no leading line break.
        /// </summary>
        private void OnMessageReceived(ReceivedMessage receivedMessage)
        {
            bool firstMessage = m_messagesCache.Count == 0;
            List<ReceivedMessage> messages = null;
            if (!m_messagesCache.TryGetValue(receivedMessage.Channel, out messages))
            {
                messages = m_messagesCache[receivedMessage.Channel] = new List<ReceivedMessage>();
            }
            messages.Add(receivedMessage);

            AddMessage(receivedMessage, firstMessage);

            // Muted senders' messages are cached but neither drawn nor allowed to make the panel
            // visible.
            if (MySandboxGame.Config.MutedPlayers.Contains(receivedMessage.Sender))
                return;

            Alpha = 1f;
            m_fadingOut = false;

            // Setting false then true restarts the countdown: false removes any pending
            // StartFadeout, and true schedules a new one with the full delay. While the textbox
            // has focus, no fade is scheduled.
            FadeoutScheduled = false;

            if (!m_chatTextbox.HasFocus)
            {
                FadeoutScheduled = true;
            }
        }

        /// <summary>
        /// Colours each message by the diplomatic relationship between the local identity and the
        /// sender, when the sender is a known player and a relationship status exists; otherwise it
        /// uses white. The colour is scaled by 1.5 before drawing.
        /// </summary>
        private void AddMessage(ReceivedMessage receivedMessage, bool isFirstMessage)
        {
            if (MySandboxGame.Config.MutedPlayers.Contains(receivedMessage.Sender))
                return;

            MyDiplomaticParty party = new MyDiplomaticParty(MySession.Static.LocalIdentityId);
            Color color = Color.White;
            if (receivedMessage.Sender != 0L)
            {
                MyPlayer.PlayerId senderId = new MyPlayer.PlayerId(receivedMessage.Sender);
                MyPlayer sender = MyPlayers.Static.GetPlayer(senderId);
                if (sender != null)
                {
                    MyDiplomaticParty senderParty = new MyDiplomaticParty(sender.Identity.Id);
                    MyDiplomaticRelationship relationship = MyDiplomacyManager.GetDiplomaticRelationshipBetweenParties(party, senderParty);

                    if (relationship != null && relationship.StatusDefinition != null)
                    {
                        color = relationship.StatusDefinition.Color;
                    }
                }
            }
            color *= 1.5f;

            // Breaks the line before each message after the first, so the text neither starts nor
            // ends with an empty line.
            if (!isFirstMessage)
            {
                m_messageControl.AppendLine();
            }



            // The message formats itself through the view's append method at the view's text
            // scale, and the view then scrolls so the newest line is visible.
            receivedMessage.AddFormattedMessage(m_messageControl.AppendText, m_messageControl.TextScale, color);
            m_messageControl.ScrollToBottom();
        }

        /// <summary>
        /// Cycles the selected channel among public channels for the textbox's control-change input
        /// and always returns true. Moving forward wraps by modulo: with four channels and index 3
        /// selected, 4 % 4 gives index 0, and non-public channels are stepped over.
        /// </summary>
        private bool OnControlChangePressed(bool nextControl)
        {
            if (nextControl)
            {
                int channel = m_selectedChannel + 1;
                while (m_channelDefinitions[channel % m_channelDefinitions.Count].Public == false)
                    ++channel;

                SetSelectedChannel(channel % m_channelDefinitions.Count);
            }
            else
            {
                int channel = m_selectedChannel - 1;
                if (channel < 0)
                    channel = m_channelDefinitions.Count - 1;
                // Steps back over non-public channels, wrapping past index 0 to the last channel.
                while (m_channelDefinitions[channel % m_channelDefinitions.Count].Public == false)
                    channel = (channel - 1 + m_channelDefinitions.Count) % m_channelDefinitions.Count;

                SetSelectedChannel(channel);
            }

            return true;
        }

        /// <summary>
        /// Scheduler callbacks; they only set flags, and HandleFading does the per-update work.
        /// </summary>
        private void StartFadeout(long interval)
        {
            m_fadingOut = true;
        }

        private void StartFadeoutTextbox(long interval)
        {
            m_fadingOutExtraControls = true;
        }

        /// <summary>
        /// Changing the value adds or removes the StartFadeout callback; setting the current value
        /// again does nothing, so repeated calls never queue it twice. Before the session is ready,
        /// scheduling waits for the OnReady event.
        /// </summary>
        public bool FadeoutScheduled
        {
            get
            {
                return m_fadeoutScheduled;
            }
            set
            {
                if (m_fadeoutScheduled == value)
                    return;

                if (m_fadeoutScheduled)
                {
                    MySession.Static.GameUpdateScheduler.RemoveScheduledUpdate(StartFadeout);
                    MySession.Static.OnReady -= OnSessionReady;
                }
                else
                {
                    if (MySession.Static.Ready)
                    {
                        MySession.Static.GameUpdateScheduler.AddScheduledCallback(StartFadeout, m_fadeoutDelay);
                    }
                    else
                    {
                        MySession.Static.OnReady += OnSessionReady;
                    }
                }

                m_fadeoutScheduled = value;
            }
        }

        /// <summary>
        /// Unsubscribes itself before scheduling so the ready event schedules the fade only once.
        /// </summary>
        private void OnSessionReady()
        {
            MySession.Static.OnReady -= OnSessionReady;
            MySession.Static.GameUpdateScheduler.AddScheduledCallback(StartFadeout, m_fadeoutDelay);
        }

        /// <summary>
        /// Same add-or-remove pattern as FadeoutScheduled, but it schedules directly without
        /// waiting for the session to be ready.
        /// </summary>
        public bool FadeoutAdditionalControlsScheduled
        {
            get
            {
                return m_fadeoutAdditionalControlsScheduled;
            }
            set
            {
                if (m_fadeoutAdditionalControlsScheduled == value)
                    return;

                if (m_fadeoutAdditionalControlsScheduled)
                {
                    MySession.Static.GameUpdateScheduler.RemoveScheduledUpdate(StartFadeoutTextbox);
                }
                else
                {
                    MySession.Static.GameUpdateScheduler.AddScheduledCallback(StartFadeoutTextbox, m_additionalControlsFadeoutDelay);
                }

                m_fadeoutAdditionalControlsScheduled = value;
            }
        }

        /// <summary>
        /// Each update lowers an active alpha by 0.02 and clamps it at zero, so a fade from 1 lasts
        /// 50 updates. The input controls are given m_additionalControlsAlpha on every call, fading
        /// or not.
        /// </summary>
        private void HandleFading()
        {
            if (m_fadingOut)
            {
                Alpha -= 0.02f;
                if (Alpha <= 0)
                {
                    Alpha = 0;
                    m_fadingOut = false;
                }
            }

            if (m_fadingOutExtraControls)
            {
                m_additionalControlsAlpha -= 0.02f;
                if (m_additionalControlsAlpha <= 0)
                {
                    m_additionalControlsAlpha = 0;
                    m_fadingOutExtraControls = false;
                }
            }

            m_chatSettings.Alpha = m_additionalControlsAlpha;
            m_channelSelector.Alpha = m_additionalControlsAlpha;
            m_chatTextbox.Alpha = m_additionalControlsAlpha;
            m_selectedChannelName.Alpha = m_additionalControlsAlpha;
            for (int i = 0; i < m_chatChannels.Length; ++i)
                if (m_chatChannels[i] != null)
                    m_chatChannels[i].Alpha = m_additionalControlsAlpha;
            m_addChatChannel.Alpha = m_additionalControlsAlpha;
        }
    }
}
