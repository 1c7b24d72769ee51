// Stand-in for the engine's VRage.Game: MyEngineConstants, the fixed update step of sixty updates a second.
namespace VRage.Game
{
    public static class MyEngineConstants
    {
        public const int UPDATE_STEPS_PER_SECOND = 60;
        public const float UPDATE_STEP_SIZE_IN_SECONDS = 1f / UPDATE_STEPS_PER_SECOND;
    }
}
