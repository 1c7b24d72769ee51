/*
 * Saved state for a wonder marker component, holding only a Name string and a Texture string.
 */
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Components.Features
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_WonderMarkerComponent : MyObjectBuilder_EntityComponent
  {
    public string Name;
    public string Texture;
  }
}
