/*
 * Saved rope state with a minimum length, a maximum length and an unlocked flag, all stored as
 * given with no check on their order.
 */
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Components.Mechanical
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_LockableRopeComponent : MyObjectBuilder_EntityComponent
  {
    public float MinRopeLength;
    public float MaxRopeLength;
    public bool IsUnlocked;
  }
}
