/*
 * Shows a HUD panel about the ownership area the player is standing in. Each Update looks up the
 * area under the local character, or under the camera when the character is dead. A change of
 * area, or a contested area, fades the panel in. Update runs a four-state fade (Hidden, Showing,
 * Shown, Hiding) that produces m_currentAlpha. UpdateControls then rebuilds the texts, colours and
 * layout from m_areaInfo and that alpha. The one-line summary label fades opposite to the detailed
 * labels, as does TopLabelAlpha. RecreateControls must run before any Update, because
 * UpdateControls dereferences the labels and banners it creates.
 */
using System;
using System.Text;
using Medieval.Entities.Components.Planet;
using Medieval.GameSystems;
using Medieval.GameSystems.Factions;
using Medieval.GUI.Controls;
using Medieval.ObjectBuilders.Components;
using Sandbox;
using Sandbox.Definitions;
using Sandbox.Game.Entities;
using Sandbox.Game.Entities.Entity.Stats;
using Sandbox.Game.Players;
using Sandbox.Game.SessionComponents;
using Sandbox.Game.World;
using Sandbox.Graphics.GUI;
using VRage.Utils;
using VRageMath;

namespace Medieval.GUI.Hud
{
    /// <summary>
    /// Displays basic information about the area where the player is currently located.
    /// </summary>
    public class MyGuiControlAreaInfo : MyGuiControlBase
    {
        /// <summary>
        /// Showing and Hiding move alpha across m_animationDuration, Shown holds alpha at 1 until
        /// m_timeUntilHide runs out, and Hidden pins alpha to 0.
        /// </summary>
        private enum MyAreaInfoTransitionState
        {
            Hidden,
            Showing,
            Shown,
            Hiding
        }

        /// <summary>
        /// Durations in seconds, consumed through MySandboxGame.SecondsSinceLastFrame; HoldTime
        /// seeds the hold countdown when a fade-in completes.
        /// </summary>
        private static double FadeInDuration = 0.2;
        private static double FadeOutDuration = 1.0;
        private static double HoldTime = 3.0;
        private MyPlanetAreaOwnershipComponent.AreaInfo m_areaInfo;
        /// <summary>
        /// Starts at 0, while Update uses -1 for "no character", so the first Update without a
        /// character still counts as an area change and starts a fade-in.
        /// </summary>
        private long m_currentAreaId;
        /// <summary>
        /// Kept within 0..1 by the clamps in Update, and drives every label and banner alpha in
        /// UpdateControls.
        /// </summary>
        private float m_currentAlpha;
        private MyAreaInfoTransitionState m_currentAnimationState;
        /// <summary>
        /// Seconds left in the Shown state; ShowAreaInfoControl resets it, which lets repeated
        /// triggers keep the panel up.
        /// </summary>
        private double m_timeUntilHide;
        /// <summary>
        /// Elapsed seconds of the current fade; ShowAreaInfoControl may preset it so a fade-in
        /// resumes from the current alpha.
        /// </summary>
        private double m_animationTime;
        private double m_animationDuration;

        /// <summary>
        /// Reused buffers, cleared at the start of every UpdateControls and refilled from
        /// m_areaInfo.
        /// </summary>
        private StringBuilder m_simplifiedText = new StringBuilder();
        private StringBuilder m_areaName = new StringBuilder();
        private StringBuilder m_ownerName = new StringBuilder();
        private StringBuilder m_factionName = new StringBuilder();
        private StringBuilder m_areaState = new StringBuilder();

        /// <summary>
        /// Summary line drawn with the inverse alpha, so it is visible while the detailed labels
        /// are faded out.
        /// </summary>
        private MyGuiControlLabel m_simplifiedLabel;
        private MyGuiControlLabel m_areaNameLabel;
        private MyGuiControlLabel m_ownerNameLabel;
        private MyGuiControlLabel m_factionNameLabel;
        private MyGuiControlLabel m_statusLabel;

        /// <summary>
        /// The owner banner sits to the left of the widest label and the faction banner to the
        /// right; both stay invisible when no id resolves.
        /// </summary>
        private MyGuiControlBanner m_ownerBanner;
        private MyGuiControlBanner m_factionBanner;

        /// <summary>
        /// Alpha value of the top Label the HUD should hide when this control is visible
        /// </summary>
        public float TopLabelAlpha => 1.0f - m_currentAlpha;

