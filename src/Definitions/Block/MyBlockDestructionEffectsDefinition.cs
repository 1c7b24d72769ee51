/*
 * Turns a loaded block destruction effects builder into runtime data. Init converts each of the
 * builder's optional Light and Heavy entries into an EventData that holds a sound cue id and an
 * interned particle name hash. When an entry is absent, the matching property stays null, so
 * callers must check Light and Heavy before using them.
 */
using Medieval.Definitions;
using VRage.Audio;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.Utils;

using VRage.ObjectBuilders;


namespace Medieval.Definitions.Block
{
    [MyDefinitionType(typeof(MyObjectBuilder_BlockDestructionEffectsDefinition))]
    public class MyBlockDestructionEffectsDefinition : MyDefinitionBase
    {
        /// <summary>
        /// Holds the sound and particle for one destruction strength. Its setters are internal, so
        /// only this assembly fills it.
        /// </summary>
        public class EventData
        {
            public MyCueId SoundEffect { get; internal set; }
            public MyStringHash ParticleEffect { get; internal set; }
        }

        public EventData Light { get; private set; }
        public EventData Heavy { get; private set; }

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);

            var ob = builder as MyObjectBuilder_BlockDestructionEffectsDefinition;

            // Light is reset to null first, so a repeated Init drops an entry that the new builder
            // leaves out.
            Light = null;
            if (ob.Light != null)
            {
                Light = new EventData()
                {
                    SoundEffect = new MyCueId(ob.Light.SoundEffect),
                    ParticleEffect = MyStringHash.GetOrCompute(ob.Light.ParticleEffect)
                };
            }

            Heavy = null;
            if (ob.Heavy != null)
            {
                Heavy = new EventData()
                {
                    SoundEffect = new MyCueId(ob.Heavy.SoundEffect),
                    ParticleEffect = MyStringHash.GetOrCompute(ob.Heavy.ParticleEffect)
                };
            }
        }
    }
}
