/*
 * Drives a quest condition that picks an ore deposit near the owner on the closest planet and
 * completes once the owner comes within 2 m of the surface point above it. On the server,
 * activation either resumes polling a saved deposit position or starts a search. The search runs
 * SearchOre through Workers.Do and passes the same SearchWork to OnSearchCompleted, which retries
 * with a doubled radius until a deposit turns up or the configured maximum has been searched. A
 * found deposit is stored, announced on the HUD, shown as a planetary waypoint and polled by
 * CheckPosition. Moving beyond the reset distance discards it and searches again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Medieval.Definitions;
using Medieval.Definitions.GUI;
using Medieval.Definitions.Quests.Conditions;
using Medieval.Entities.Components.Planet;
using Medieval.GameSystems.Mining;
using Medieval.ObjectBuilders.Components.Quests.Conditions;
using Sandbox.Game;
using Sandbox.Game.Entities;
using Sandbox.Game.Gui;
using Sandbox.Game.Multiplayer;
using Sandbox.Game.Players;
using VRage;
using VRage.Audio;
using VRage.Collections;
using VRage.Components;
using VRage.Engine;
using VRage.Game;
using VRage.Game.ObjectBuilders;
using VRage.ParallelWorkers;
using VRage.Systems;
using VRage.Utils;
using VRageMath;

namespace Medieval.Entities.Components.Quests.Conditions
{
    /// <summary>
    /// Quest condition that ends when the player finds a deposit of ore on the ground.
    /// </summary>
    [MyQuestConditionType(typeof(MyObjectBuilder_QuestConditionProspecting))]
    public class MyQuestConditionProspecting : MyQuestConditionBase, IMyWaypointProvider
    {
        /// <summary>
        /// Compared against squared distances in CheckPosition, so no square root is taken on each
        /// poll.
        /// </summary>
        private float m_targetDistanceSq = 4.0f; // 2m

        /// <summary>
        /// Init replaces this default with (InitialSearchDistance + 50)^2. OnSearchCompleted
        /// replaces it again with the square of the radius that found the deposit.
        /// </summary>
        private float m_resetDistanceSq = 200.0f * 200.0f; // 200m

        /// <summary>
        /// Planet closest to the owner, picked again in SearchForDeposit and TryRegisterWaypoint.
        /// OnSearchCompleted reads its surface and components, and OnDeactivate uses it to
        /// unregister this waypoint provider.
        /// </summary>
        private MyPlanet m_observedPlanet;

        /// <summary>
        /// Surface point above the chosen deposit. Null means no deposit is tracked: OnActivate
        /// then searches, and CheckPosition unregisters itself.
        /// </summary>
        private Vector3D? m_oreDepositPosition;

        /// <summary>
        /// Material of the tracked deposit, saved and restored together with the position.
        /// </summary>
        private MyDefinitionId? m_oreDepositMaterial;

        /// <summary>
        /// Starting radius for every fresh search, taken from InitialSearchDistance in Init. It
        /// never grows, because retries double the radius on the SearchWork instead.
        /// </summary>
        private float m_searchDistance = 150.0f; // 150m

        /// <summary>
        /// Waypoint handed out by GetWaypoints. It is built from the definition's
        /// WaypointDefinition, owned by m_ownerId and placed at m_oreDepositPosition.
        /// </summary>
        private MyWaypoint m_waypoint;

        /// <summary>
        /// Set only on the server while the condition is active. OnSearchCompleted drops results
        /// that arrive while it is false, so a search finishing after deactivation changes nothing.
        /// </summary>
        private bool m_isActivated;

        /// <summary>
        /// Identity id of the owner entity, read on activation. It is used as the waypoint owner
        /// and as the filter in GetWaypoints.
        /// </summary>
        private long m_ownerId;

        /// <summary>
        /// Guards the CheckPosition timed update: it is added only when this is false and removed
        /// only when it is true.
        /// </summary>
        private bool m_isRegisteredForSearch;

        /// <summary>
        /// Built on the first successful search and reused afterwards, so its text keeps the
        /// material name of that first deposit.
        /// </summary>
        private MyHudNotificationDebug m_notification;

        /// <summary>
        /// Copies the initial radius from the definition and puts the reset distance 50 m beyond
        /// it, e.g. 150 gives (150 + 50)^2 = 40000, a 200 m reset. The definition must be a
        /// MyQuestConditionProspectingDefinition, because the cast result is used directly.
        /// </summary>
        public override void Init(MyQuestConditionBaseDefinition definition)
        {
            base.Init(definition);
            var conditionDefinition = m_definition as MyQuestConditionProspectingDefinition;

            m_searchDistance = conditionDefinition.InitialSearchDistance;
            m_resetDistanceSq = (m_searchDistance + 50) * (m_searchDistance + 50);
        }

        /// <summary>
        /// Restores only the values present in the builder. Absent values leave the fields as they
        /// are rather than clearing them.
        /// </summary>
        public override void Deserialize(MyObjectBuilder_QuestConditionBase builder)
        {
            base.Deserialize(builder);

            var conditionBuilder = builder as MyObjectBuilder_QuestConditionProspecting;

            if (conditionBuilder.OreDepositPosition.HasValue)
            {
                m_oreDepositPosition = conditionBuilder.OreDepositPosition;
            }

            if (conditionBuilder.OreDepositMaterial.HasValue)
            {
                m_oreDepositMaterial = conditionBuilder.OreDepositMaterial;
            }
        }

        /// <summary>
        /// Writes position and material onto the builder made by the base class, which must be a
        /// MyObjectBuilder_QuestConditionProspecting. Null fields leave the builder's own values in
        /// place.
        /// </summary>
        public override MyObjectBuilder_QuestConditionBase Serialize()
        {
            var builder = base.Serialize();
            var conditionBuilder = builder as MyObjectBuilder_QuestConditionProspecting;

            if (m_oreDepositPosition.HasValue)
            {
                conditionBuilder.OreDepositPosition = m_oreDepositPosition;
            }

            if (m_oreDepositMaterial.HasValue)
            {
                conditionBuilder.OreDepositMaterial = m_oreDepositMaterial;
            }

            return builder;
        }

        /// <summary>
        /// A restored deposit gets its waypoint on every machine, before the server check. Only the
        /// server then marks the condition active and either polls the known position or launches a
        /// new search.
        /// </summary>
        protected override void OnActivate()
        {
            base.OnActivate();

            // Read first, because TryRegisterWaypoint copies m_ownerId into the waypoint it
            // builds.
            var identity = MyIdentities.Static.GetIdentityFromEntity(Owner.Entity);
            m_ownerId = identity.Id;

            if (m_oreDepositPosition.HasValue)
            {
                TryRegisterWaypoint(0);
            }

            if (Sync.IsServer == false)
                return;

            m_isActivated = true;

            if (m_oreDepositPosition.HasValue)
            {
                if (m_isRegisteredForSearch == false)
                {
                    MyUpdateComponent.Static.AddForUpdate(new MyTimedUpdate(CheckPosition), 200);
                    m_isRegisteredForSearch = true;
                }
            }
            else
            {
                // With no saved deposit, the search starts from m_searchDistance around the
                // owner's current position.
                SearchForDeposit();
            }
        }

        /// <summary>
        /// Waypoint removal runs on every machine, matching the registration in OnActivate. On the
        /// server, clearing m_isActivated makes any search still running discard its result.
        /// </summary>
        protected override void OnDeactivate()
        {
            base.OnDeactivate();

            if (m_observedPlanet != null)
            {
                var comp = m_observedPlanet.Components.Get<MyPlanetaryWaypointComponent>();

                if (comp != null)
                {
                    comp.RemoveWaypointProvider(this);
                }
            }

            if (Sync.IsServer == false)
                return;

            m_isActivated = false;

            if (m_isRegisteredForSearch)
            {
                MyUpdateComponent.Static.RemoveFromUpdate(new MyTimedUpdate(CheckPosition));
                m_isRegisteredForSearch = false;
            }
        }

        /// <summary>
        /// An unfinished condition shows a fixed prospecting line with no deposit details.
        /// </summary>
        public override List<string> GetDescription()
        {
            var list = base.GetDescription();

            if (IsCompleted)
            {
                list.AddRange(m_definition.GetCompletedDescription());
            }
            else
            {
                list.Add(MyTexts.GetString(MyMedievalTexts.QuestCondition_Prospecting_Active));
            }

            return list;
        }

        #region Methods
        /// <summary>
        /// Uses the planet's MyPlanetDepositHelperComponent helper when present, and otherwise
        /// builds a new MyOreDepositHelper for the planet. The supported voxel materials are copied
        /// into a HashSet so SearchOre can test each deposit with a set lookup.
        /// </summary>
        private void SearchForDeposit()
        {
            if (Owner == null)
                return;

            var conditionDefinition = m_definition as MyQuestConditionProspectingDefinition;

            MyOreDepositHelper depositHelper = null;
            m_observedPlanet = MyGamePruningStructureSandbox.GetClosestPlanet(Owner.Entity.PositionComp.GetPosition());

            var depositHelperComponent = m_observedPlanet.Components.Get<MyPlanetDepositHelperComponent>();
            if (depositHelperComponent != null)
            {
                depositHelper = depositHelperComponent.GetDepositHelper();
            }
            else
            {
                depositHelper = new MyOreDepositHelper(m_observedPlanet);
            }

            // The same SearchWork instance travels through SearchOre and OnSearchCompleted and is
            // reused for every retry.
            SearchWork work = new SearchWork
            {
                DepositHelper = depositHelper,
                Position = Owner.Entity.PositionComp.GetPosition(),
                Radius = m_searchDistance,
                ValidMaterials = new HashSet<MyDefinitionId>(conditionDefinition.SupportedVoxelMaterials)
            };

            Action<SearchWork> doWork = SearchOre;

            Action<SearchWork> onCompleted = OnSearchCompleted;

            Workers.Do(work, doWork, onCompleted);
        }

        /// <summary>
        /// Keeps the first deposit in range that has a supported material and still holds at least
        /// 5% of its initial amount. Example: 40 of 1000 left gives 0.04 and is skipped, while 60
        /// gives 0.06 and is taken. If nothing qualifies, Deposit stays null.
        /// </summary>
        private void SearchOre(SearchWork searchWork)
        {
            foreach (var deposit in searchWork.DepositHelper.GetDepositsInRange(searchWork.Position, searchWork.Radius))
            {
                if (searchWork.ValidMaterials.Contains(deposit.VoxelMaterial.Id) == false)
                    continue;

                // With an initial count of zero, the float division gives infinity or NaN, neither
                // of which is below 0.05, so such a deposit is not skipped.
                float depletionRatio = (deposit.GetCurrentMaterialCount() / (float)deposit.GetInitialMaterialCount());

                // If a deposit isn't supposed to be mined, there should be at least 5% of it still there.
                if (depletionRatio < 0.05f)
                    continue;

                searchWork.Deposit = deposit;

                return;
            }
        }

        /// <summary>
        /// On a miss, the radius grows and the same work is resubmitted. On a hit, the deposit's
        /// surface point and material are recorded, the HUD is notified, the waypoint is created
        /// and polling starts.
        /// </summary>
        private void OnSearchCompleted(SearchWork searchWork)
        {
            if (m_isActivated == false)
                return;

            var conditionDefinition = m_definition as MyQuestConditionProspectingDefinition;

            if (searchWork.Deposit == null)
            {
                // Failure comes only after a search that already covered the maximum. With 150 and
                // a maximum of 500, radii 150, 300 and 500 (600 clamped) are tried before
                // ForceFailure. Without a maximum, doubling has no bound.
                if (conditionDefinition.MaxSearchDistance.HasValue)
                {
                    if (searchWork.Radius >= conditionDefinition.MaxSearchDistance.Value)
                    {
                        Quest.ForceFailure();
                        return;
                    }
                }

                // start again
                searchWork.Position = Owner.Entity.PositionComp.GetPosition();
                // Each retry is centred on where the owner is now, not where the first search
                // began.
                searchWork.Radius *= 2.0f;

                if (conditionDefinition.MaxSearchDistance.HasValue)
                {
                    searchWork.Radius = Math.Min(searchWork.Radius, conditionDefinition.MaxSearchDistance.Value);
                }

                Action<SearchWork> doWork = SearchOre;

                Action<SearchWork> onCompleted = OnSearchCompleted;

                Workers.Do(searchWork, doWork, onCompleted);

                return;
            }

            // update reset distance
            m_resetDistanceSq = searchWork.Radius * searchWork.Radius;

            // The reset distance just set is the successful radius squared, e.g. 300 gives 90000,
            // a 300 m reset. The deposit's world centre is then projected to the closest surface
            // point, which becomes the owner's target.
            var oreDepositPosition = searchWork.Deposit.GetWorldCenter();
            var oreDepositSurface = m_observedPlanet.GetClosestSurfacePointGlobal(ref oreDepositPosition);

            var depositHelperComponent = m_observedPlanet.Components.Get<MyPlanetDepositHelperComponent>();
            if (depositHelperComponent != null)
            {
                // The helper goes back to the planet component only on success. Failed searches
                // keep using it in the retry loop.
                depositHelperComponent.EnqueueDepositHelper(searchWork.DepositHelper);
            }

            if (m_notification == null)
            {
                m_notification = new MyHudNotificationDebug(string.Format(MyTexts.GetString(MyMedievalTexts.QuestCondition_Prospecting_Notification), searchWork.Deposit.VoxelMaterial.DisplayNameText), 2500);
            }

            MyHud.Notifications.Add(m_notification);

            // Stored before the waypoint is built, because the waypoint copies
            // m_oreDepositPosition.Value.
            m_oreDepositPosition = oreDepositSurface;
            m_oreDepositMaterial = searchWork.Deposit.VoxelMaterial.Id;

            if (conditionDefinition != null)
            {
                if (conditionDefinition.WaypointDefinition.HasValue)
                {
                    // register waypoint
                    var comp = m_observedPlanet.Components.Get<MyPlanetaryWaypointComponent>();
                    // Registering as a provider lets the planet's waypoint component query
                    // GetWaypoints.
                    comp.AddWaypointProvider(this);

                    // retrieve definition
                    var waypointDef = MyDefinitionManager.Get<MyWaypointDefinition>(conditionDefinition.WaypointDefinition.Value);

                    // create waypoint for user
                    m_waypoint = new MyWaypoint("", waypointDef);
                    m_waypoint.Owner = m_ownerId;
                    m_waypoint.Position = m_oreDepositPosition.Value;
                }
            }

            MarkDirty();

            // During a re-search, CheckPosition sees no position and unregisters itself, so this
            // re-adds polling once the new deposit is known. The flag prevents a second add if
            // polling was never removed.
            if (m_isRegisteredForSearch == false)
            {
                MyUpdateComponent.Static.AddForUpdate(new MyTimedUpdate(CheckPosition), 200);
                m_isRegisteredForSearch = true;
            }
        }

        /// <summary>
        /// Yields the single waypoint only for the owner's identity. Location and range are not
        /// checked, so it is offered at any distance.
        /// </summary>
        public IEnumerable<MyWaypoint> GetWaypoints(long player, Vector3D location, double range)
        {
            if (player != m_ownerId)
                yield break;

            yield return m_waypoint;
        }

        /// <summary>
        /// Rebuilds the waypoint for a restored deposit on the planet nearest the owner, so
        /// m_oreDepositPosition must have a value. With no planet, it reschedules itself after 1000
        /// and tries again. A planet without a waypoint component, or a definition without
        /// WaypointDefinition, ends the attempt with no retry.
        /// </summary>
        private void TryRegisterWaypoint(long interval)
        {
            if (Owner == null || Owner.Entity == null)
                return;

            var conditionDefinition = m_definition as MyQuestConditionProspectingDefinition;

            m_observedPlanet = MyGamePruningStructureSandbox.GetClosestPlanet(Owner.Entity.PositionComp.GetPosition());

            if (m_observedPlanet != null)
            {
                var comp = m_observedPlanet.Components.Get<MyPlanetaryWaypointComponent>();

                if (comp != null && conditionDefinition.WaypointDefinition.HasValue)
                {
                    comp.AddWaypointProvider(this);

                    // retrieve definition
                    var waypointDef = MyDefinitionManager.Get<MyWaypointDefinition>(conditionDefinition.WaypointDefinition.Value);

                    // create waypoint for user
                    m_waypoint = new MyWaypoint("", waypointDef);
                    m_waypoint.Owner = m_ownerId;
                    m_waypoint.Position = m_oreDepositPosition.Value;
                }
            }
            else
            {
                MyUpdateComponent.Static.Schedule(new MyTimedUpdate(TryRegisterWaypoint), 1000);
            }
        }

        /// <summary>
        /// Registered only on the server. A missing owner, entity or target, or an entity marked
        /// for close, stops polling. A squared distance under 4 completes the condition and stops
        /// polling. Beyond the reset distance the target is cleared and searched again, e.g. with
        /// the 200 m default, 40001 triggers that.
        /// </summary>
        [Update(200, true)]
        private void CheckPosition(long interval)
        {
            if (Owner == null || Owner.Entity == null || m_oreDepositPosition.HasValue == false)
            {
                if (m_isRegisteredForSearch)
                {
                    MyUpdateComponent.Static.RemoveFromUpdate(new MyTimedUpdate(CheckPosition));
                    m_isRegisteredForSearch = false;
                }
                return;
            }

            if (Owner.Entity.MarkedForClose)
            {
                if (m_isRegisteredForSearch)
                {
                    MyUpdateComponent.Static.RemoveFromUpdate(new MyTimedUpdate(CheckPosition));
                    m_isRegisteredForSearch = false;
                }
                return;
            }

            double distanceSq = (Owner.Entity.GetPosition() - m_oreDepositPosition.Value).LengthSquared();

            if (distanceSq < m_targetDistanceSq)
            {
                MarkAsCompleted();

                if (m_isRegisteredForSearch)
                {
                    MyUpdateComponent.Static.RemoveFromUpdate(new MyTimedUpdate(CheckPosition));
                    m_isRegisteredForSearch = false;
                }
            }
            else if (distanceSq > m_resetDistanceSq)
            {
                // we went too far away, reset
                m_oreDepositPosition = null;
                // The new search starts again from m_searchDistance, not from the radius that
                // found the previous deposit.
                SearchForDeposit();
            }
        }
        #endregion

        #region Helper Classes
        /// <summary>
        /// Carries the inputs and the result between SearchOre and OnSearchCompleted. Position and
        /// Radius are overwritten on each retry, and Deposit stays null until a match is found.
        /// </summary>
        private class SearchWork
        {
            public MyOreDepositHelper DepositHelper { get; set; }

            public Vector3D Position { get; set; }

            public float Radius { get; set; }

            public HashSet<MyDefinitionId> ValidMaterials { get; set; }

            public MyOreDeposit Deposit { get; set; }
        }
        #endregion
    }
}
