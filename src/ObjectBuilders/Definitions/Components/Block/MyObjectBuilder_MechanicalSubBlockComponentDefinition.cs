/*
 * Component definition that maps dummy names to constraint definition ids. XmlElement makes each
 * mapping a repeated Constraint element directly under the definition, with no wrapping list
 * element. The dummy name is stored as an attribute and the definition id as a child element.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using VRage.Game;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Definitions.Components.Block
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_MechanicalSubBlockComponentDefinition : MyObjectBuilder_EntityComponentDefinition
  {
    [XmlElement("Constraint")]
    public List<ConstraintMapping> Constraints;

    public struct ConstraintMapping
    {
      [XmlAttribute]
      public string DummyName;
      public SerializableDefinitionId ConstraintDefinition;
    }
  }
}
