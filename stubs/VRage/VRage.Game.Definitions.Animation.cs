// Stand-in for the engine's VRage.Game.Definitions.Animation: the animation definition keeps its trigger, chat command and emote text from its builder.
using VRage.Game;

namespace VRage.Game.Definitions.Animation
{
    public class MyObjectBuilder_AnimationDefinition : MyObjectBuilder_VisualDefinitionBase
    {
        public string AnimationTrigger;
        public string ChatCommand;
        public string EmoteMessage;
    }

    [MyDefinitionType(typeof(MyObjectBuilder_AnimationDefinition))]
    public class MyAnimationDefinition : MyVisualDefinitionBase
    {
        public string AnimationTrigger { get; set; }
        public string ChatCommand { get; set; }
        public string EmoteMessage { get; set; }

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
