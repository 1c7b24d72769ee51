/*
 * Saved state of a crafting component on top of the multi-component state: a time counter plus the
 * active recipe, its progressed time, its crafting author and a NeedsOutput flag.
 */
using System.Xml.Serialization;
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.ObjectBuilders;
using VRage.Serialization;

namespace Medieval.ObjectBuilders.Components.Crafting
{
  /// <summary>Crafting component state.</summary>
  [MyObjectBuilderDefinition((string) null)]
  [XmlSerializerAssembly("MedievalEngineers.ObjectBuilders.XmlSerializers")]
  public class MyObjectBuilder_CraftingComponent : MyObjectBuilder_MultiComponent
  {
    public long TimeSinceLastLoad;
    /// <summary>
    /// Each nullable field may be left unset, so it differs from zero or false.
    /// </summary>
    [Nullable]
    public SerializableDefinitionId? ActiveRecipeId;
    [Nullable]
    public long? ProgressedTime;
    [Nullable]
    public CraftingAuthor? CraftingAuthor;
    [Nullable]
    public bool? NeedsOutput;
  }
}
