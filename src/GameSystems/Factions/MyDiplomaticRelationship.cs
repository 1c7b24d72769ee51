using System;
using Sandbox.Game.Entities;
using Sandbox.Game.Multiplayer;
using Sandbox.Game.World;
using VRage;
using VRage.Collections;
using VRage.Game;
using VRage.Network;
using VRage.Utils;
using Medieval.Definitions.GameSystems.Factions;
using VRage.Library.Utils;
using VRageMath;

namespace Medieval.GameSystems.Factions
{
    /// <summary>
    /// Party1 and Party2 always follow a fixed order, whatever order they were passed in.
    /// </summary>
    public class MyDiplomaticRelationship
    {
        public MyDiplomaticParty Party1 { get; private set; }
        public MyDiplomaticParty Party2 { get; private set; }
        /// <summary>
        /// It can be set within the assembly; IsTransitionValid writes it. The cached definition
        /// below is refreshed when it changes.
        /// </summary>
        public MyStringHash Status { get; internal set; }

        // Cached reference for performance
        private MyDiplomaticStatusDefinition m_cachedStatusDefinition;

        public MyDiplomaticRelationship(MyDiplomaticParty partyA, MyDiplomaticParty partyB, MyStringHash initialStatus)
        {
            // Canonical ordering: lower type first, then lower identity ONLY if same type
            if (partyA.Type == partyB.Type)
            {
                // Same type - use lower identity
                if (partyA.Identity < partyB.Identity)
                {
                    Party1 = partyA;
                    Party2 = partyB;
                }
                else
                {
                    Party1 = partyB;
                    Party2 = partyA;
                }
            }
            else
            {
                // Different types - use type order
                if (partyA.Type < partyB.Type)
                {
                    Party1 = partyA;
                    Party2 = partyB;
                }
                else
                {
                    Party1 = partyB;
                    Party2 = partyA;
                }
            }

            Status = initialStatus;
        }

        /// <summary>
        /// Checks if this relationship involves a specific party.
        /// </summary>
        public bool InvolvesParty(MyDiplomaticParty party)
        {
            // Matches by type and identity, not reference, so rebuilt party objects are found too.
            if (Party1.Type == party.Type && Party1.Identity == party.Identity)
            {
                return true;
            }

            if (Party2.Type == party.Type && Party2.Identity == party.Identity)
            {
                return true;
            }
            return false;
        }

        public override string ToString()
        {
            return $"{Party1} + {Party2} = {Status}";
        }

        /// <summary>
        /// Gets the effective status definition, using cached reference if valid.
        /// </summary>
        public MyDiplomaticStatusDefinition StatusDefinition
        {
            get
            {
                // If cached definition is valid return it
                if (m_cachedStatusDefinition != null && m_cachedStatusDefinition.Id.SubtypeId == Status)
                {
                    return m_cachedStatusDefinition;
                }

                // Cache invalid or status changed, read the status definition again.
                m_cachedStatusDefinition = MyDiplomacyManager.GetDiplomaticStatusDefinition(Status);
                return m_cachedStatusDefinition;
            }
        }
    }
}
