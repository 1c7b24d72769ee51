/*
 * Defines one diplomatic status. It holds a display color, flags for hostility, fast travel, taxes
 * and map sharing, a region state, an optional party alert with its notification key, and the
 * statuses it may change to. Init copies all of this from the object builder, turning text keys
 * into string ids and hashes. IsValidTransition checks the transition list for a target and party.
 * HasAlertForParty decides which party is alerted. When a transition has no text of its own, it
 * borrows the text of the target status, looked up through MyDiplomacyManager.
 */
using Medieval.GUI.Ingame.Map.RenderLayers;
using Medieval.ObjectBuilders.Definitions.GameSystems;
using ObjectBuilders.Definitions.GUI;
using System;
using System.Collections.Generic;
using System.Text;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.Utils;
using Medieval.ObjectBuilders.GUI.Map;
using Medieval.GameSystems.Factions;
using VRageMath;

namespace Medieval.Definitions.GameSystems.Factions
{
    [MyDefinitionType(typeof(MyObjectBuilder_DiplomaticStatusDefinition))]
    public class MyDiplomaticStatusDefinition : MyVisualDefinitionBase
    {
        /// <summary>
        /// Party numbers used by Transition.AssociatedParty and PartyToAlert; the code also treats
        /// the value 0 as "either party".
        /// </summary>
        public enum PartyIndex : int
        {
            Party1 = 1,
            Party2 = 2
        }
        /// <summary>
        /// One move from this status to Target. An AssociatedParty of 0 lets both parties make the
        /// move; any other value allows only the party with that number.
        /// </summary>
        public class Transition
        {
            public MyStringHash Target { get; private set; }

            public int AssociatedParty { get; private set; }

            public MyStringId DisplayName { get; private set; }

            public MyStringId Description { get; private set; }

            public Boolean Enabled { get; private set; }

            public Transition(MyStringHash target, Int32 party, MyStringId displayName, MyStringId description, Boolean enabled)
            {
                this.Target = target;
                this.AssociatedParty = party;
                this.DisplayName = displayName;
                this.Description = description;
                this.Enabled = enabled;
            }

            /// <summary>
            /// Uses the localized DisplayName key if one was configured. Otherwise it borrows the
            /// target status's display name, and returns an empty string if the target status is
            /// not found.
            /// </summary>
            public String DisplayNameText
            {
                get
                {
                    if(DisplayName != MyStringId.NullOrEmpty)
                    {
                        return VRage.MyTexts.GetString(DisplayName);
                    }
                    else
                    {
                        var targetDef = MyDiplomacyManager.GetDiplomaticStatusDefinition(Target);

                        if(targetDef != null)
                        {
                            return targetDef.DisplayNameText;
                        }
                    }

                    return String.Empty;
                }
            }
            /// <summary>
            /// Same fallback as DisplayNameText, applied to descriptions.
            /// </summary>
            public String DescriptionText
            {
                get
                {
                    if (Description != MyStringId.NullOrEmpty)
                    {
                        return VRage.MyTexts.GetString(Description);
                    }
                    else
                    {
                        var targetDef = MyDiplomacyManager.GetDiplomaticStatusDefinition(Target);

                        if (targetDef != null)
                        {
                            return targetDef.DescriptionText;
                        }
                    }

                    return String.Empty;
                }
            }
        }
        /// <summary>
        /// Replaced by a new list in Init and exposed read-only through Transitions.
        /// IsValidTransition scans it in configuration order.
        /// </summary>
        List<Transition> m_transitions = new List<Transition>();
        /// <summary>
        /// Keeps its default value when the builder gives no color.
        /// </summary>
        ColorDefinitionRGBA m_color;
        public IReadOnlyList<Transition> Transitions
        {
            get
            {
                return m_transitions;
            }
        }

        public Color Color
        {
            get
            {
                return this.m_color;
            }
        }

        /// <summary>
        /// Null alerts no party; 0 alerts both parties; any other value alerts only the party with
        /// that number (see HasAlertForParty).
        /// </summary>
        public int? PartyToAlert { get; private set; }

