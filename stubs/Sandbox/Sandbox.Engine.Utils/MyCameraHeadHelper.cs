// Stand-in for the engine's Sandbox.Engine.Utils: the head matrix of a character, taken as its world matrix (no head bone).
using VRage.Game.Entity;
using VRageMath;

namespace Sandbox.Engine.Utils
{
    public static class MyCameraHeadHelper
    {
        public static MatrixD GetHeadMatrix(MyEntity entity) => entity?.WorldMatrix ?? MatrixD.Identity;

        public static MatrixD GetLocalCharacterHeadMatrix(bool includeCameraOffset = true) => GetHeadMatrix(VRage.Session.MySession.Static?.LocalCharacter);
    }
}
