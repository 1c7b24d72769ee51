/*
 * Display choices for a compass waypoint; Above, as value 0, is the default.
 */
namespace ObjectBuilders.Definitions
{
  public enum MyCompassWaypointStyle
  {
    Above,
    Below,
    IconOnly,
    Hide,
  }
}
