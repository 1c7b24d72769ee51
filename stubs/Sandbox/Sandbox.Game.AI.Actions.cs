// Stand-in for the engine's Sandbox.Game.AI.Actions: behavior tree actions of a humanoid bot.
using Sandbox.Game.EntityComponents.Character;
using VRage.Game.Entity;

namespace Sandbox.Game.AI.Actions
{
    public class MyHumanoidBotActions
    {
        public MyHumanoidBotActions(MyHumanoidBot bot)
        {
            Bot = bot;
        }

        public MyHumanoidBot Bot { get; }
        public MyAiTargetBase AiTargetBase => Bot?.AiTarget;
        protected MyCharacterMovementComponent MovementComponent => Bot?.AgentEntity?.Components.Get<MyCharacterMovementComponent>();

        /// <summary>
        /// Always null in this stub whatever the radius, where the engine searches for a character
        /// near the bot.
        /// </summary>
        protected MyEntity FindCharacterInRadius(int radius, bool ignoreReachability = false) => null;
    }
}
