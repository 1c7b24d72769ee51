/*
 * What a grid check collided with: nothing, voxels, or an object.
 */
namespace Medieval.Entities.Components.Grid;

public enum CollisionType
{
    None,
    Voxel,
    Object,
}
