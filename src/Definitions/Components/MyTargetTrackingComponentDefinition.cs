/*
 * Loads the settings for target lock and the lock indicator from its object builder. Each optional
 * value falls back to a fixed default: unlock distance, angle and height, the auto-lock delay, the
 * window and interpolation rates, three indicator colors, the indicator layout and transparency,
 * and the lock and unlock cues. Only AimDirectionAngle and IndicatorInactiveTransparency are
 * converted on the way in. Every other value is copied as given.
 */
using Medieval.ObjectBuilders.Combat;
using Sandbox.Definitions.Components.Entity.Stats.Effects;
using VRage.Audio;
using VRage.Components;
using VRage.Definitions.Components;
using VRage.Game;
using VRage.Game.Definitions;
using VRageMath;

namespace Medieval.Definitions.Components
{
    [MyDefinitionType(typeof(MyObjectBuilder_TargetTrackingComponentDefinition))]
    public class MyTargetTrackingComponentDefinition : MyEntityComponentDefinition
    {
        /// <summary>
        /// The unlock and rate defaults match the ones in MyCombatComponentDefinition.
        /// </summary>
        public float UnlockingDistance { get; private set; }
        public float UnlockingAngle { get; private set; }
        public float UnlockingHeight { get; private set; }
        /// <summary>
        /// Kept as an int; the default is 500.
        /// </summary>
        public int LockDelayAuto { get; private set; }
        public float WindowReduceRate { get; private set; }
        public float InterpolateRate { get; private set; }
        public Color DefaultColor { get; private set; }
        public Color BlockingColor { get; private set; }
        public Color ChargingColor { get; private set; }
        /// <summary>
        /// Stored in radians.
        /// </summary>
        public float AimDirectionAngle { get; private set; }
        public float IndicatorVerticalOffset { get; private set; }
        public float IndicatorScale { get; private set; }
        public float IndicatorMinOffset { get; private set; }
        public float IndicatorMaxOffset { get; private set; }
        /// <summary>
        /// Stored as a byte from 0 to 255, although the builder gives it as a fraction.
        /// </summary>
        public byte IndicatorInactiveTransparency { get; private set; }
        public MyCueId TargetLockedCue { get; private set; }
        public MyCueId TargetUnlockedCue { get; private set; }

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);
            // A direct cast, so a builder of any other type throws InvalidCastException.
            MyObjectBuilder_TargetTrackingComponentDefinition ob = (MyObjectBuilder_TargetTrackingComponentDefinition) builder;

            UnlockingDistance = 4.0f;
            if (ob.UnlockingDistance != null)
            {
                UnlockingDistance = (float) ob.UnlockingDistance;
            }

            // Copied without conversion, unlike AimDirectionAngle below.
            UnlockingAngle = 30.0f;
            if (ob.UnlockingAngle != null)
            {
                UnlockingAngle = (float) ob.UnlockingAngle;
            }

            UnlockingHeight = 1.5f;
            if (ob.UnlockingHeight != null)
            {
                UnlockingHeight = (float) ob.UnlockingHeight;
            }

            LockDelayAuto = 500;
            if (ob.LockDelayAuto != null)
            {
                LockDelayAuto = (int) ob.LockDelayAuto;
            }

            WindowReduceRate = 0.9f;
            if (ob.WindowReduceRate != null)
            {
                WindowReduceRate = (float) ob.WindowReduceRate;
            }

            InterpolateRate = 0.4f;
            if (ob.InterpolateRate != null)
            {
                InterpolateRate = (float) ob.InterpolateRate;
            }

            // The default color is given as RGB components, with alpha left to the Color
            // constructor.
            DefaultColor = new Color(237, 216, 171);
            if (ob.DefaultColor != null)
            {
                DefaultColor = ob.DefaultColor.Value;
            }

            BlockingColor = Color.Blue;
            if (ob.BlockingColor != null)
            {
                BlockingColor = ob.BlockingColor.Value;
            }

            ChargingColor = Color.Red;
            if (ob.ChargingColor != null)
            {
                ChargingColor = ob.ChargingColor.Value;
            }

            // The builder value is in degrees. The default 30° becomes about 0.524 radians.
            AimDirectionAngle = MathHelper.ToRadians(30.0f);
            if (ob.AimDirectionAngle != null)
            {
                AimDirectionAngle = MathHelper.ToRadians((float) ob.AimDirectionAngle);
            }

            IndicatorVerticalOffset = 128.0f;
            if (ob.IndicatorVerticalOffset != null)
            {
                IndicatorVerticalOffset = (float) ob.IndicatorVerticalOffset;
            }

            IndicatorScale = 0.5f;
            if (ob.IndicatorScale != null)
            {
                IndicatorScale = (float) ob.IndicatorScale;
            }

            IndicatorMinOffset = 140.0f;
            if (ob.IndicatorMinOffset != null)
            {
                IndicatorMinOffset = (float) ob.IndicatorMinOffset;
            }

            IndicatorMaxOffset = 400.0f;
            if (ob.IndicatorMaxOffset != null)
            {
                IndicatorMaxOffset = (float) ob.IndicatorMaxOffset;
            }

            // The default is stored as the byte 120 directly and is not scaled, unlike a builder
            // value.
            IndicatorInactiveTransparency = 120;
            if (ob.IndicatorInactiveTransparency != null)
            {
                // Scales a 0 to 1 fraction up to a byte and truncates. For example, 0.5 gives
                // 127.5, which becomes 127, and 1 gives 255.
                IndicatorInactiveTransparency = (byte) (ob.IndicatorInactiveTransparency * 255.0f);
            }

            // A null, empty or whitespace name leaves the default MyCueId.
            TargetLockedCue = new MyCueId();
            if (!string.IsNullOrWhiteSpace(ob.TargetLockedCue))
            {
                TargetLockedCue = new MyCueId(ob.TargetLockedCue);
            }

            TargetUnlockedCue = new MyCueId();
            if (!string.IsNullOrWhiteSpace(ob.TargetUnlockedCue))
            {
                TargetUnlockedCue = new MyCueId(ob.TargetUnlockedCue);
            }
        }
    }
}
