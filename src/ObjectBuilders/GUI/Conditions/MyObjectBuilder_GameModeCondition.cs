/*
 * Context menu condition with a flags set of valid game modes that defaults to both Creative and
 * Survival.
 */
using System;
using System.Xml.Serialization;
using VRage.ObjectBuilders;

namespace ObjectBuilders.GUI.Conditions
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_GameModeCondition : MyObjectBuilder_ContextMenuCondition
  {
    public ValidGameMode ValidGameModes = ValidGameMode.Creative | ValidGameMode.Survival;

    /// <summary>
    /// The values 1 and 2 combine as bits; XmlSerializer writes a combination as space-separated
    /// names.
    /// </summary>
    [Flags]
    [XmlType("ContextMenuValidGameMode")]
    public enum ValidGameMode
    {
      Creative = 1,
      Survival = 2,
    }
  }
}
