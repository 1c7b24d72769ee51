/*
 * Entity component settings that name a wonder and a texture, plus an optional flag for hiding the
 * entity.
 */
using VRage.Game;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Definitions.Features
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_WonderMarkerComponentDefinition : MyObjectBuilder_EntityComponentDefinition
  {
    public string WonderName;
    public string Texture;
    public bool? HideEntity;
  }
}