        public MyStringId Notification { get; private set; }

        public Boolean FastTravelAllowed { get; private set; }

        public Boolean CanPayTaxes { get; private set; }

        public Boolean ShareLocationOnMap { get; private set; }

        public RegionState RegionState { get; private set; }

        public Boolean IsHostile { get; private set; }

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);

            MyObjectBuilder_DiplomaticStatusDefinition ob = builder as MyObjectBuilder_DiplomaticStatusDefinition;
            // Each builder transition becomes a Transition. Blank display name or description keys
            // stay NullOrEmpty, so the text properties fall back to the target status.
            m_transitions = new List<Transition>();
            foreach (MyObjectBuilder_DiplomaticStatusDefinition.Transition trFromOb in ob.Transitions)
            {
                var target = MyStringHash.GetOrCompute(trFromOb.Target);
                var associatedParty = trFromOb.AssociatedParty;
                var displayName = MyStringId.NullOrEmpty;
                if (!string.IsNullOrWhiteSpace(trFromOb.DisplayName))
                {
                    displayName = MyStringId.GetOrCompute(trFromOb.DisplayName);
                }
                var description = MyStringId.NullOrEmpty;
                if (!string.IsNullOrWhiteSpace(trFromOb.Description))
                {
                    description = MyStringId.GetOrCompute(trFromOb.Description);
                }

                var enabled = trFromOb.Enabled;

                var tr = new Transition(target, associatedParty, displayName, description, enabled);
                m_transitions.Add(tr);
            }

            // A blank color keeps the default; otherwise the hex string is assigned through the
            // Hex setter.
            if (!string.IsNullOrWhiteSpace(ob.Color))
            {
                this.m_color.Hex = ob.Color;
            }


            this.PartyToAlert = ob.PartyToAlert;

            this.Notification = MyStringId.NullOrEmpty;


            if (!String.IsNullOrWhiteSpace(ob.Notification))
            {
                this.Notification = MyStringId.GetOrCompute(ob.Notification);
            }


            // Unset flags become false, so a status grants none of these unless the builder sets
            // them.
            this.FastTravelAllowed = ob.FastTravelAllowed.HasValue ? ob.FastTravelAllowed.Value : false;
            this.CanPayTaxes = ob.CanPayTaxes.HasValue ? ob.CanPayTaxes.Value : false;
            this.ShareLocationOnMap = ob.ShareLocationOnMap.HasValue ? ob.ShareLocationOnMap.Value : false;
            this.IsHostile = ob.IsHostile.HasValue ? ob.IsHostile.Value : false;

            // An unset region state becomes RegionState value 0.
            this.RegionState = (RegionState)(ob.RegionState.HasValue ? ob.RegionState.Value : 0);
        }

        /// <summary>
        /// Returns true at the first enabled transition whose Target matches and whose
        /// AssociatedParty is 0 or equals partyIndex. Disabled entries are skipped. Example: a
        /// single enabled entry {Target X, party 2} gives false for Party1 and true for Party2.
        /// </summary>
        public Boolean IsValidTransition(MyStringHash target, PartyIndex partyIndex)
        {
            foreach (var tr in this.m_transitions)
            {
                if (tr.Enabled && tr.Target == target)
                {
                    if (tr.AssociatedParty == 0)
                    {
                        return true;
                    }
                    else if (tr.AssociatedParty == (int)partyIndex)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Examples: with PartyToAlert 0, any partyIndex is alerted; with PartyToAlert 2, only
        /// partyIndex 2 is alerted; with null, no party is alerted.
        /// </summary>
        public Boolean HasAlertForParty(Int32 partyIndex)
        {
            if (!this.PartyToAlert.HasValue || this.PartyToAlert.HasValue == false)
            {
                return false;
            }

            if (this.PartyToAlert.Value == 0)
            {
                return true;
            }

            return (this.PartyToAlert.Value == partyIndex);
        }
    }
}
