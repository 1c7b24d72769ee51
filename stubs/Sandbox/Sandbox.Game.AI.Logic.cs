// Stand-in for the engine's Sandbox.Game.AI.Logic: the logic of a humanoid bot.
namespace Sandbox.Game.AI.Logic
{
    public class MyHumanoidBotLogic
    {
        public MyHumanoidBotLogic(IMyBot bot)
        {
            HumanoidBot = bot as MyHumanoidBot;
        }

        public MyHumanoidBot HumanoidBot { get; }
    }
}
