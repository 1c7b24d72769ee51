/*
 * Component definition that lists collision bones as Bone items. IgnoreCharacters defaults to true
 * when it is omitted, and AutoEnable defaults to false.
 */
using System.Xml.Serialization;
using VRage;
using VRage.Game;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Definitions.Components.Animation
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_AnimationCollisionComponentDefinition : MyObjectBuilder_EntityComponentDefinition
  {
    [XmlArrayItem("Bone")]
    public MyAnimationCollisionBoneDesc[] Bones;
    public bool IgnoreCharacters = true;
    public bool AutoEnable;
  }
}
