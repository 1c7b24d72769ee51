using System;
using System.Collections.Generic;
using Havok;
using Medieval.Definitions.GameSystems.Factions;
using ObjectBuilders.GameSystems;
using Sandbox.Game.GUI;
using Sandbox.Game.Multiplayer;
using Sandbox.Game.Players;
using Sandbox.Game.World;
using VRage;
using VRage.Collections;
using VRage.Game;
using VRage.Game.Components;
using VRage.Game.Components.Session;
using VRage.Library.Utils;
using VRage.Network;
using VRage.ObjectBuilders;
using VRage.Utils;
using VRageMath;

namespace Medieval.GameSystems.Factions
{
    /// <summary>
    /// Manages the diplomatic interactions between factions and players.
    /// </summary>
    [StaticEventOwner]
    [MySessionComponentDescriptor(MyUpdateOrder.NoUpdate, 0, typeof(MyObjectBuilder_DiplomacyManager), null, false)]
    public class MyDiplomacyManager : MySessionComponentBase
    {
        /// <summary>
        /// Keys are always built by CreatePartyKey, so (A,B) and (B,A) map to one entry. The tuple
        /// comparer supplies equality for the pair.
        /// </summary>
        private Dictionary<MyTuple<MyDiplomaticParty, MyDiplomaticParty>, MyDiplomaticRelationship> m_relations = new Dictionary<MyTuple<MyDiplomaticParty, MyDiplomaticParty>, MyDiplomaticRelationship>(new MyTupleComparer<MyDiplomaticParty, MyDiplomaticParty>());

        public IReadOnlyDictionary<MyTuple<MyDiplomaticParty, MyDiplomaticParty>, MyDiplomaticRelationship> Relations =>
            m_relations;

        public MyStringHash RelationshipSelf { get; private set; }

        public MyStringHash RelationshipFaction { get; private set; }

        public MyStringHash RelationshipNeutral { get; private set; }

        /// <summary>
        /// Null whenever no session is loaded; callers must check before use.
        /// </summary>
        public static MyDiplomacyManager Instance => (MySession.Static == null) ? null : MySession.Static.Components.Get<MyDiplomacyManager>();

        public delegate void DiplomaticStatusChangedDelegate(MyDiplomaticParty party1, MyDiplomaticParty party2, MyStringHash oldStatus, MyStringHash newStatus);

        /// <summary>
        /// Delegate that is triggered when a diplomatic status changes between two parties.
        /// This can be used for notifications, telemetry, or other systems that need to react to diplomatic changes.
        /// </summary>
        public static event DiplomaticStatusChangedDelegate OnDiplomaticStatusChanged;

        /// <summary>
        /// Explicit static constructor so the type is not marked beforeFieldInit.
        /// </summary>
        static MyDiplomacyManager() { }

        /// <summary>
        /// Creates a canonical key for party pair lookup (always sorted consistently)
        /// </summary>
        private MyTuple<MyDiplomaticParty, MyDiplomaticParty> CreatePartyKey(MyDiplomaticParty party1, MyDiplomaticParty party2)
        {
            // Always order by type first, then by identity
            // This ensures one canonical way to represent any relationship
            MyDiplomaticParty canonical1 = party1 < party2 ? party1 : party2;
            // Both lines use the same comparison, so equal parties give (party1, party1) and
            // distinct parties are swapped only when party2 sorts lower.
            MyDiplomaticParty canonical2 = party1 < party2 ? party2 : party1;

            return new MyTuple<MyDiplomaticParty, MyDiplomaticParty>(canonical1, canonical2);
        }

