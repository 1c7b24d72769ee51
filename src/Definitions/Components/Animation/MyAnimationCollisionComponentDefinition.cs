using Medieval.ObjectBuilders.Definitions.Components.Animation;
using VRage;
using VRage.Game;
using VRage.Game.Definitions;

namespace Medieval.Definitions.Components.Animation
{
    /// <summary>
    /// Basic definition for animation collision.
    /// </summary>
    [MyDefinitionType(typeof(MyObjectBuilder_AnimationCollisionComponentDefinition))]
    public class MyAnimationCollisionComponentDefinition : MyEntityComponentDefinition
    {
        /// <summary>
        /// Collection of collision bone descriptors.
        /// </summary>
        public MyAnimationCollisionBoneDesc[] Bones;

        /// <summary>
        /// Whether animation collision will be ignored by characters.
        /// </summary>
        public bool IgnoreCharacters = true;

        /// <summary>
        /// Whether bone collisions are enabled by default.
        /// </summary>
        public bool AutoEnable;

        /// <inheritdoc/>
        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            // Cast before calling base so a wrong builder type fails here.
            var definitionBuilder = (MyObjectBuilder_AnimationCollisionComponentDefinition)builder;
            base.Init(definitionBuilder);

            // Shares the builder's array; changes to one are seen by the other.
            Bones = definitionBuilder.Bones;
            // Overwrites the field default of true with the builder's value.
            IgnoreCharacters = definitionBuilder.IgnoreCharacters;
            AutoEnable = definitionBuilder.AutoEnable;
        }

        /// <inheritdoc/>
        public override MyObjectBuilder_DefinitionBase GetObjectBuilder()
        {
            var builder = (MyObjectBuilder_AnimationCollisionComponentDefinition)base.GetObjectBuilder();
            // Hands the same array back to the new builder.
            builder.Bones = Bones;
            builder.IgnoreCharacters = IgnoreCharacters;
            builder.AutoEnable = AutoEnable;
            return builder;
        }
    }
}
