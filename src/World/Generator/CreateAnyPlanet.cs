/*
 * Creates one planet during world generation. Init copies the position, fallback radius and
 * optional default definition id from the operation's object builder. Apply then chooses a planet
 * generator definition, picks a random seed and passes both to the world generator's planet
 * creation.
 */
using Sandbox.Definitions;
using Sandbox.Game.World;
using VRage;
using ObjectBuilders.Definitions;
using VRage.Utils;
using VRageMath;
using VRage.Game;
using VRage.Library.Utils;
using VRage.Logging;
using VRage.ObjectBuilders;
using VRage.Session;

namespace Medieval.World.Generator
{
    [MyWorldGenerator.OperationType(typeof(MyObjectBuilder_WorldGeneratorOperation_CreateAnyPlanet))]
    class CreateAnyPlanet : MyWorldGeneratorOperationBase
    {
        public Vector3D Position;
        public float Radius;
        /// <summary>
        /// Optional planet generator definition id that Apply takes as its first choice, before
        /// definitions from mods are checked.
        /// </summary>
        private MyDefinitionId? m_default;

        public override void Apply(MySession session)
        {
            var lastMod = -1;
            MyPlanetGeneratorDefinition result = null;
            if (m_default.HasValue)
            {
                result = MyDefinitionManager.Get<MyPlanetGeneratorDefinition>(m_default.Value);
                lastMod = -1;
            }
            // A definition from a mod context replaces the choice only when its mod index is
            // higher than any seen so far. The highest index wins and ties keep the first one
            // found. With no mod definitions, the default, if set, stays.
            foreach (var definition in MyDefinitionManager.GetOfType<MyPlanetGeneratorDefinition>())
            {
                var context = definition.Package as MyModContext;
                if (context != null && context.Index > lastMod)
                {
                    lastMod = context.Index;
                    result = definition;
                }
            }
            if (result == null)
            {
                MyLog.Default.Error("No planet definition could be found!");
                return;
            }
            // The definition's suggested radius overrides the configured radius, and twice the
            // chosen value is passed on. The name joins subtype, seed and radius: subtype X, seed
            // 42 and radius 500 give X-42r500.
            var radius = result.SuggestedRadius ?? Radius;
            var seed = MyRandom.Instance.Next();
            var planet = MyWorldGenerator.CreatePlanet(result.Id.SubtypeName + "-" + seed + "r" + radius, result.FolderName, ref Position, seed, radius * 2, MyRandom.Instance.NextLong(), result, false, false);
        }

        public override void Init(MyObjectBuilder_WorldGeneratorOperation builder)
        {
            base.Init(builder);
            var op = (MyObjectBuilder_WorldGeneratorOperation_CreateAnyPlanet)builder;
            Radius = op.Radius;
            Position = op.Position;
            m_default = op.Default;
        }
    }
}