        public MyDiplomaticRelationship GetRelationshipBetweenParties(MyDiplomaticParty party1, MyDiplomaticParty party2)
        {
            // Same party - always Self (strongest override)
            if (party1.CompareTo(party2) == 0)
            {
                // Returned before the faction manager is consulted, so it holds even with no
                // faction system loaded.
                return new MyDiplomaticRelationship(party1, party2, RelationshipSelf);
            }

            MyFactionManager factionManager = MyFactionManager.Instance;
            if (factionManager == null)
            {
                // With no faction manager there are no defaults and stored overrides are not
                // consulted.
                return new MyDiplomaticRelationship(party1, party2, RelationshipNeutral);
            }

            // Fallback / Default logic:
            // If converting a Player to their Faction results in the exact same relationship logic below, we don't care,
            // This handles the "Faction overrides Player" rule automatically.
            if (party1.Type == DiplomaticPartyType.Player)
            {
                MyFaction faction = factionManager.GetFactionForPlayer(party1.Identity);
                // A player without a faction stays a player party, so an override stored for that
                // player is found below; a player in a faction is replaced by it.
                if (faction != null) party1 = new MyDiplomaticParty(faction);
            }

            if (party2.Type == DiplomaticPartyType.Player)
            {
                MyFaction faction = factionManager.GetFactionForPlayer(party2.Identity);
                if (faction != null) party2 = new MyDiplomaticParty(faction);
            }

            // Two players in the same faction, or a player and their own faction, meet here once
            // both sides are resolved to factions.
            if (party1.CompareTo(party2) == 0)
            {
                return new MyDiplomaticRelationship(party1, party2, RelationshipFaction);
            }

            // Check override
            MyTuple<MyDiplomaticParty, MyDiplomaticParty> relationId = CreatePartyKey(party1, party2);
            MyDiplomaticRelationship relation;
            if (m_relations.TryGetValue(relationId, out relation))
            {
                // The stored object itself is returned, not a copy. Callers that write Status
                // change the stored entry.
                return relation;
            }

            // No relationship obtained
            // Fallback to default logic between two parties
            MyStringHash default1 = GetDefaultRelationship(party1);
            MyStringHash default2 = GetDefaultRelationship(party2);

            // Example: both factions default to Neutral, so Neutral is returned without applying
            // the precedence rule below.
            if (default1 == default2)
            {
                return new MyDiplomaticRelationship(party1, party2, default1);
            }

            // Hierarchy Logic:
            // Design Decision: If one party is Neutral and the other is Hostile (or anything else),
            // we generally respect the non-neutral relationship as "taking precedence" over being neutral 
            // to neutral factions or actors whose parent faction is neutral.
            //
            // If both are distinct non-neutral (e.g. Friend vs Foe), the second party's status is used.
            //
            // NOTE: Because Player/Identity computes a supplant to the identity's faction in its relationship accessing function, both default1 and default2
            // will have had the appropriate comparison computed by the previous block. Thus, the direct comparison is sufficient here.

            if (default2 == RelationshipNeutral)
            {
                // Example: default1 Hostile and default2 Neutral give Hostile. Neutral on the
                // first side falls through to the next line instead.
                return new MyDiplomaticRelationship(party1, party2, default1);
            }

            return new MyDiplomaticRelationship(party1, party2, default2);
        }

        /// <summary>
        /// The result never depends on the other party. It is a faction's configured default, or
        /// Neutral when there is no faction or no configured value.
        /// </summary>
        public MyStringHash GetDefaultRelationship(MyDiplomaticParty party)
        {
            MyFactionManager factionManager = MyFactionManager.Instance;
            if (factionManager == null)
            {
                return RelationshipNeutral;
            }
            // Either direct faction relationship, or as Diplomatic Identity
            MyFaction faction = party.Faction;
            if (party.Type == DiplomaticPartyType.Player)
            {
                // Player parties carry no faction of their own, so membership is looked up on each
                // call.
                faction = factionManager.GetFactionForPlayer(party.Identity);
            }

            // identity has not joined a faction yet
            if (faction == null)
            {
                return RelationshipNeutral;
            }

            // There is only one type of default relationship anymore (configurable), players within the faction always have a 'faction' relationship with it.
            if (faction.DefaultRelationship != MyStringHash.NullOrEmpty)
            {
                return faction.DefaultRelationship;
            }

            return RelationshipNeutral;
        }

        public void SetRelationshipBetweenParties(MyDiplomaticParty party1, MyDiplomaticParty party2, MyStringHash status)
        {
            // Clients apply changes only through SetRelationshipBetweenParties_Client.
            if (!Sync.IsServer) return;

            // Check validity BEFORE modification
            if (!IsTransitionValid(party1, party2, status))
            {
                return;
            }

            // Capture old status for event
            MyTuple<MyDiplomaticParty, MyDiplomaticParty> relationId = CreatePartyKey(party1, party2);
            // When no override exists yet, the old status passed to listeners equals the new one,
            // not the effective default that was replaced.
            MyStringHash oldStatus = status;

            // If there's an entry in the dictionary, take its status as the old one
            if(m_relations.ContainsKey(relationId))
            {
                oldStatus = m_relations[relationId].Status;
            }
            MyDiplomaticRelationship relation = new MyDiplomaticRelationship(party1, party2, status);

            // This stores the parties as given, not resolved to factions. Lookups keep a player
            // without a faction as a player party, so an override keyed by that player is read
            // back while the player has no faction.
            m_relations[relationId] = relation;

            // Fire event
            if (OnDiplomaticStatusChanged != null)
            {
                OnDiplomaticStatusChanged(relation.Party1, relation.Party2, oldStatus, relation.Status);
            }

            // Broadcast to clients to replicate state
            MyMultiplayer.RaiseStaticEvent(x => SetRelationshipBetweenParties_Client, 
                party1.Type, 
                party1.Identity, 
                party2.Type, 
                party2.Identity, 
                status);
        }

