// Stand-in for the engine's VRage.Core: the interface of objects that carry a scene id and a definition id.
using VRage.Game;
using VRage.Scene;

namespace VRage.Core
{
    public interface IMyObject
    {
        IMyObjectIdentifier Id { get; }
        MyDefinitionId DefinitionId { get; }
    }
}
