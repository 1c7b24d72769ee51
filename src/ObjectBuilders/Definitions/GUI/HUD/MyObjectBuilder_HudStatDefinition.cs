/*
 * HUD stat visual definition with a main stat and a gain stat, each with stat ids, optional colors
 * and critical thresholds, plus optional notch, arrow and overall scale settings.
 */
using System.Xml.Serialization;
using VRage.Game;
using VRage.ObjectBuilders;
using VRageMath;

namespace Medieval.ObjectBuilders.Definitions.GUI.HUD
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_HudStatDefinition : MyObjectBuilder_VisualDefinitionBase
  {
    public StatInfo MainStat;
    public StatInfo GainStat;
    public NotchInfo Notches;
    public ArrowInfo Arrows;
    public float? Scale;

    /// <summary>
    /// The XmlType names give these nested classes distinct XML type names. The two ids are
    /// attributes; everything else is a child element.
    /// </summary>
    [XmlType("HudStatInfo")]
    public class StatInfo
    {
      [XmlAttribute]
      public string StatId;
      [XmlAttribute]
      public string ClampedStatId;
      public Color? BackgroundColor;
      public Color? ForegroundColor;
      public float? CriticalValue;
      public float? CriticalRatio;
    }

    [XmlType("HudStatNotchInfo")]
    public class NotchInfo
    {
      public float? RelativeAtValue;
      public float? Interval;
    }

    [XmlType("HudStatArrowInfo")]
    public class ArrowInfo
    {
      public float Scale;
    }
  }
}
