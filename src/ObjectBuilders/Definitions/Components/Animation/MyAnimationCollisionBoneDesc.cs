/*
 * Collision bone entry with its name and radius as XML attributes and an optional direction
 * constraint vector.
 */
using System.Xml.Serialization;
using VRageMath;

namespace Medieval.ObjectBuilders.Definitions.Components.Animation
{
  public struct MyAnimationCollisionBoneDesc
  {
    [XmlAttribute]
    public string Name;
    [XmlAttribute]
    public float Radius;
    public Vector3? DirectionConstraint;
  }
}
