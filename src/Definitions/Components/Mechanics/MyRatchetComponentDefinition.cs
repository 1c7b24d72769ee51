/*
 * Extends the mechanical sub-block definition with the name of the pawl subpart. Init first runs
 * the base dummy-to-constraint mapping and then hashes the pawl name. GetObjectBuilder writes the
 * name back as text so the builder carries it again.
 */
using Medieval.Definitions.Components.Block;
using Medieval.ObjectBuilders.Definitions.Components.Mechanical;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.Utils;

namespace Medieval.Definitions.Components.Mechanics
{
    /// <summary>
    /// Baseline ratchet component definition.
    /// </summary>
    [MyDefinitionType(typeof(MyObjectBuilder_RatchetComponentDefinition))]
    public class MyRatchetComponentDefinition : MyMechanicalSubBlockComponentDefinition
    {
        /// <summary>
        /// Name of the subpart that acts as the pawl.
        /// </summary>
        public MyStringHash PawlName { get; private set; }

        /// <inheritdoc />
        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            // Runs the base Init first, so every rule of the sub-block mapping, including skipped
            // entries, applies before the pawl name is read.
            base.Init(builder);
            var ob = (MyObjectBuilder_RatchetComponentDefinition)builder;
            PawlName = MyStringHash.GetOrCompute(ob.PawlName);
        }

        /// <inheritdoc />
        public override MyObjectBuilder_DefinitionBase GetObjectBuilder()
        {
            var ob = (MyObjectBuilder_RatchetComponentDefinition)base.GetObjectBuilder();
            // The hash's String gives back the text that was hashed in Init.
            ob.PawlName = PawlName.String;
            return ob;
        }
    }
}
