/*
 * Entity builder for a safezone area marker, with no extra fields.
 */
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_SafezoneAreaMarker : MyObjectBuilder_EntityBase
  {
  }
}
