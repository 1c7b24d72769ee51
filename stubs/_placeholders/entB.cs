// Placeholders of part "entB" for types owned by other parts; the lead deletes this folder.
namespace VRage.Scene
{
}

namespace Havok
{
}

namespace VRage.Game.Components
{
}

namespace VRage.Core
{
    public interface IMyObject
    {
    }
}