        /// <inheritdoc />
        public MyGuiControlAreaInfo()
            : base( null, 
                    null,
                    null,
                    null,
                    null,
                    true,
                    false,
                    false, 
                    MyGuiControlHighlightType.WHEN_ACTIVE,
                    MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER)
        {
            base.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER;
            // Keeps the existing RGB of the mask but forces its alpha channel to fully opaque.
            base.ColorMask = new Vector4(base.ColorMask.X, base.ColorMask.Y, base.ColorMask.Z, 1.0f);
            base.Position = Vector2.Zero;
            // Children are laid out in this 0..1 space, with x = 0.5 as the horizontal centre used
            // by every label position below.
            base.Size = Vector2.One;

            // Must run here, since Update and UpdateControls assume all seven child controls
            // exist.
            RecreateControls();
        }

        /// <summary>
        /// Clears the element list, then builds five empty labels and two banners with id 0;
        /// UpdateControls fills in text, colour and position every frame.
        /// </summary>
        private void RecreateControls()
        {
            // Recreate all the controls
            Elements.Clear(true);

            var space = String.Empty;

            m_simplifiedLabel = new MyGuiControlLabel( text: space );
            Elements.Add(m_simplifiedLabel);

            // Area Name
            m_areaNameLabel = new MyGuiControlLabel( text: space );
            Elements.Add(m_areaNameLabel);

            // Owner Name
            m_ownerNameLabel = new MyGuiControlLabel( text: space );
            Elements.Add(m_ownerNameLabel);

            // Faction Name
            m_factionNameLabel = new MyGuiControlLabel( text: space );
            Elements.Add(m_factionNameLabel);

            // Area state
            m_statusLabel = new MyGuiControlLabel( text: space );
            Elements.Add(m_statusLabel);

            // Banner of the owner
            m_ownerBanner = new MyGuiControlBanner(bannerPosition: Vector2.Zero,
                                                   bannerSize: new Vector2(0.075f, 0.1f),
                                                   factionId: 0,
                                                   scaleMultiplier: 1.4f
                                                  );
            // Right-top origin makes the banner's position its right edge, so it can be placed
            // just left of the text block.
            m_ownerBanner.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_RIGHT_AND_VERTICAL_TOP;
            Elements.Add(m_ownerBanner);

            // Banner of the faction
            m_factionBanner = new MyGuiControlBanner(bannerPosition: Vector2.Zero,
                                                   bannerSize: new Vector2(0.075f, 0.1f),
                                                   factionId: 0,
                                                   scaleMultiplier: 1.4f
                                                  );
            // Left-top origin makes the position its left edge, mirroring the owner banner on the
            // right side of the text.
            m_factionBanner.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP;
            Elements.Add(m_factionBanner);
        }
       
