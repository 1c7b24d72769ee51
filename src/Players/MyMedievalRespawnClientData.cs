/*
 * Keeps the client's copy of the available respawn locations and the player's current pick, and
 * moves the spectator camera to show that pick. ShowRespawnScreen refills the table and records
 * the last-used id; if no "RespawnMenu" context menu is found it selects the last respawn and
 * opens the menu, otherwise it re-applies the current pick against the new table.
 * SetRespawnLocation and SelectLastRespawn store an id, clear it to null if the table lacks it,
 * and then update the camera. RequestRespawnInSelectedRespawn records the pick as the last id and
 * hands the request to the planet respawn component.
 */
using System;
using System.Collections.Generic;
using VRage.Game;
using VRage.Logging;
using VRage.Utils;
using VRageMath;
using Medieval.ObjectBuilders.Session;
using Medieval.Entities.Components;
using Medieval.GUI.ContextMenu;
using Sandbox.Game;
using Sandbox.Game.Entities;
using Sandbox.Game.Entities.Planet;
using Sandbox.Game.Gui;
using Sandbox.Game.SessionComponents;

namespace Medieval.Players
{
    public class MyMedievalRespawnClientData
    {
        /// <summary>
        /// Uses the id type's own comparer; the field is readonly, so ShowRespawnScreen empties and
        /// refills this same instance rather than replacing it.
        /// </summary>
        public readonly Dictionary<UniformRespawnLocationId, MyRespawnLocation> RespawnLocations = new Dictionary<UniformRespawnLocationId, MyRespawnLocation>(UniformRespawnLocationId.Comparer);

        /// <summary>
        /// Null means nothing is picked; the camera then shows a view of the first planet, or the
        /// identity matrix when there are no planets.
        /// </summary>
        public UniformRespawnLocationId? SelectedRespawn;

        public UniformRespawnLocationId? LastRespawnId;

        public void ShowRespawnScreen(Dictionary<UniformRespawnLocationId, MyRespawnLocation> respawnLocations, UniformRespawnLocationId? lastRespawnId)
        {
            // Clearing first drops locations that are not in the new set, so a stale id no longer
            // validates.
            RespawnLocations.Clear();
            LastRespawnId = lastRespawnId;
            foreach (var kvp in respawnLocations)
            {
                RespawnLocations[kvp.Key] = kvp.Value;
            }

            // A null result is treated as the menu not being open yet.
            var screen = MyContextMenuScreen.GetContextMenu("RespawnMenu");
            if(screen == null)
            {
                SelectLastRespawn();
                MyContextMenuScreen.OpenMenu(null, "RespawnMenu");
            }
            else
            {
                // With the menu already open the current pick is kept, but it is re-validated
                // against the refreshed table and cleared if that location has gone.
                SetRespawnLocation(SelectedRespawn);
            }

            MyHud.MinimalHud = true;
        }

        public string GetRespawnName(UniformRespawnLocationId locationId)
        {
            MyRespawnLocation respawnLocation;

            // Returned both when the id is not in the table and when the stored location has a
            // null Name.
            string result = "Unknown respawn";
            if (RespawnLocations.TryGetValue(locationId, out respawnLocation))
            {
                result = respawnLocation.Name ?? result;
            }

            return result;
        }

        /// <summary>
        /// Returns null rather than an empty list for a type not derived from MyRespawnLocation;
        /// matching ids come in dictionary enumeration order.
        /// </summary>
        public List<UniformRespawnLocationId> GetAllRespawns(Type respawnType)
        {
            if(!CheckRespawnType(respawnType))
                return null;

            var result = new List<UniformRespawnLocationId>();
            foreach(var kvp in RespawnLocations)
            {
                if(respawnType.IsInstanceOfType(kvp.Value))
                {
                    result.Add(kvp.Key);
                }
            }

            return result;
        }

        public List<UniformRespawnLocationId> GetAllRespawns<TRespawn>() where TRespawn : MyRespawnLocation
        {
            var result = new List<UniformRespawnLocationId>();
            foreach(var kvp in RespawnLocations)
            {
                if(kvp.Value is TRespawn)
                {
                    result.Add(kvp.Key);
                }
            }

            return result;
        }

        /// <summary>
        /// An invalid type yields 0, the same result as a valid type with no matches.
        /// </summary>
        public int GetRespawnCount(Type respawnType)
        {
            if (!CheckRespawnType(respawnType))
                return 0;

            int result = 0;
            foreach (var respawn in RespawnLocations.Values)
            {
                if (respawnType.IsInstanceOfType(respawn))
                {
                    result++;
                }
            }

            return result;
        }

