/*
 * Session component that moves an entity to the centre of a planet area, charges food for the
 * distance and tracks a per-identity cooldown. On a client, TravelTo only sends RequestFastTravel
 * to the server. The server runs the same TravelTo, which teleports the entity and broadcasts
 * ReplyFastTravelSuccess. Each receiver of that broadcast then records the cooldown and raises
 * OnFastTravel. m_cooldowns stores absolute expiry ticks. It is saved through the object builder,
 * restored in Init and pruned every UpdateAfterSimulation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Medieval.Definitions.GameSystems;
using Medieval.ObjectBuilders;
using Medieval.ObjectBuilders.Definitions.GameSystems;
using Medieval.World;
using ObjectBuilders.GameSystems;
using Sandbox.Game;
using Sandbox.Game.Entities;
using Sandbox.Game.EntityComponents.Character;
using Sandbox.Game.Entities.Entity.Stats;
using Sandbox.Game.GUI;
using Sandbox.Game.Multiplayer;
using Sandbox.Game.Players;
using Sandbox.Game.World;
using VRage;
using VRage.Game;
using VRage.Game.Components;
using VRage.Game.Components.Session;
using VRage.Game.Entity;
using VRage.Network;
using VRage.Utils;
using VRage.Voxels;
using VRageMath;

namespace Medieval.GameSystems
{
    [StaticEventOwner]
    [MySessionComponentDescriptor(MyUpdateOrder.AfterSimulation, 0, typeof(MyObjectBuilder_FastTravelSystem))]
    public class MyFastTravelSystem : MySessionComponentBase
    {
        /// <summary>
        /// Signature of OnFastTravel listeners; distance is the value returned by the reachability
        /// component for the target area.
        /// </summary>
        public delegate void FastTravelDelegate(MyEntity entity, long fromAreaId, long toAreaId, int distance);

        public float FoodCostMultiplier { get; private set; }
        public MyStringHash FoodStat { get; private set; }
        /// <summary>
        /// Looked up lazily and cached once found; while the session has no such component the
        /// lookup repeats on each access and yields null.
        /// </summary>
        public MyTravelReachabilityComponent Reachability => m_reachability ?? (m_reachability = MySession.Static.Components.Get<MyTravelReachabilityComponent>());
        /// <summary>
        /// Returns true unless the settings are medieval session settings with the flag cleared, so
        /// non-medieval sessions always allow fast travel.
        /// </summary>
        public bool EnableFastTravel => !(MySession.Static.Settings is MyObjectBuilder_MedievalSessionSettings medievalSessionSettings) || medievalSessionSettings.EnableFastTravel;
        public bool EnableTravelReachability => !(MySession.Static.Settings is MyObjectBuilder_MedievalSessionSettings medievalSessionSettings) || medievalSessionSettings.EnableTravelReachability;

        public long CooldownPerArea => 0L;

        private MyTravelReachabilityComponent m_reachability;
        /// <summary>
        /// Maps identity id to the ElapsedGameTime tick at which that identity's cooldown ends.
        /// </summary>
        private Dictionary<long, long> m_cooldowns;
        /// <summary>
        /// Scratch list reused by UpdateAfterSimulation so expired keys are not removed while the
        /// dictionary is being enumerated.
        /// </summary>
        private List<long> m_toBeRemoved;

        public MyFastTravelSystem()
        {
            m_cooldowns = new Dictionary<long, long>();
            m_toBeRemoved = new List<long>();
        }

        public override void Init(MyObjectBuilder_SessionComponent sessionComponent)
        {
            base.Init(sessionComponent);

            // For non-medieval settings the saved cooldowns are never loaded, leaving the
            // dictionary empty.
            if (!(MySession.Static.Settings is MyObjectBuilder_MedievalSessionSettings))
            {
                return;
            }

            if (!(sessionComponent is MyObjectBuilder_FastTravelSystem ob) || ob.Cooldowns == null)
            {
                return;
            }

            foreach (var cd in ob.Cooldowns)
            {
                // Indexer assignment, so a duplicate id in the saved list keeps the last value
                // instead of throwing.
                m_cooldowns[cd.Id] = cd.Cooldown;
            }
        }

        public override void InitFromDefinition(MySessionComponentDefinition definition)
        {
            base.InitFromDefinition(definition);

            var medievalDefinition = definition as MyFastTravelSystemDefinition;
            FoodCostMultiplier = medievalDefinition.FoodCostMultiplier;
            FoodStat = medievalDefinition.FoodStat;
        }

        public override MyObjectBuilder_SessionComponent GetObjectBuilder()
        {
            var ob = base.GetObjectBuilder() as MyObjectBuilder_FastTravelSystem;
            // A new list is built on every save, so the builder holds a snapshot of the current
            // entries.
            ob.Cooldowns = new List<MyObjectBuilder_FastTravelSystem.CooldownInfo>();
            foreach (var cooldownEntry in m_cooldowns)
            {
                ob.Cooldowns.Add(new MyObjectBuilder_FastTravelSystem.CooldownInfo() { Id = cooldownEntry.Key, Cooldown = cooldownEntry.Value });
            }
            return ob;
        }

        public override void UpdateAfterSimulation()
        {
            // updating cooldowns
            foreach (var cooldownEntry in m_cooldowns)
            {
                // An entry expires once its stored end tick is reached; removing it inside this
                // loop would invalidate the enumerator.
                if (cooldownEntry.Value <= MySession.Static.ElapsedGameTime.Ticks)
                {
                    m_toBeRemoved.Add(cooldownEntry.Key);
                }
            }
            foreach (var id in m_toBeRemoved)
            {
                m_cooldowns.Remove(id);
            }
            m_toBeRemoved.Clear();

            UpdateEffect();
        }

        /// <summary>
        /// Initialised with an empty handler so the Invoke in ReplyFastTravelSuccess works with no
        /// subscribers.
        /// </summary>
        public static event FastTravelDelegate OnFastTravel = (entity, fromAreaId, toAreaId, distance) => { };

        public bool TravelTo(MyEntity entity, long areaId, out int distance)
        {
            distance = 0;
            if (!EnableFastTravel)
            {
                return false;
            }

            // The departure effect also runs on a client whose request was only sent, because
            // TryTravelTo returns true there.
            if (TryTravelTo(entity, areaId, out distance))
            {
                PlayDepartureEffect(entity);
                return true;
            }
            return false;
        }

        public bool TryTravelTo(MyEntity entity, long areaId, out int distance)
        {
            distance = 0;
            if (!EnableFastTravel)
            {
                return false;
            }
            if (entity == null)
            {
                return false;
            }
            // check if the travel target is reachable
            if (EnableTravelReachability)
            {
                if (Reachability == null || !Reachability.IsReachable(entity, areaId))
                {
                    return false;
                }
            }
            var identity = MyIdentities.Static.GetIdentityFromEntity(entity);
            // Creative mode or admin mode counts as free travel, which skips both the cooldown
            // check and the food cost.
            var freeTravel = MySession.Static.CreativeMode; // creative/admin can bypass cooldown
            if (!freeTravel && identity != null)
            {
                freeTravel = MySession.Static.IsAdminModeEnabled(identity.Id);
            }
            // An identity with a pending cooldown entry cannot travel until UpdateAfterSimulation
            // prunes it.
            if (identity != null && m_cooldowns.ContainsKey(identity.Id) && !freeTravel)
            {
                return false;
            }
            // network replicate for clients
            if (!Sync.IsServer)
            {
                // The client asks the server and reports success without waiting for a reply, with
                // distance still 0. A refusal comes back later as ReplyFastTravelFailed.
                MyMultiplayer.RaiseStaticEvent<long>(x => RequestFastTravel, areaId, new EndpointId());
                return true;
            }
            // get the currently closest planet to source and check areas
            var entityPosition = entity.PositionComp.GetPosition();
            // The source planet is the one closest to the entity's current position; the target
            // area id is resolved on that same planet.
            MyPlanet planet = MyGamePruningStructureSandbox.GetClosestPlanet(entityPosition);
            if (planet == null)
            {
                return false;
            }
            MyPlanetAreasComponent areasComponent = planet.Components.Get<MyPlanetAreasComponent>();
            // Distance comes from the reachability component and drives both the food cost and the
            // cooldown.
            distance = Reachability.GetDistance(areaId);
            // radius of the entity
            float radius = entity.PositionComp.LocalAABB.Size.Length() / 2f;
            // find physical position to spawn
            var destination = areasComponent.CalculateAreaCenter(areaId);
            // The surface point is computed in planet-local space, so the planet translation is
            // added to make it a world position.
            var surfacePoint = planet.GetClosestSurfacePointLocal(destination) + planet.WorldMatrix.Translation;
            // TransformNormal applies only rotation, giving the world-space offset from the entity
            // origin to its bounds centre.
            var entityCenter = Vector3D.TransformNormal(entity.PositionComp.LocalAABB.Center, entity.PositionComp.WorldMatrix);
            // The bounds centre is placed on the surface point before searching, so the free
            // sphere is tested where the body will actually sit.
            var freePlace = MyEntities.FindFreePlace(surfacePoint + entityCenter, radius, 20, 3, 1f);
            if (!freePlace.HasValue)
            {
                return false;
            }
            // calculate destination point matrix
            var normal = freePlace.Value - planet.WorldMatrix.Translation;
            normal.Normalize();
            var perpendicular = Vector3D.CalculatePerpendicularVector(normal);
            // Subtracting the centre offset places the entity origin so its bounds centre lands on
            // the free spot.
            MatrixD worldMatrix = MatrixD.CreateWorld(freePlace.Value - entityCenter, perpendicular, normal);
            // deactivate physics while moving
            entity.Physics.Deactivate();
            // move the character to the destination
            entity.PositionComp.SetWorldMatrix(worldMatrix, null, false);
            entity.Physics.Activate();
            // add temporary health immunity
            var characterDamage = entity.Components.Get<MyCharacterDamageComponent>();
            if (characterDamage != null)
            {
                characterDamage.AddTemporaryHealthImmunity(5f);
            }
            // calculate food cost
            var foodCost = distance;
            // Food is free when the multiplier is not positive, stats are locked or travel is
            // free.
            if (FoodCostMultiplier <= 0f || MySession.Static.Settings.LockStats | freeTravel)
            {
                foodCost = 0;
            }
            else
            {
                foodCost = (int)(foodCost * FoodCostMultiplier);
                // Any positive cost is at least 1, e.g. distance 3 × 0.2 = 0.6 truncates to 0 and
                // becomes 1, while distance 10 × 1.5 gives 15.
                foodCost = Math.Max(foodCost, 1);
            }

            if (foodCost > 0)
            {
                var statComponent = entity.Components.Get<MyEntityStatComponent>();
                if (statComponent != null)
                {
                    MyEntityStat foodStat = null;
                    if (statComponent.TryGetStat(FoodStat, out foodStat))
                    {
                        foodStat.Current -= foodCost;
                    }
                }
            }

            // The source area uses entityPosition captured before the move, taken relative to the
            // planet position.
            long fromArea = areasComponent.GetArea(entityPosition - planet.PositionComp.GetPosition());
            // Broadcast so every receiver, not only the server, records the cooldown and raises
            // OnFastTravel.
            MyMultiplayer.RaiseStaticEvent(x => ReplyFastTravelSuccess, entity.EntityId, fromArea, areaId, distance, new EndpointId());

            return true;
        }

        public long GetCooldown(long identityId)
        {
            long result;
            if (m_cooldowns.TryGetValue(identityId, out result))
            {
                // Returns remaining ticks, e.g. end tick 1000 at elapsed 400 gives 600. An entry
                // that has expired but not yet been pruned can give zero or less.
                result -= MySession.Static.ElapsedGameTime.Ticks;
            }
            else
            {
                result = 0;
            }
            return result;
        }

        [Event, Server, Reliable]
        public static void RequestFastTravel(long destinationAreaId)
        {
            // When invoked locally the local user id stands in for the sender, so a host can
            // request travel for itself.
            ulong senderId = MyEventContext.Current.IsLocallyInvoked ? Sync.MyId : MyEventContext.Current.Sender.Value;
            // Travel applies to whatever entity the sending player currently controls.
            MyEntity entity = MyPlayers.Static.GetPlayer(new MyPlayer.PlayerId(senderId))?.ControlledEntity;
            if (entity == null)
            {
                return;
            }
            int distance;
            if (!MySession.Static.Components.Get<MyFastTravelSystem>().TravelTo(entity, destinationAreaId, out distance))
            {
                // The failure reply is raised to the original sender's endpoint only.
                MyMultiplayer.RaiseStaticEvent(x => ReplyFastTravelFailed, 
                    entity.EntityId,
                    MyEventContext.Current.Sender);
            }
        }

        [Event, Server, Reliable, Broadcast]
        public static void ReplyFastTravelSuccess(long entityId, long fromAreaId, long toAreaId, int distance)
        {
            MyEntity entity = null;
            if (!MyEntities.TryGetEntityById(entityId, out entity) || entity == null)
            {
                return;
            }
            var ftSystem = MySession.Static.Components.Get<MyFastTravelSystem>();
            // Arrival handling runs on each receiver, which resolves the entity id locally and
            // returns if the entity is unknown there.
            ftSystem.PlayArrivalEffect(entity);
            var identity = MyIdentities.Static.GetIdentityFromEntity(entity);
            if (identity != null)
            {
                ftSystem.SetCooldown(identity.Id, distance);
            }
            OnFastTravel.Invoke(entity, fromAreaId, toAreaId, distance);
        }

        [Event, Client, Reliable]
        public static void ReplyFastTravelFailed(long entityId)
        {
            DisplayFailedMessage();
        }

        private static void DisplayFailedMessage()
        {
            MyMessageBox.Show(MyMedievalTexts.FastTravel_Fail, MyCommonTexts.MessageBoxCaptionError, MyMessageBoxButtons.OK, MyMessageBoxIcon.Error, MyMessageBoxDefaultButton.Button1, null);
        }

        private void SetCooldown(long identityId, int distance)
        {
            var freeTravel = MySession.Static.CreativeMode;
            if (!freeTravel)
            {
                freeTravel = MySession.Static.IsAdminModeEnabled(identityId);
            }
            if (freeTravel)
            {
                return;
            }
            // End tick is now plus distance × CooldownPerArea, e.g. elapsed 5000 and distance 4
            // with CooldownPerArea 0 give 5000, which the next update removes.
            m_cooldowns[identityId] = MySession.Static.ElapsedGameTime.Ticks + (distance * CooldownPerArea);
        }

        private void UpdateEffect()
        {

        }

        private void PlayDepartureEffect(MyEntity entity)
        {

        }

        private void PlayArrivalEffect(MyEntity entity)
        {

        }
    }
}
