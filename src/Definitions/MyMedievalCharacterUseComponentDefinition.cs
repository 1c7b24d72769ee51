/*
 * Holds a tap duration in milliseconds for the character use component, defaulting to 125 unless
 * the builder supplies one.
 */
using ObjectBuilders.Definitions;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.ObjectBuilders.Definitions;

namespace Medieval.Definitions
{
    [MyDefinitionType(typeof(MyObjectBuilder_MedievalCharacterUseComponentDefinition))]
    public class MyMedievalCharacterUseComponentDefinition : MyEntityComponentDefinition
    {
        public int TapDurationInMs { get; private set; }

        /// <summary>
        /// The 125 ms default survives only if Init receives a builder of another type.
        /// </summary>
        public MyMedievalCharacterUseComponentDefinition()
        {
            TapDurationInMs = 125;
        }

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);

            MyObjectBuilder_MedievalCharacterUseComponentDefinition ob =
                builder as MyObjectBuilder_MedievalCharacterUseComponentDefinition;

            // When the builder matches, its TapDuration replaces the default unconditionally, zero
            // included.
            if (ob != null)
                TapDurationInMs = ob.TapDuration;
        }
    }

}
