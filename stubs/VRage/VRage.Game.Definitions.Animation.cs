// Stand-in for the engine's VRage.Game.Definitions.Animation: the animation definition (its trigger, chat command and emote text) read from its object builder.
using VRage.Game.Definitions;

namespace VRage.Game.Definitions.Animation
{
    public class MyObjectBuilder_AnimationDefinition : MyObjectBuilder_DefinitionBase
    {
        public string AnimationTrigger;
        public string ChatCommand;
        public string EmoteMessage;
    }

    [MyDefinitionType(typeof(MyObjectBuilder_AnimationDefinition))]
    public class MyAnimationDefinition : MyDefinitionBase
    {
        public string AnimationTrigger;
        public string ChatCommand;
        public string EmoteMessage;

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);
            var ob = (MyObjectBuilder_AnimationDefinition)builder;
            AnimationTrigger = ob.AnimationTrigger;
            ChatCommand = ob.ChatCommand;
            EmoteMessage = ob.EmoteMessage;
        }
    }
}
