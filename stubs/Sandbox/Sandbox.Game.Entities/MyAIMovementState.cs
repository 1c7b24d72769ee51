// Stand-in for the engine's Sandbox.Game.Entities: the movement states an AI agent reports.
namespace Sandbox.Game.Entities
{
    public enum MyAIMovementState
    {
        Standing,
        Walking,
        Running,
        Sprinting,
    }
}
