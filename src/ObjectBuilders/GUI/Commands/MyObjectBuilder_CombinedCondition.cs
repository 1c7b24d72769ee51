/*
 * Context menu condition that joins a list of child conditions with And, Or or Xor; the list
 * starts empty rather than null.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using VRage.ObjectBuilders;

namespace ObjectBuilders.GUI.Commands
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_CombinedCondition : MyObjectBuilder_ContextMenuCondition
  {
    public CombinedOperator Operator;
    /// <summary>
    /// Children are repeated Condition elements written directly in the parent, with no wrapper.
    /// </summary>
    [XmlElement("Condition")]
    public List<MyObjectBuilder_ContextMenuCondition> Conditions = new List<MyObjectBuilder_ContextMenuCondition>();

    /// <summary>
    /// Given its own XML type name, ContextMenuCombinedOperator.
    /// </summary>
    [XmlType("ContextMenuCombinedOperator")]
    public enum CombinedOperator
    {
      And,
      Or,
      Xor,
    }
  }
}