        public void SetRelationshipBetweenFactions(MyFaction faction1, MyFaction faction2, MyStringHash status)
        {
            if (!Sync.IsServer) return;
            // No null check; both factions must be non-null.
            MyDiplomaticParty party1 = new MyDiplomaticParty(DiplomaticPartyType.Faction, faction1.FactionId);
            MyDiplomaticParty party2 = new MyDiplomaticParty(DiplomaticPartyType.Faction, faction2.FactionId);
            SetRelationshipBetweenParties(party1, party2, status);
        }

        /// <summary>
        /// Applies a diplomatic relationship between two parties as replicated from the server.
        /// </summary>
        [Event, Reliable, Broadcast]
        private static void SetRelationshipBetweenParties_Client(DiplomaticPartyType type1, long id1, DiplomaticPartyType type2, long id2, MyStringHash status)
        {
            MyDiplomacyManager manager = Instance;
            // The event can arrive before the session component exists; it is dropped in that
            // case.
            if (manager == null) return;

            MyDiplomaticParty party1 = new MyDiplomaticParty(type1, id1);
            MyDiplomaticParty party2 = new MyDiplomaticParty(type2, id2);

            // Capture old status for event
            MyTuple<MyDiplomaticParty, MyDiplomaticParty> relationId = manager.CreatePartyKey(party1, party2);
            // Same rule as on the server: with no prior entry, old and new status match.
            MyStringHash oldStatus = status;
            
            if (manager.m_relations.ContainsKey(relationId))
            {
                oldStatus = manager.m_relations[relationId].Status;
            }

            MyDiplomaticRelationship relation = new MyDiplomaticRelationship(party1, party2, status);
            manager.m_relations[relationId] = relation;

            if (OnDiplomaticStatusChanged != null)
            {
                OnDiplomaticStatusChanged(relation.Party1, relation.Party2, oldStatus, relation.Status);
            }
        }

        /// <summary>
        /// Validates whether a status transition can be requested by the player initiating the diplomatic contact
        /// This checks outgoing from changer to changee.
        /// </summary>
        public bool IsTransitionValid(MyDiplomaticParty changer, MyDiplomaticParty changee, MyStringHash desiredStatus)
        {
            MyDiplomaticStatusDefinition desiredDef = MyDefinitionManager.Get<MyDiplomaticStatusDefinition>(desiredStatus);
            if (desiredDef == null) return false;

            // Get the current bilateral status
            MyDiplomaticRelationship currentRel = GetRelationshipBetweenParties(changer, changee);
            MyDiplomaticStatusDefinition currentDef = MyDefinitionManager.Get<MyDiplomaticStatusDefinition>(currentRel.Status);
            
            if (currentDef == null)
            {
                // If current status is invalid/missing, default to neutral
                currentRel.Status = RelationshipNeutral;
                currentDef = MyDefinitionManager.Get<MyDiplomaticStatusDefinition>(currentRel.Status);
                if (currentDef == null) return false; // Should not happen if Neutral is defined correctly
            }

            // Determine which party we are acting as (Index)
            // If the changer is stored as Party1 of the relationship, we are Party1, otherwise Party2.

            MyDiplomaticStatusDefinition.PartyIndex existingIdx = MyDiplomaticStatusDefinition.PartyIndex.Party1;
            // Parties are compared by value, so a different instance of the same party matches.
            if (currentRel.Party1 != changer)
            {
                // Relationships from player fallback still hold the player party, so a player
                // changer can match Party1 in that case.
                existingIdx = MyDiplomaticStatusDefinition.PartyIndex.Party2;
            }

            return currentDef.IsValidTransition(desiredStatus, existingIdx);
        }

        public override void InitFromDefinition(MySessionComponentDefinition definition)
        {
            base.InitFromDefinition(definition);
            // The same values are set in Init because either entry point may run first.
            RelationshipSelf = MyStringHash.GetOrCompute("Self");
            RelationshipFaction = MyStringHash.GetOrCompute("Faction");
            RelationshipNeutral = MyStringHash.GetOrCompute("Neutral");
        }

