/*
 * Holds a faction's setup: tag, founder, membership acceptance flags, default relationship,
 * default rank names and default banner. Init copies all of these from the object builder.
 */
using Medieval.GameSystems.Factions;
using Medieval.ObjectBuilders.GameSystems.Factions;
using ObjectBuilders.GameSystems;
using System;
using System.Collections.Generic;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.Utils;

namespace Medieval.Definitions.GameSystems.Factions
{
    [MyDefinitionType(typeof(MyObjectBuilder_FactionDefinition))]
    public class MyFactionDefinition : MyVisualDefinitionBase
    {
        public String Tag;

        public String Founder;

        public bool AcceptMembers;

        public bool AutoAcceptMember;

        public MyStringHash DefaultRelationship { get; private set; }

        /// <summary>
        /// Stays null when the builder lists no ranks, so DefaultRanks then returns null.
        /// </summary>
        private List<string> m_defaultRanks;

        public IReadOnlyList<string> DefaultRanks
        {
            get
            {
                return m_defaultRanks;
            }
        }

        public MyObjectBuilder_BannerComponent.BannerBuilder DefaultBanner { get; private set; }

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);

            MyObjectBuilder_FactionDefinition ob = builder as MyObjectBuilder_FactionDefinition;

            this.Tag = ob.Tag;

            this.Founder = ob.Founder;

            this.AcceptMembers = ob.AcceptsMembers;
            this.AutoAcceptMember = ob.AutoAcceptMember;

            // A blank DefaultRelationship leaves the property at its default value and does not
            // hash the blank text.
            if(!String.IsNullOrWhiteSpace(ob.DefaultRelationship))
            {
                this.DefaultRelationship = MyStringHash.GetOrCompute(ob.DefaultRelationship);
            }

            if (ob.DefaultRanks != null)
            {
                // Copied into a new list, so later changes to the builder's collection do not
                // reach this definition.
                this.m_defaultRanks = new List<string>(ob.DefaultRanks);
            }

            // With no banner in the builder, DefaultBanner keeps its default value.
            if(ob.DefaultBanner != null)
            {
                this.DefaultBanner = ob.DefaultBanner;
            }
        }
    }
}
