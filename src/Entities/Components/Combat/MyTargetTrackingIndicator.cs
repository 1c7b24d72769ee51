/*
 * Draws a HUD marker of three coloured segments, one per swing direction, around a tracked
 * target's screen position. Segment size follows the distance to the active camera, and a blocking
 * progress value pushes the segments inward or outward. On each Draw call a target colour is
 * picked for each segment from blocking coverage and charge direction. The nested segment class
 * then fades that segment's colour toward its target over 0.2 seconds of game time. The colour,
 * scale and offset properties are read on every Draw call, and debug drawing adds the tracking
 * component's aim-angle limits.
 */
using System;
using System.Collections.Generic;
using Medieval.Definitions.Combat;
using Medieval.GUI.Hud;
using Sandbox.Game.World;
using VRage;
using VRage.Components.Entity.Camera;
using VRage.Utils;
using VRageMath;
using VRageRender;

namespace Medieval.Entities.Components.Combat
{
    /// <summary>
    /// Keeps one SegmentData per swing direction across frames, and the fade state lives there. A
    /// freshly built instance restarts every fade on its first Draw.
    /// </summary>
    class MyTargetTrackingIndicator
    {
        /// <summary>
        /// Read only by the debug overlay, for RotationOffset and Definition.AimDirectionAngle.
        /// </summary>
        readonly MyTargetTrackingComponent m_trackingComponent;

        public MyTargetLockableEntityComponent TrackedEntity { get; set; }
        public MyCombatComponent CombatComponent { get; set; }

        public Nullable<TimeSpan> TrackingLostTime { get; set; }

        /// <summary>
        /// Multiplies every drawn segment's alpha; 0.5 halves it.
        /// </summary>
        public float Alpha { get; set; }

        public float IndicatorScale { get; set; }
        public float IndicatorVerticalOffset { get; set; }

        /// <summary>
        /// Distance each segment moves from the anchor along its UpVector, before scaling by camera
        /// distance and IndicatorScale.
        /// </summary>
        public float IndicatorMinOffset { get; set; }
        public float IndicatorMaxOffset { get; set; }

        /// <summary>
        /// Alpha given to segments that are not the current swing direction, before Alpha
        /// multiplies it.
        /// </summary>
        public byte IndicatorInactiveTransparency { get; set; }

        public Color DefaultColor { get; set; }
        public Color BlockingColor { get; set; }
        public Color ChargingColor { get; set; }

        readonly Dictionary<SwingDirection, SegmentData> m_directionSegments = new Dictionary<SwingDirection, SegmentData>();

        public MyTargetTrackingIndicator(MyTargetTrackingComponent trackingComponent)
        {
            m_trackingComponent = trackingComponent;

            // DefaultColor is read here at construction; the first Draw fades each segment from
            // this colour to whatever DefaultColor holds at that time.
            m_directionSegments[SwingDirection.Left] = new SegmentData(SwingDirection.Left, DefaultColor);
            m_directionSegments[SwingDirection.Right] = new SegmentData(SwingDirection.Right, DefaultColor);
            m_directionSegments[SwingDirection.Forward] = new SegmentData(SwingDirection.Forward, DefaultColor);
        }

