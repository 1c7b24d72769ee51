/*
 * Session component that saves manipulation state per player, keyed by SteamId and SerialId: the
 * entities involved, with forward and up vectors, translation, hold point and holding flag, plus
 * rope constraint IDs.
 */
using System.Collections.Generic;
using VRage.Game;
using VRage.ObjectBuilders;
using VRage.Components.Physics;
using VRageMath;

namespace ObjectBuilders.GameSystems
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_ManipulationComponent : MyObjectBuilder_SessionComponent
  {
    public List<PlayerManipulationInfo> PlayerManipulationInfos;

    public class PlayerManipulationInfo
    {
      public ulong SteamId;
      public int SerialId;
      public List<ManipulationInfo> ManipulationInfos;
      public List<ConstraintId> Ropes;
    }

    public struct ManipulationInfo
    {
      public long EntityId;
      /// <summary>
      /// Forward, Up and Translation are double-precision Vector3D, while HoldPoint is the
      /// single-precision Vector3.
      /// </summary>
      public Vector3D Forward;
      public Vector3D Up;
      public Vector3D Translation;
      public Vector3 HoldPoint;
      public bool Holding;
    }
  }
}
