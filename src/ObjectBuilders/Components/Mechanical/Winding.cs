/*
 * Two-way direction enum; Clockwise is 0 and so is the default value.
 */
namespace Medieval.ObjectBuilders.Components.Mechanical
{
  public enum Winding
  {
    Clockwise,
    CounterClockwise,
  }
}