        /// <inheritdoc />
        public override void Update()
        {
            // Base update runs first, then area lookup, then the fade state machine, then layout
            // in UpdateControls.
            base.Update();
            long newAreaId = -1;

            var planetAreaSystem = MySession.Static.Components.Get<MyAreaOwnershipSystem>();
            // Without the ownership system the method returns before the fade and layout steps, so
            // alpha and labels keep their last values; this early return is also why
            // UpdateControls can use the system without a null check.
            if (planetAreaSystem == null)
                return;
            if ( MySession.Static.LocalCharacter != null)
            {
                var localStats = MySession.Static.LocalCharacter.Components.Get<MyEntityStatComponent>();
                // If the player is dead the camera position is used instead of the character position
                Vector3D position = localStats?.IsDead() == true ? MySector.ActiveCamera.GetPosition() : MySession.Static.LocalCharacter.PositionComp.GetPosition();
                // Area id and area info both come from the same position, so they describe the
                // same area.
                newAreaId = planetAreaSystem.GetAreaId(position);
                m_areaInfo = planetAreaSystem.GetAreaInfo(position);
            }
            else
            {
                // With no character, m_areaInfo is null and newAreaId stays -1; UpdateControls
                // then shows the no-area texts.
                m_areaInfo = null;
            }
            // Any change of area, including to or from -1, restarts the fade-in or just refreshes
            // the hold timer if the panel is already up.
            if (newAreaId != m_currentAreaId)
            {
                ShowAreaInfoControl();
                m_currentAreaId = newAreaId;
            }

            if (m_areaInfo != null)
            {
                // Always show when state is contested (due to timer updates)
                switch (m_areaInfo.State)
                {
                    // Re-triggered on every Update while contested, so the hold timer never
                    // reaches zero and the live countdown stays visible.
                    case MyObjectBuilder_PlanetAreaOwnershipComponent.AreaState.Contested:
                    {
                        ShowAreaInfoControl();
                        break;
                    }
                }
            }

            switch (m_currentAnimationState)
            {
                case MyAreaInfoTransitionState.Hidden:
                {
                    m_currentAlpha = 0.0f;
                    m_animationTime = 0.0;
                    break;
                }
                case MyAreaInfoTransitionState.Showing:
                {
                    // Quadratic ease: for the 0.2 s fade-in at 0.1 s elapsed, normalized time is
                    // 0.5, squared 0.25, so alpha is 0.25.
                    m_animationTime += MySandboxGame.SecondsSinceLastFrame;
                    var normalizedTime = m_animationTime / m_animationDuration;
                    normalizedTime *= normalizedTime;
                    m_currentAlpha = MyMath.Clamp((float)normalizedTime, 0.0f, 1.0f);
                    // On completion the hold countdown starts from HoldTime and the elapsed time
                    // is reset for the later fade-out.
                    if (m_animationTime >= m_animationDuration)
                    {
                        m_currentAnimationState = MyAreaInfoTransitionState.Shown;
                        m_timeUntilHide = HoldTime;
                        m_animationTime = 0.0;
                    }
                    break;
                }
                case MyAreaInfoTransitionState.Shown:
                {
                    m_currentAlpha = 1.0f;
                    // Counts down by frame time; the first frame at or below zero switches to
                    // Hiding with the 1.0 s fade-out.
                    m_timeUntilHide -= MySandboxGame.SecondsSinceLastFrame;
                    if (m_timeUntilHide <= 0.0)
                    {
                        m_timeUntilHide = 0.0;
                        m_currentAnimationState = MyAreaInfoTransitionState.Hiding;
                        m_animationTime = 0.0;
                        m_animationDuration = FadeOutDuration;
                    }
                    break;
                }
                case MyAreaInfoTransitionState.Hiding:
                {
                    // Same quadratic curve reversed: at 0.5 s of the 1.0 s fade-out, alpha is 1 -
                    // 0.25 = 0.75.
                    m_animationTime += MySandboxGame.SecondsSinceLastFrame;
                    var normalizedTime = m_animationTime / m_animationDuration;
                    normalizedTime *= normalizedTime;
                    m_currentAlpha = MyMath.Clamp(1.0f - (float)normalizedTime, 0.0f, 1.0f);
                    if (m_animationTime >= m_animationDuration)
                    {
                        m_currentAnimationState = MyAreaInfoTransitionState.Hidden;
                        m_animationTime = 0.0;

                        // Make sure all controls are hidden
                        m_currentAlpha = 0.0f;
                        // Banners are made fully transparent on reaching Hidden, since
                        // UpdateControls no longer repositions them in that state.
                        m_ownerBanner.ColorMask = Color.Transparent;
                        m_factionBanner.ColorMask = Color.Transparent;
                    }
                    break;
                }
            }

            // Runs every Update, even when Hidden, so text and layout stay current for the next
            // fade-in.
            UpdateControls();
        }

