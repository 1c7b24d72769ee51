/*
 * Pairs state names with animation names. Each pair is one Animation element with both values as
 * attributes, and because the pair is a struct, entries read from the list are copies.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using VRage.Game;
using VRage.ObjectBuilders;

namespace ObjectBuilders.Definitions
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_StateAnimationComponentDefinition : MyObjectBuilder_EntityComponentDefinition
  {
    [XmlArrayItem("Animation")]
    public List<StateAnimation> Animations;

    public struct StateAnimation
    {
      [XmlAttribute]
      public string State;
      [XmlAttribute]
      public string Animation;
    }
  }
}
