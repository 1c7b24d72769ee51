/*
 * Definition data for target tracking: the distance, angle and height at which a lock breaks, lock
 * delay and rates, indicator colors, placement and transparency, and the lock and unlock cues.
 */
using VRage.Game;
using VRage.ObjectBuilders;
using VRageMath;

namespace Medieval.ObjectBuilders.Combat
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_TargetTrackingComponentDefinition : MyObjectBuilder_EntityComponentDefinition
  {
    public float? UnlockingDistance;
    public float? UnlockingAngle;
    public float? UnlockingHeight;
    public int? LockDelayAuto;
    public float? WindowReduceRate;
    public float? InterpolateRate;
    /// <summary>
    /// Indicator colors for the default, blocking and charging states.
    /// </summary>
    public Color? DefaultColor;
    public Color? BlockingColor;
    public Color? ChargingColor;
    public float? AimDirectionAngle;
    public float? IndicatorVerticalOffset;
    public float? IndicatorScale;
    public float? IndicatorMinOffset;
    public float? IndicatorMaxOffset;
    public float? IndicatorInactiveTransparency;
    public string TargetLockedCue;
    public string TargetUnlockedCue;
  }
}
