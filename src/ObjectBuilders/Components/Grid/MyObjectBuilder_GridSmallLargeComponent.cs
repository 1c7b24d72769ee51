/*
 * Saved block-to-block connection lists and per-grid reference counters for a grid component,
 * built from ObBlockConnectionData and ObConnectionCounter, plus a NeedCompat flag.
 */
using System.Collections.Generic;
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Components.Grid
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_GridSmallLargeComponent : MyObjectBuilder_EntityComponent
  {
    public List<ObBlockConnectionData> BlockToBlockConnections;
    public List<ObConnectionCounter> ConnectionRefCounter;
    public bool NeedCompat;
  }
}