        public int GetRespawnCount<TRespawn>() where TRespawn : MyRespawnLocation
        {
            int result = 0;
            foreach(var respawn in RespawnLocations.Values)
            {
                if (respawn is TRespawn)
                {
                    result++;
                }
            }

            return result;
        }

        public void SelectNextRespawn(Type respawnType)
        {
            if(!CheckRespawnType(respawnType))
                return;

            var allRespawns = GetAllRespawns(respawnType);
            // No locations of this type: the pick is cleared and the camera moves to the fallback
            // view.
            if (allRespawns.Count == 0)
            {
                SetRespawnLocation(null);
                return;
            }

            int currentIndex;
            if(SelectedRespawn.HasValue)
            {
                // IndexOf gives -1 when the picked id is not of this type, so the step below lands
                // on index 0.
                currentIndex = allRespawns.IndexOf(SelectedRespawn.Value);
            }
            else
            {
                // With no pick the search starts from 0, so the first call lands on index 1 when
                // there are two or more entries; with one entry (0 + 1) % 1 = 0.
                currentIndex = 0;
            }

            // Wraps around: with 3 entries and current index 2, (2 + 1) % 3 = 0.
            currentIndex = (currentIndex + 1) % allRespawns.Count;

            SelectedRespawn = allRespawns[currentIndex];
            SetRespawnLocation(SelectedRespawn);
        }

        public void SelectNextRespawn<TRespawn>() where TRespawn : MyRespawnLocation
        {
            SelectNextRespawn(typeof(TRespawn));
        }

        public void SetRespawnLocation(UniformRespawnLocationId? location)
        {
            // The id is stored before validation; an id missing from the table is then replaced by
            // null, and the camera is updated in both cases.
            SelectedRespawn = location;
            if(!ValidateRespawnLocation(location))
            {
                SelectDefaultRespawn();
            }

            UpdateCamera();
        }

        public bool IsLastRespawnValid()
        {
            return ValidateRespawnLocation(LastRespawnId);
        }

        public void SelectLastRespawn()
        {
            SelectedRespawn = LastRespawnId;
            if(!ValidateRespawnLocation(LastRespawnId))
            {
                SelectDefaultRespawn();
            }

            UpdateCamera();
        }

        public void RequestRespawnInSelectedRespawn()
        {
            // The pick is recorded as the last respawn before the respawn request is sent.
            LastRespawnId = SelectedRespawn;
            MyMedievalPlanetRespawnComponent.Static.RequestRespawnInSelectedLocation();
            MySessionComponentSpectator.Static.AlignWithGravity = true;
        }

        bool ValidateRespawnLocation(UniformRespawnLocationId? location)
        {
            // A null id never counts as valid.
            if (!location.HasValue)
                return false;

            return RespawnLocations.ContainsKey(location.Value);
        }

        void SelectDefaultRespawn()
        {
            SelectedRespawn = null;
        }

        void UpdateCamera(MatrixD respawnTransform)
        {
            var spectator = MySessionComponentSpectator.Static;
            spectator.Activate(false);
            spectator.WorldMatrix = respawnTransform;
        }
        
        /// <summary>
        /// A picked id that is missing from the table leaves the camera where it is.
        /// </summary>
        void UpdateCamera()
        {
            if(SelectedRespawn.HasValue)
            {
                MyRespawnLocation respawnLocation;
                if(RespawnLocations.TryGetValue(SelectedRespawn.Value, out respawnLocation))
                {
                    UpdateCamera(respawnLocation.CameraMatrix);
                }
            }
            else
            {
                var planets = MyPlanets.GetPlanets();
                if(planets.Count > 0)
                {
                    var center = planets[0].PositionComp.GetPosition();
                    var dir = (Vector3D)MyUtils.GetRandomVector3Normalized();
                    // Places the camera at a random direction, twice the first planet's maximum
                    // radius from its centre, looking at the centre with the planet's up vector.
                    MatrixD tmpUp = MatrixD.CreateLookAtInverse(center - dir * planets[0].MaximumRadius * 2, center, planets[0].PositionComp.WorldMatrix.Up);
                    UpdateCamera(tmpUp);
                }
                else
                {
                    UpdateCamera(MatrixD.Identity);
                }
            }
        }

        static bool CheckRespawnType(Type respawnType)
        {
            // Returns false and logs an error for any type that is not MyRespawnLocation or
            // derived from it.
            if (!typeof(MyRespawnLocation).IsAssignableFrom(respawnType))
            {
                MyLog.Default.Error("The type {0} is not a valid respawn type.");
                return false;
            }

            return true;
        }
    }
}
