/*
 * Bot factory whose bot limit is read from the session settings, cast to the medieval session
 * settings type.
 */
using Sandbox.Game.AI;
using Sandbox.Game.World;

namespace Medieval.AI
{
    public class MyMedievalBotFactory : MyBotFactoryBase
    {
        public override int MaximumBots => (MySession.Static.Settings as Medieval.ObjectBuilders.MyObjectBuilder_MedievalSessionSettings).MaximumBots;

    }
}
