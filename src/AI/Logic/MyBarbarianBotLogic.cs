/*
 * Humanoid bot logic for barbarian bots; its only addition is a tree-avoidance steering entry,
 * built with 0.1f, added to navigation at construction.
 */
using Sandbox.Game.AI;
using Sandbox.Game.AI.Logic;
using Sandbox.Game.AI.Navigation;

namespace Medieval.AI.Logic
{
    public class MyBarbarianBotLogic : MyHumanoidBotLogic
    {
        public MyBarbarianBotLogic(IMyBot bot) : base(bot)
        {
            //we want bots to avoid trees
            HumanoidBot.Navigation.AddSteering(new MyTreeAvoidance(HumanoidBot.Navigation, 0.1f));
        }
    }
}
