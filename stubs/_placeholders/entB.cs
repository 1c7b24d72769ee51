// Placeholders of part "entB" for types owned by other parts; the lead deletes this folder.
namespace VRage.Scene
{
    public struct SceneObjectTypeId
    {
        public static readonly SceneObjectTypeId Entity = new SceneObjectTypeId(1);

        public readonly int Value;

        public SceneObjectTypeId(int value) => Value = value;
    }
}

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

namespace VRage.Core
{
    public interface IMyObject
    {
    }
}
