/*
 * Registers a humanoid AI target type named "Humanoid", inheriting everything from
 * MyAiTargetMedieval.
 */
using Sandbox.Game.AI;

namespace Medieval.AI
{
    [TargetType("Humanoid")]
    public class MyAiTargetHumanoid : MyAiTargetMedieval
    {

        public MyAiTargetHumanoid(IMyEntityBot bot) : base(bot)
        {

        }

    }
}