        #region Drawing Indicators
        public void Draw(SwingDirection currentSwingDirection, SwingDirection chargeDirection, bool isBlocking, float blockingProgress)
        {
            if (TrackedEntity == null || !TrackedEntity.IsValidTarget)
            {
                return;
            }

            // Normalize returns the vector's original length, which serves as the camera distance.
            var cameraToTarget = MyCameraComponent.ActiveCamera.GetPosition() - TrackedEntity.TargetingPosition;
            var cameraDistance = (float)cameraToTarget.Normalize();

            var scale = 1f;
            // Skips the division when the camera sits on the target, keeping scale 1. At distance
            // 7, scale is 0.1.
            if (cameraDistance > 0)
            {
                scale = 0.7f / cameraDistance;
            }

            Vector2 position = Vector2.Zero;
            bool computeScreenCoord = false;

            MyHudMarkerRenderMedieval.TryComputeScreenPoint(TrackedEntity.TargetingPosition, out position, out computeScreenCoord);
            // Moves the projected target point from HUD coordinates into screen coordinates.
            position = MyHudMarkerRenderMedieval.ConvertHudCoordinateToScreenCoordinate(position);

            // Negative Y is up on screen, so this lifts the anchor by the vertical offset, scaled
            // like the segments.
            position += -Vector2.UnitY * scale * IndicatorScale * IndicatorVerticalOffset;

            var localOffset = 0f;
            
            // Blocking runs the offset from max down to min as progress grows, closing the
            // segments in. With min 10, max 30 and progress 0.25, blocking gives 25 and not
            // blocking gives 15.
            if (isBlocking)
            {
                localOffset = MathHelper.Lerp(IndicatorMaxOffset, IndicatorMinOffset, blockingProgress);
            }
            else
            {
                localOffset = MathHelper.Lerp(IndicatorMinOffset, IndicatorMaxOffset, blockingProgress);
            }

            // The offset uses the unclamped scale while size uses the clamped one. At distance
            // 0.35, scale 2 doubles the offset, but sizes stay at scale 1.
            localOffset *= scale * IndicatorScale;
            scale = MathHelper.Clamp(scale, 0, 1);

            foreach (var segment in m_directionSegments.Values)
            {
                // A segment never targeted yet starts its first fade here.
                if (segment.TargetSet == null)
                {
                    segment.SetTarget(DefaultColor);
                }

                var color = segment.CurrentColor;

                // A segment whose current colour has zero alpha is neither drawn nor retargeted
                // below.
                if (color.A != 0)
                {
                    if (segment.Direction != currentSwingDirection)
                    {
                        // For example, an inactive transparency of 128 with Alpha 0.5 ends at 64.
                        color.A = IndicatorInactiveTransparency;
                    }

                    color.A = (byte)(color.A * Alpha);

                    var size = segment.Size * scale * IndicatorScale;

                    // Centres the rectangle on the anchor before shifting it along the segment's
                    // direction.
                    var rect = new RectangleF(position.X - (size.X / 2), position.Y - (size.Y / 2), size.X, size.Y);
                    rect.Position += localOffset * segment.UpVector;

                    var segmentColor = DefaultColor;

                    // Blocking takes precedence: the charging colour applies only while not
                    // blocking.
                    if (isBlocking)
                    {
                        if (CombatComponent.IsDirectionCovered(segment.Direction))
                        {
                            segmentColor = BlockingColor;
                        }
                    }
                    else if (chargeDirection == segment.Direction)
                    {
                        segmentColor = ChargingColor;
                    }

                    // Retargets only on change, so the fade is not restarted every frame. This
                    // frame was already coloured from CurrentColor, so the new target shows from
                    // the next frame.
                    if (segment.TargetColor != segmentColor)
                    {
                        segment.SetTarget(segmentColor);
                    }

                    Rectangle? rect2 = null;

                    MyRenderProxy.DrawSprite(segment.Texture, ref rect, false, ref rect2, color, 0f, Vector2.UnitX, ref Vector2.Zero, 0, 0f, true, null, VRageRender.Messages.SpriteBatchMode.QueuedDeffered);

                    // The arrow overlay marks only the segment for the current swing direction.
                    if (segment.Direction == currentSwingDirection)
                    {
                        MyRenderProxy.DrawSprite(segment.ChargingTexture, ref rect, false, ref rect2, color, 0f, Vector2.UnitX, ref Vector2.Zero, 0, 0f, true, null, VRageRender.Messages.SpriteBatchMode.QueuedDeffered);
                    }

                    // The inner overlay appears as soon as the target is the blocking colour, even
                    // while the colour is still fading toward it.
                    if (segment.TargetColor == BlockingColor)
                    {
                        MyRenderProxy.DrawSprite(segment.BlockingTexture, ref rect, false, ref rect2, color, 0f, Vector2.UnitX, ref Vector2.Zero, 0, 0f, true, null, VRageRender.Messages.SpriteBatchMode.QueuedDeffered);
                    }
                }
            }

            if (MyDebugDrawSettings.ENABLE_DEBUG_DRAW && MyCombatComponent.DebugCombat)
            {
                MyRenderProxy.DebugDrawSphere(TrackedEntity.TargetingPosition, 0.03f, Color.White, 1f);

                var fullscreen = Sandbox.Graphics.MyGuiManager.GetFullscreenRectangle();

                var rotationOffset = m_trackingComponent.RotationOffset;
                MyRenderProxy.DebugDrawText2D(position, string.Format("horizonal={0:0.0}\nvertical={1:0.0}", MathHelper.ToDegrees(rotationOffset.X), MathHelper.ToDegrees(rotationOffset.Y)), Color.White, 1f, MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP);

                var angleDegrees1 = MathHelper.ToDegrees(m_trackingComponent.Definition.AimDirectionAngle);
                // Screen Y grows downward, so (sin a, -cos a) points a degrees off straight up.
                // For a 30° limit, this line uses -30° and points to (-0.5, -0.866); the next uses
                // +30°. Both are drawn 1000 units long.
                var lineEnd1 = new Vector2((float)Math.Sin(MathHelper.ToRadians(-angleDegrees1)), -(float)Math.Cos(MathHelper.ToRadians(-angleDegrees1)));
                MyRenderProxy.DebugDrawLine2D(position, position + lineEnd1 * 1000, Color.Orange, Color.OrangeRed);

                var angleDegrees2 = MathHelper.ToDegrees(m_trackingComponent.Definition.AimDirectionAngle);
                var lineEnd2 = new Vector2((float)Math.Sin(MathHelper.ToRadians(angleDegrees2)), -(float)Math.Cos(MathHelper.ToRadians(angleDegrees2)));
                MyRenderProxy.DebugDrawLine2D(position, position + lineEnd2 * 1000, Color.Orange, Color.OrangeRed);

                // Draws a vertical line from the anchor down to the bottom edge of the screen.
                MyRenderProxy.DebugDrawLine2D(position, new Vector2(position.X, fullscreen.Height), Color.Orange, Color.OrangeRed);
            }
        }
        #endregion

