/*
 * Builds an ordered list of banner layer patterns from its object builder, tagging each with the
 * id of the package that defined it, and exposes the list read-only.
 */
using System.Collections.Generic;
using VRage;
using VRage.Collections;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.ObjectBuilders.Definitions;
using VRage.Utils;

namespace Medieval.Definitions
{
    [MyDefinitionType(typeof (MyObjectBuilder_BannerPatternsDefinition))]
    public class MyBannerPatternsDefinition : MyDefinitionBase
    {
        /// <summary>
        /// Each text field is interned as a MyStringId, so comparisons are id comparisons rather
        /// than string ones.
        /// </summary>
        public struct LayerPatternDefinition
        {
            public MyStringId ModId;
            public MyStringId Name;
            public MyStringId Path;
            public MyStringId Description;
        }

        public int LayerIndex { get; private set; }

        List<LayerPatternDefinition> m_layerPatterns;

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);

            var bannerPatternsDefinition = builder as MyObjectBuilder_BannerPatternsDefinition;

            // A missing layer index defaults to 1.
            LayerIndex = bannerPatternsDefinition.LayerIndex ?? 1;

            // The list is created before the null check, so GetPatterns returns an empty list
            // rather than null when no patterns are given.
            m_layerPatterns = new List<LayerPatternDefinition>();

            if (bannerPatternsDefinition.Patterns == null) return;

            var orderedByOrder = bannerPatternsDefinition.Patterns;
            // Patterns are kept in the order the builder lists them; no sorting happens here.
            // ModId is the same for every entry, taken from this definition's package.
            foreach (var ob in orderedByOrder)
                m_layerPatterns.Add(new LayerPatternDefinition ()
                    {
                        ModId = MyStringId.GetOrCompute(Package.Id),
                        Name = MyStringId.GetOrCompute(ob.Name),
                        Path = MyStringId.GetOrCompute(ob.Path),
                        Description = MyStringId.GetOrCompute(ob.Description)
                    });
        }

        /// <summary>
        /// Read-only view over the internal list, not a copy.
        /// </summary>
        public ListReader<LayerPatternDefinition> GetPatterns()
        {
            return m_layerPatterns;
        }
    }
}
