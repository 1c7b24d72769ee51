<<<<<<< HEAD
// Stand-in for the engine's VRage.Game.Definitions.Animation: the animation definition keeps its trigger, chat command and emote text from its builder.
using VRage.Game;

namespace VRage.Game.Definitions.Animation
{
    public class MyObjectBuilder_AnimationDefinition : MyObjectBuilder_VisualDefinitionBase
=======
// Stand-in for the engine's VRage.Game.Definitions.Animation: the animation definition (its trigger, chat command and emote text) read from its object builder.
using VRage.Game.Definitions;

namespace VRage.Game.Definitions.Animation
{
    public class MyObjectBuilder_AnimationDefinition : MyObjectBuilder_DefinitionBase
>>>>>>> fixGS2
    {
        public string AnimationTrigger;
        public string ChatCommand;
        public string EmoteMessage;
    }

    [MyDefinitionType(typeof(MyObjectBuilder_AnimationDefinition))]
<<<<<<< HEAD
    public class MyAnimationDefinition : MyVisualDefinitionBase
    {
        public string AnimationTrigger { get; set; }
        public string ChatCommand { get; set; }
        public string EmoteMessage { get; set; }
=======
    public class MyAnimationDefinition : MyDefinitionBase
    {
        public string AnimationTrigger;
        public string ChatCommand;
        public string EmoteMessage;
>>>>>>> fixGS2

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
