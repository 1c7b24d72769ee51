// Placeholders of part "entB" for types owned by other parts; the lead deletes this folder.
namespace Havok
{
    public struct HkShape
    {
    }
}

namespace VRage.Game.Components
{
    public class MyAnimationControllerComponent : MyEntityComponent
    {
    }
}
