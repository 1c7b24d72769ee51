/*
 * Base data for a respawn location: an id, a name, and spawn and camera matrices that start as
 * identity.
 */
using VRage.ObjectBuilders;
using VRageMath;

namespace Medieval.ObjectBuilders.Session
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_RespawnLocation : MyObjectBuilder_Base
  {
    public ulong LocationId;
    public string Name;
    public MatrixD SpawnMatrix = MatrixD.Identity;
    public MatrixD CameraMatrix = MatrixD.Identity;
  }
}
