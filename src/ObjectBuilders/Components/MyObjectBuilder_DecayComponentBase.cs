/*
 * Saved decay state: Enabled and Decaying flags and an integer TimeToUpdate, all false or zero on
 * a new instance.
 */
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.ObjectBuilders;

namespace ObjectBuilders.Components
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_DecayComponentBase : MyObjectBuilder_EntityComponent
  {
    public bool Enabled;
    public bool Decaying;
    public int TimeToUpdate;
  }
}
