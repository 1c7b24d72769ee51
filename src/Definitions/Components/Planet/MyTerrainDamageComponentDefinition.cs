using Medieval.ObjectBuilders.Definitions.Components.Planet;
using System;
using VRage.Game;
using VRage.Game.Definitions;
using VRageMath;

namespace Medieval.Definitions.Components.Planet
{
    /// <summary>
    /// Baseline terrain damage component definition.
    /// </summary>
    [MyDefinitionType(typeof(MyObjectBuilder_TerrainDamageComponentDefinition))]
    public class MyTerrainDamageComponentDefinition : MyEntityComponentDefinition
    {
        /// <summary>
        /// Delay between recreations of terrain chunks.
        /// </summary>
        public TimeSpan RegenerateDelay { get; private set; }

        /// <summary>
        /// Number of bits used in indexing to represent the chunk grid system.
        /// </summary>
        public int ChunkBits { get; private set; }

        /// <inheritdoc />
        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);
            var ob = (MyObjectBuilder_TerrainDamageComponentDefinition)builder;

            // An unset delay becomes zero.
            RegenerateDelay = ob.RegenerateDelay ?? TimeSpan.Zero;
            // Stores the size as a power-of-two exponent, rounded up and at least 2: unset gives
            // 16 and 4 bits, 20 gives 5 bits, 3 gives 2 bits.
            ChunkBits = Math.Max(MathHelper.Log2Ceiling(ob.ChunkSize ?? 16), 2);
        }

        /// <inheritdoc />
        public override MyObjectBuilder_DefinitionBase GetObjectBuilder()
        {
            var ob = (MyObjectBuilder_TerrainDamageComponentDefinition)base.GetObjectBuilder();
            ob.RegenerateDelay = RegenerateDelay;
            // Writes back the rounded size, so a loaded 20 is saved as 32, not the authored value.
            ob.ChunkSize = 1 << ChunkBits;
            return ob;
        }
    }
}