        /// <summary>
        /// Rebuilds all texts from m_areaInfo, derives colours from m_currentAlpha, stacks the
        /// labels vertically and places the banners either side of the widest label.
        /// </summary>
        private void UpdateControls()
        {
            m_simplifiedText.Clear();
            m_areaName.Clear();
            m_factionName.Clear();
            m_ownerName.Clear();
            m_areaState.Clear();
            // The summary label uses the inverse alpha: at alpha 0.25 it is drawn at 0.75 opacity.
            Color decayedColor = new Color(1f, 1f, 1f, 1f - m_currentAlpha);
            Color fullColor = new Color(1f, 1f, 1f, m_currentAlpha);
            Color statusColor = Color.Red;
            // Zero alpha hides a control without removing it from Elements.
            Color inactiveColor = new Color(1, 1, 1, 0);

            var planetAreaSystem = MySession.Static.Components.Get<MyAreaOwnershipSystem>();
            long ownerIdentityId = 0;
            long factionId = 0;

            if (m_areaInfo != null)
            {
                statusColor = MyAreaOwnershipSystem.GetStateColor(m_areaInfo.State);
                // The state colour keeps its RGB, while its alpha follows the fade: at alpha 0.5
                // the byte is 127.
                statusColor.A = (byte)(255.0f * m_currentAlpha);
                // Appends the enum value's name, which the contested case extends with a
                // countdown.
                m_areaState.Append(m_areaInfo.State);
                switch (m_areaInfo.State)
                {
                    case MyObjectBuilder_PlanetAreaOwnershipComponent.AreaState.Contested:
                    {
                        if (MySession.Static.LocalCharacter != null)
                        {
                            // The countdown always uses the character position, even when Update
                            // looked up the area at the camera because the character is dead.
                            Vector3D position = MySession.Static.LocalCharacter.PositionComp.GetPosition();
                            TimeSpan timeUntilNextState = planetAreaSystem.GetTimeUntilNextState(position);
                            // Formats as minutes and seconds, e.g. 1 min 5 s gives " (01:05)".
                            m_areaState.AppendFormat(" ({0})", timeUntilNextState.ToString("mm\\:ss"));
                        }
                        break;
                    }
                }

                // Update area name
                m_areaName.Append(string.IsNullOrEmpty(m_areaInfo.Name) ? $"{m_areaInfo.State} Area" : m_areaInfo.Name);
                // Owner 0 means no owner, which leaves both name buffers empty, so both labels and
                // both banners stay hidden.
                if (m_areaInfo.Owner != 0)
                {
                    var identity = MyIdentities.Static.GetIdentity(m_areaInfo.Owner);
                    if (identity != null)
                    {
                        m_ownerName.Append(identity.DisplayName);
                        ownerIdentityId = identity.Id;
                    }

                    // The faction is found through the owner identity, so a faction is shown only
                    // for an owned area.
                    var faction = MyFactionManager.GetPlayerFaction(m_areaInfo.Owner);
                    if (faction != null)
                    {
                        m_factionName.Append(faction.FactionName);
                        factionId = faction.FactionId;
                    }
                }
            }
            else
            {
                // No area info, from a missing character or a null lookup, shows these fixed texts
                // instead.
                m_areaName.Append("Terra Incognita");
                m_areaState.Append("No areas are available on this planet");
            }

            // Builds "Area - Faction - Owner", leaving out any part whose name is empty.
            m_simplifiedText.Append(m_areaName);
            if (m_factionName.Length > 0)
            {
                m_simplifiedText.Append(" - ");
                m_simplifiedText.Append(m_factionName);
            }
            if (m_ownerName.Length > 0)
            {
                m_simplifiedText.Append(" - ");
                m_simplifiedText.Append(m_ownerName);
            }
            
            
            // During Showing the summary text is left unchanged, so the line fading out keeps the
            // previous text rather than switching to the new area.
            if (m_currentAnimationState != MyAreaInfoTransitionState.Showing)
            {
                m_simplifiedLabel.Text = m_simplifiedText.ToString();
            }
            m_simplifiedLabel.ColorMask = decayedColor;
            m_simplifiedLabel.RecalculateSize();
            // Centres horizontally: a label 0.2 wide goes to x = 0.5 - 0.1 = 0.4.
            m_simplifiedLabel.Position = new Vector2(0.5f - m_simplifiedLabel.Size.X / 2.0f, 0.0f);

            m_areaNameLabel.Text = m_areaName.ToString();
            m_areaNameLabel.TextScale = 1.2f;
            m_areaNameLabel.ColorMask = fullColor;
            m_areaNameLabel.RecalculateSize();
            // The area name anchors the stack at y = 0.12, and each following label sits at the
            // previous label's bottom edge.
            m_areaNameLabel.Position = new Vector2(0.5f - m_areaNameLabel.Size.X / 2.0f, 0.12f);

            // Update faction and owner labels
            if (m_factionName.Length > 0)
            {
                m_factionNameLabel.Text = m_factionName.ToString();
                m_factionNameLabel.ColorMask = fullColor;
            }
            else
            {
                m_factionNameLabel.ColorMask = inactiveColor;
            }
            // Sized and positioned even when hidden, because the owner label is placed below it.
            m_factionNameLabel.RecalculateSize();
            m_factionNameLabel.Position = new Vector2(0.5f - m_factionNameLabel.Size.X / 2.0f, 
                                                      m_areaNameLabel.Position.Y + m_areaNameLabel.Size.Y);

            if (m_ownerName.Length > 0)
            {
                m_ownerNameLabel.Text = m_ownerName.ToString();
                // The owner name is smaller when it sits below a faction name, and matches the
                // area name's 1.2 scale when it stands alone.
                m_ownerNameLabel.TextScale = m_factionName.Length > 0 ? 0.8f : 1.2f;
                m_ownerNameLabel.ColorMask = fullColor;
                m_ownerNameLabel.RecalculateSize();
                if (m_factionName.Length > 0)
                {
                    m_ownerNameLabel.Position = new Vector2(0.5f - m_ownerNameLabel.Size.X / 2.0f, 
                                                            m_factionNameLabel.Position.Y + m_factionNameLabel.Size.Y);
                }
                else
                {
                    m_ownerNameLabel.Position = new Vector2(0.5f - m_ownerNameLabel.Size.X / 2.0f, 
                                                            m_areaNameLabel.Position.Y + m_areaNameLabel.Size.Y);
                }
            }
            else
            {
                // When hidden, the owner label keeps its previous position, which the status label
                // below still uses as its anchor.
                m_ownerNameLabel.ColorMask = inactiveColor;
            }

            // Update status label
            if (m_areaInfo != null && m_areaInfo.State == MyObjectBuilder_PlanetAreaOwnershipComponent.AreaState.Contested)
            {
                // Only a contested area shows the status line; other states leave the text built
                // above unused.
                m_statusLabel.Text = m_areaState.ToString();
                m_statusLabel.TextScale = 1.0f;
                m_statusLabel.ColorMask = statusColor;
                m_statusLabel.RecalculateSize();
                m_statusLabel.Position = new Vector2(0.5f - m_statusLabel.Size.X / 2.0f,
                    m_ownerNameLabel.Position.Y + m_ownerNameLabel.Size.Y);
            }
            else
            {
                m_statusLabel.ColorMask = inactiveColor;
            }

            // The widest visible label sets the banner spacing: with a widest width of 0.3, the
            // owner banner's right edge is at 0.34 and the faction banner's left edge at 0.66.
            float maxNamePosX = 0.0f;
            if (m_areaNameLabel.Size.X > maxNamePosX)
                maxNamePosX = m_areaNameLabel.Size.X;
            if (m_factionNameLabel.Size.X > maxNamePosX)
                maxNamePosX = m_factionNameLabel.Size.X;
            if (m_ownerNameLabel.Size.X > maxNamePosX)
                maxNamePosX = m_ownerNameLabel.Size.X;
            if (m_statusLabel.Size.X > maxNamePosX)
                maxNamePosX = m_statusLabel.Size.X;

            if (ownerIdentityId != 0)
            {
                // Banners are only moved and faded in while the panel is not Hidden; in Hidden
                // they get zero alpha.
                if (m_currentAnimationState != MyAreaInfoTransitionState.Hidden)
                {
                    m_ownerBanner.Position = new Vector2(0.49f - maxNamePosX / 2.0f, m_areaNameLabel.Position.Y);
                    m_ownerBanner.Size = new Vector2(0.075f, 0.1f);
                    m_ownerBanner.ColorMask = fullColor;
                    m_ownerBanner.Alpha = m_currentAlpha;
                    m_ownerBanner.SetBorder(2);
                }
                else
                {
                    m_ownerBanner.ColorMask = inactiveColor;
                    m_ownerBanner.Alpha = 0.0f;
                }
            }
            else
            {
                m_ownerBanner.ColorMask = inactiveColor;
                m_ownerBanner.Alpha = 0.0f;
            }
            // Called every update, with 0 when there is no owner identity, so the banner always
            // reflects the current area.
            m_ownerBanner.SetBanner(ownerIdentityId);

            if (factionId != 0)
            {
                if (m_currentAnimationState != MyAreaInfoTransitionState.Hidden)
                {
                    m_factionBanner.Position = new Vector2(0.51f + maxNamePosX / 2.0f, m_areaNameLabel.Position.Y);
                    m_factionBanner.Size = new Vector2(0.075f, 0.1f);
                    m_factionBanner.ColorMask = fullColor;
                    m_factionBanner.Alpha = m_currentAlpha;
                    m_factionBanner.SetBorder(2);
                }
                else
                {
                    m_factionBanner.ColorMask = inactiveColor;
                    m_factionBanner.Alpha = 0.0f;
                }
            }
            else
            {
                m_factionBanner.ColorMask = inactiveColor;
                m_factionBanner.Alpha = 0.0f;
            }
            // Same as the owner banner, keyed by faction id rather than identity id.
            m_factionBanner.SetBanner(factionId);


        }

        /// <summary>
        /// Resets the hold timer on every call; the state only changes when the panel is Hidden or
        /// Hiding, so repeated calls while Showing or Shown just extend the display.
        /// </summary>
        private void ShowAreaInfoControl()
        {
            // Reset hide timer
            m_timeUntilHide = 3.0;

            if (m_currentAnimationState != MyAreaInfoTransitionState.Shown && m_currentAnimationState != MyAreaInfoTransitionState.Showing)
            {
                // Start the transition to showing the new control
                m_animationDuration = FadeInDuration;
                // Seeds elapsed time from the current alpha, so an interrupted fade-out resumes
                // the fade-in part way: at alpha 0.6 it starts at 0.12 of 0.2 s.
                m_animationTime = m_currentAlpha * m_animationDuration;
                m_currentAnimationState = MyAreaInfoTransitionState.Showing;
            }
        }
    }
}
