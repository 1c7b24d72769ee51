using Medieval.Definitions.Physics;
using VRage.Game.Entity;
using VRageMath;

namespace Medieval.Entities.Components.Mechanical;

/// <summary>
/// One end of a rope link. Both ends are components of this type.
/// </summary>
public interface IMyRopeAttachmentComponent
{
    MyEntity Entity { get; }
    bool HasRope();
    /// <summary>
    /// This overload checks only whether this end accepts any rope. The overload with a partner
    /// checks a specific pairing.
    /// </summary>
    bool CanConnectRope();   // Override this to prevent the player from attaching ropes by using the rope tool
    bool CanConnectRope(IMyRopeAttachmentComponent secondEntityAttachmentComp);
    bool IsAttachedTo(IMyRopeAttachmentComponent secondEntityAttachmentComp);
    /// <summary>
    /// Returns false when no rope was attached. The definition gives the rope's physical
    /// parameters.
    /// </summary>
    bool AttachRope(IMyRopeAttachmentComponent secondEntityAttachmentComp, MyRopeConstraintDefinition ropeDefinition);
    /// <summary>
    /// Removes every rope on this end. DetachRope removes only the one linked to the given partner.
    /// </summary>
    void DetachRopes();
    void DetachRope(IMyRopeAttachmentComponent secondEntityAttachmentComp);
    /// <summary>
    /// World-space point where the rope's end is anchored.
    /// </summary>
    Vector3D WorldAttachmentPosition { get; }
}
