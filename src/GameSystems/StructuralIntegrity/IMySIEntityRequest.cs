/*
 * Structural integrity entity requests, each tagged as an add or a remove.
 */
using VRage.Entity.Block;

namespace Medieval.GameSystems.StructuralIntegrity;

public enum MyRequestType
{
    Add,
    Remove
}

public interface IMySIEntityRequest
{
    MyRequestType RequestType { get; }
}
