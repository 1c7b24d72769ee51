/*
 * Landscaping system definition. Triangle inflate and padding default to 1 and 0.25, and it also
 * holds a valid rope id and an optional preview color. Further preview settings cover range, fade
 * range, offset, highlight thickness and a fade length in frames.
 */
using VRage.Game;
using VRage.ObjectBuilders;
using VRageMath;

namespace Medieval.ObjectBuilders.Definitions.Components
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_LandscapingSystemDefinition : MyObjectBuilder_EntityComponentDefinition
  {
    public float TriangleInflate = 1f;
    public float TrianglePadding = 0.25f;
    public SerializableDefinitionId ValidRope;
    public Color? PreviewColor;
    public float PreviewRange;
    public float PreviewFadeRange;
    public float PreviewOffset;
    public float PreviewHighlightThickness;
    public int PreviewFadeFrames;
  }
}