        #region Helper Classes

        /// <summary>
        /// Holds one segment's textures, base size, direction and colour fade. The fade runs from
        /// m_sourceColor to TargetColor, starting at TargetSet.
        /// </summary>
        class SegmentData
        {
            private Color m_sourceColor = Color.White;

            /// <summary>
            /// Fade length in seconds of game time.
            /// </summary>
            const double Duration = 0.2;

            public string Texture { get; private set; }
            public string BlockingTexture { get; private set; }
            public string ChargingTexture { get; private set; }

            public Vector2 Size { get; private set; }
            public SwingDirection Direction { get; private set; }

            public Color TargetColor { get; private set; }
            /// <summary>
            /// Null until SetTarget or Flash first runs; while null, CurrentColor is TargetColor.
            /// </summary>
            public TimeSpan? TargetSet { get; private set; }
            public Vector2 UpVector { get; private set; }

            public Color CurrentColor
            {
                get
                {
                    if (TargetSet == null)
                    {
                        return TargetColor;
                    }

                    // The weight is the elapsed fraction of Duration. 0.05 s after SetTarget gives
                    // 0.25, a quarter of the way from source to target.
                    var timeSinceTargetSet = ((VRage.Session.MySession)MySession.Static).ElapsedGameTime - TargetSet.Value;
                    var lerpValue = timeSinceTargetSet.TotalSeconds;

                    if (lerpValue > Duration)
                    {
                        return TargetColor;
                    }

                    var serpValue = (float)(lerpValue / Duration);

                    return Color.Lerp(m_sourceColor, TargetColor, serpValue);
                }
            }

            public SegmentData(SwingDirection direction, Color initialColor)
            {
                Direction = direction;
                m_sourceColor = initialColor;

                TargetColor = initialColor;
                TargetSet = null;

                // Forward points straight up, and the other two direction vectors are that one
                // rotated by ±120°. The three segments therefore sit evenly around the anchor.
                switch (Direction)
                {
                    case SwingDirection.Forward:
                        UpVector = -Vector2.UnitY;
                        Texture = @"Textures\HUD\AttackIndicators\CombatHUD_Top_Default.png";
                        BlockingTexture = @"Textures\HUD\AttackIndicators\CombatHUD_Top_Inner.png";
                        ChargingTexture = @"Textures\HUD\AttackIndicators\CombatHUD_Top_Arrow.png";
                        // Base size before distance and IndicatorScale scaling.
                        Size = new Vector2(512, 190);
                        break;
                    case SwingDirection.Left:
                        UpVector = Vector2.Transform(-Vector2.UnitY, Quaternion.CreateFromYawPitchRoll(0, 0, MathHelper.ToRadians(120)));
                        Texture = @"Textures\HUD\AttackIndicators\CombatHUD_Right_Default.png";
                        BlockingTexture = @"Textures\HUD\AttackIndicators\CombatHUD_Right_Inner.png";
                        ChargingTexture = @"Textures\HUD\AttackIndicators\CombatHUD_Right_Arrow.png";
                        Size = new Vector2(256, 322);
                        break;
                    case SwingDirection.Right:
                        UpVector = Vector2.Transform(-Vector2.UnitY, Quaternion.CreateFromYawPitchRoll(0, 0, MathHelper.ToRadians(-120)));
                        Texture = @"Textures\HUD\AttackIndicators\CombatHUD_Left_Default.png";
                        BlockingTexture = @"Textures\HUD\AttackIndicators\CombatHUD_Left_Inner.png";
                        ChargingTexture = @"Textures\HUD\AttackIndicators\CombatHUD_Left_Arrow.png";
                        Size = new Vector2(256, 322);
                        break;
                }
            }

            public void SetTarget(Color targetColor)
            {
                // Starting from the colour currently shown lets a retarget during a fade continue
                // smoothly instead of jumping.
                m_sourceColor = CurrentColor;

                TargetColor = targetColor;
                TargetSet = ((VRage.Session.MySession)MySession.Static).ElapsedGameTime;
            }

            public void Flash(Color flashColor, Color finalColor)
            {
                // Source and target are both flashColor, so CurrentColor reads flashColor
                // immediately and the timer restarts.
                m_sourceColor = flashColor;
                TargetColor = flashColor;
                TargetSet = ((VRage.Session.MySession)MySession.Static).ElapsedGameTime;
            }
        }
        #endregion
    }
}
