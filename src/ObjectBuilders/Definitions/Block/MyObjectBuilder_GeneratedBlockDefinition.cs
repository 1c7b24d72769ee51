/*
 * Buildable block definition builder that adds a tag string for generated blocks.
 */
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Definitions.Block
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_GeneratedBlockDefinition : MyObjectBuilder_BuildableBlockDefinition
  {
    public string GeneratedBlockTag;
  }
}
