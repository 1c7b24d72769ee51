// Stand-in for the engine's Sandbox.Game: MyMaterialPropertiesHelper, which knows no collision sounds between materials.
using Sandbox.Game.Entities;
using VRage.Utils;

namespace Sandbox.Game
{
    public class MyMaterialPropertiesHelper
    {
        public enum CollisionType
        {
            Start,
            Hit,
            Destroy,
        }

        public static MyMaterialPropertiesHelper Static { get; } = new MyMaterialPropertiesHelper();

        public MySoundPair GetCollisionCue(CollisionType type, MyStringHash materialType1, MyStringHash materialType2) => null;
    }
}
