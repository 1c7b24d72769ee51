/*
 * Data for one structural integrity entity: static flag, Havok mass element, position, rotation,
 * owning grid component and block id.
 */
using Havok;
using Medieval.Entities.Components.Grid;
using VRage.Entity.Block;
using VRage.Serialization;
using VRageMath;

namespace Medieval.GameSystems.StructuralIntegrity;

public struct MySIEntityData
{
    public bool Static;
    public HkMassElement MassElement;

    public Vector3 Position;
    public Quaternion Rotation;

    public MyGridSIComponent ParentSIComponent;
    public BlockId SiEntityId;
}
