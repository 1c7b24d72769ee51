/*
 * Defines two structural integrity component types, a standard one and a classic one. Each reads
 * only a destruction particle effect name from its builder and stores it as a string hash. Both
 * follow the same Init pattern and share no state.
 */
using Medieval.ObjectBuilders.Definitions.Components.Grid;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.Utils;

namespace Medieval.Definitions.Components.Grid
{
    /// <summary>
    /// Baseline grid structural integrity component definition.
    /// </summary>
    [MyDefinitionType(typeof(MyObjectBuilder_GridSIComponentDefinition))]
    public class MyGridSIComponentDefinition : MyEntityComponentDefinition
    {
        public MyStringHash DestructionParticleEffect { get; private set; }

        /// <inheritdoc />
        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);
            var ob = builder as MyObjectBuilder_GridSIComponentDefinition;    

            // The name is hashed as given, with no blank check like the one the grid building
            // definition applies to its construction effect.
            DestructionParticleEffect = MyStringHash.GetOrCompute(ob.DestructionParticleEffect);
        }
    }

    /// <summary>
    /// Has the same shape as the class above but is bound to the classic builder type, so each
    /// builder type maps to its own definition class.
    /// </summary>
    [MyDefinitionType(typeof(MyObjectBuilder_GridSIComponentClassicDefinition))]
    public class MyGridSIComponentClassicDefinition : MyEntityComponentDefinition
    {
        public MyStringHash DestructionParticleEffect { get; private set; }

        /// <inheritdoc />
        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);
            var ob = builder as MyObjectBuilder_GridSIComponentClassicDefinition;

            DestructionParticleEffect = MyStringHash.GetOrCompute(ob.DestructionParticleEffect);
        }
    }
}
