/*
 * Loads a plow component's settings from its object builder into read-only properties. Any offset,
 * direction or distance the builder leaves unset becomes zero.
 */
using VRage.Game;
using VRage.Game.Definitions;
using VRage.Utils;
using ObjectBuilders.Definitions;
using VRage;
using VRageMath;

namespace Medieval.Definitions
{
    [MyDefinitionType(typeof(MyObjectBuilder_PlowComponentDefinition))]
    public class MyPlowComponentDefinition : MyEntityComponentDefinition
    {
        public Vector3 PlowOffset { get; private set; }
        public Vector3 PlowDirection { get; private set; }
        public float PlowDistance { get; private set; }
        /// <summary>
        /// Derived in Init so callers can compare against squared distances without a square root.
        /// For example, a PlowDistance of 3 stores 9 here.
        /// </summary>
        public float PlowDistanceSq { get; private set; }
        public MyStringHash PlowState { get; private set; }
        public string StartPlowEffect { get; private set; }
        public string StopPlowEffect { get; private set; }

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);

            var plowDef = builder as MyObjectBuilder_PlowComponentDefinition;

            // Each nullable builder value falls back to zero, so an unset distance also yields a
            // squared distance of 0.
            PlowOffset = plowDef.PlowOffset ?? Vector3.Zero;
            PlowDirection = plowDef.PlowDirection ?? Vector3.Zero;
            PlowDistance = plowDef.PlowDistance ?? 0;
            PlowDistanceSq = PlowDistance * PlowDistance;
            // The state name is hashed once here, so later comparisons work on the hash instead of
            // the string.
            PlowState = MyStringHash.GetOrCompute(plowDef.PlowState);
            StartPlowEffect = plowDef.StartPlowEffect;
            StopPlowEffect = plowDef.StopPlowEffect;
        }
    }
}
