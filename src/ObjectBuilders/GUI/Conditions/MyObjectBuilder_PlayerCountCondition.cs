/*
 * Context menu condition that compares against PlayerCount using an operator that defaults to
 * Equal.
 */
using System;
using System.Xml.Serialization;
using VRage.ObjectBuilders;

namespace ObjectBuilders.GUI.Conditions
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_PlayerCountCondition : MyObjectBuilder_ContextMenuCondition
  {
    public ConditonOperatior Operator = ConditonOperatior.Equal;
    public int PlayerCount;

    /// <summary>
    /// 1, 2 and 4 are separate bits, so operators can combine, for example Equal | Less gives 5.
    /// </summary>
    [Flags]
    [XmlType("ContextMenuPlayerCountOperator")]
    public enum ConditonOperatior
    {
      Equal = 1,
      Greather = 2,
      Less = 4,
    }
  }
}
