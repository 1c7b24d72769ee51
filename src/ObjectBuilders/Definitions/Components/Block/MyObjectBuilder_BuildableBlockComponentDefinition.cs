/*
 * Component definition holding four event name strings: destroyed, deconstructed, becoming
 * functional and becoming non-functional. Each is null when it is not given.
 */
using VRage.Game;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Definitions.Components.Block
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_BuildableBlockComponentDefinition : MyObjectBuilder_EntityComponentDefinition
  {
    public string DestroyedEvent;
    public string DeconstructedEvent;
    public string BecomeFunctionalEvent;
    public string BecomeNonFunctionalEvent;
  }
}
