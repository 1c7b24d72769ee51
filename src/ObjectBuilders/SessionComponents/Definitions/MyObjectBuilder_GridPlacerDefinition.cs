/*
 * Grid placer definition data: optional building distances for creative, survival and pasting, a
 * rotation speed, an aligned rotation time, a single-block delay in milliseconds, and placement
 * effect names for air, grid and voxel.
 */
using VRage.Game;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.SessionComponents.Definitions
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_GridPlacerDefinition : MyObjectBuilder_SessionComponentDefinition
  {
    public float? MaxBuildingDistanceCreative;
    public float? MaxBuildingDistanceSurvival;
    public float? MaxBuildingDistancePasting;
    public int? FreeModeRotationSpeed;
    public float? AlignedModeRotationTime;
    public int? SingleBlockDelayMs;
    public PlacementEffectsDef PlacementEffects;

    public class PlacementEffectsDef
    {
      public string Air;
      public string Grid;
      public string Voxel;
    }
  }
}