        public override void Init(MyObjectBuilder_SessionComponent sessionComponent)
        {
            base.Init(sessionComponent);
            RelationshipSelf = MyStringHash.GetOrCompute("Self");
            RelationshipFaction = MyStringHash.GetOrCompute("Faction");
            RelationshipNeutral = MyStringHash.GetOrCompute("Neutral");

               // Load relationships from the builder
                MyObjectBuilder_DiplomacyManager diplomacyBuilder = sessionComponent as MyObjectBuilder_DiplomacyManager;
                foreach (var relBuilder in diplomacyBuilder.Relations)
                {
                  // Reconstruct the diplomatic parties
                  MyDiplomaticParty party1 = new MyDiplomaticParty((DiplomaticPartyType)relBuilder.Type1, relBuilder.Id1);
                  MyDiplomaticParty party2 = new MyDiplomaticParty((DiplomaticPartyType)relBuilder.Type2, relBuilder.Id2);

                  // Convert the string status back to MyStringHash
                  // If the status is no longer defined (missing mod), default to Neutral
                  MyStringHash relStatus = MyStringHash.GetOrCompute(relBuilder.Status);
                  // Stored statuses without a loaded definition are replaced by Neutral. The
                  // Neutral definition itself is not checked.
                  if (MyDefinitionManager.Get<MyDiplomaticStatusDefinition>(relStatus) == null)
                  {
                    relStatus = RelationshipNeutral;
                  }

                  // Store the relationship in the dictionary using canonical key
                  var relationId = CreatePartyKey(party1, party2);
                  MyDiplomaticRelationship relation = new MyDiplomaticRelationship(party1, party2, relStatus);
                  m_relations[relationId] = relation;
                }
        }

        public override MyObjectBuilder_SessionComponent GetObjectBuilder()
        {
            MyObjectBuilder_SessionComponent builder = base.GetObjectBuilder();
            MyObjectBuilder_DiplomacyManager diplomacyBuilder = builder as MyObjectBuilder_DiplomacyManager;

              // Save relationship data
                var relBuilders = new List<MyObjectBuilder_DiplomacyManager.DiplomaticRelation>();
                foreach (var relation in m_relations)
                {
                  MyDiplomaticRelationship rel = relation.Value;
                  MyObjectBuilder_DiplomacyManager.DiplomaticRelation relBuilder = new MyObjectBuilder_DiplomacyManager.DiplomaticRelation();
                  relBuilder.Type1 = (int)rel.Party1.Type;
                  relBuilder.Id1 = rel.Party1.Identity;
                  relBuilder.Type2 = (int)rel.Party2.Type;
                  relBuilder.Id2 = rel.Party2.Identity;
                  // Saved as a string, not a hash, so it can be recomputed on load.
                  relBuilder.Status = rel.Status.String;
                  relBuilders.Add(relBuilder);
                }
                diplomacyBuilder.Relations = relBuilders;

            return builder;
        }

        /// <summary>
        /// Static helper to check if a diplomatic party's underlying entity/existence is valid
        /// </summary>
        public static bool DoesPartyExist(MyDiplomaticParty party)
        {
            if (party == null) return false;

            if (party.Type == DiplomaticPartyType.Faction)
            {
                // Throws if the faction manager is not loaded.
                return MyFactionManager.Instance.GetFactionById(party.Identity) != null;
            }
            else if (party.Type == DiplomaticPartyType.Player)
            {
                // Check if the identity object exists in the Identities list.
                return MyIdentities.Static.GetIdentity(party.Identity) != null;
            }

            return false;
        }

        public static MyDiplomaticStatusDefinition GetDiplomaticStatusDefinition(MyStringHash status)
        {
            return MyDefinitionManager.Get<MyDiplomaticStatusDefinition>(status);
        }

        public static MyDiplomaticRelationship GetDiplomaticRelationshipBetweenParties(MyDiplomaticParty party1, MyDiplomaticParty party2)
        {
            MyDiplomacyManager diplomacyManager = Instance;
            // Returns Neutral directly because RelationshipNeutral only exists on an instance.
            if (diplomacyManager == null) return new MyDiplomaticRelationship(party1, party2, MyStringHash.GetOrCompute("Neutral"));
            return diplomacyManager.GetRelationshipBetweenParties(party1, party2);
        }
    }
}
