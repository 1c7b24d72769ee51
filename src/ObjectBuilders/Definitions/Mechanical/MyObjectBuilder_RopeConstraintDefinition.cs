/*
 * Breakable constraint definition for a rope: an optional ray-cast release flag and maximum
 * length, three texture paths, and sound names for attach, detach and winding.
 */
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Definitions.Mechanical
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_RopeConstraintDefinition : MyObjectBuilder_BreakableConstraintDefinition
  {
    public bool? EnableRayCastRelease;
    public float? MaximumLength;
    public string ColorMetalTexture;
    public string NormalGlossTexture;
    public string AddMapsTexture;
    public string AttachSound;
    public string DetachSound;
    public string WindingSound;
  }
}
