/*
 * Extends the shared analytics helper with game-specific data and events. Every Report method
 * starts from CopyDefaultSessionData's dictionary, adds the current game mode and its own fields,
 * and passes the result to ReportEvent under a fixed event name. The session, gameplay-start and
 * gameplay-end overrides extend the base dictionaries with voice chat and world settings.
 * GetAccessToken picks each platform's develop or production value from the current branch name.
 * Instance lazily creates the shared helper as this subtype under a lock.
 */
using System;
using System.Collections.Generic;
using Sandbox.Engine.Analytics;
using VRage.GameServices;
using VRage.ObjectBuilders;
using VRage.Utils;
using VRageMath;
using Medieval.ObjectBuilders;
using Sandbox;
using Sandbox.Game.World;
using VRage.Game;

namespace MedievalEngineers.Game.Utils
{
    /// <summary>
    /// Adds this game's session fields and gameplay events to MyAnalyticsHelper.
    /// </summary>
    public class MyMedievalAnalytics : MyAnalyticsHelper
    {
        /// <summary>
        /// Hides the base Instance so callers get the typed helper. Callers must handle null, which
        /// is returned when the shared instance already holds a different helper type.
        /// </summary>
        public new static MyMedievalAnalytics Instance
        {
            get
            {
                // The lock makes the check and the creation atomic, so threads racing on first
                // access cannot create two helpers.
                lock (m_singletonGuard)
                {
                    if (m_instance == null)
                    {
                        // The first access through this property makes this subtype the shared
                        // instance for the base class as well.
                        m_instance = new MyMedievalAnalytics();
                    }
                    else if (!(m_instance is MyMedievalAnalytics))
                    {
                        // A helper of another type was created first, so no typed instance can be
                        // given.
                        return null;
                    }

                    return (MyMedievalAnalytics)m_instance;
                }

            }
        }

        /// <summary>
        /// Returns the access value for a platform key. Unknown keys give an empty string. The same
        /// branch rule applies to all three keys: a name starting with "dev" or equal to "weekly",
        /// "master", "SVN", "GIT" or "ERROR" gets the develop value, and any other name gets
        /// production. For example, "dev-test" and "master" give develop, while "public" gives
        /// production. All comparisons are case-sensitive, so "Master" gives production.
        /// </summary>
        public override string GetAccessToken(string platform)
        {
            if (platform == "infinario")
            {
                // StartsWith is tested first, so every "dev…" branch gets the develop value
                // without reaching the exact-name list.
                return MyGameService.BranchName.StartsWith("dev")
                    ? InfinarioAccessTokenDevelop
                    : (MyGameService.BranchName == "weekly" || MyGameService.BranchName == "master" || MyGameService.BranchName == "SVN" || MyGameService.BranchName == "GIT" || MyGameService.BranchName == "ERROR")
                        ? InfinarioAccessTokenDevelop
                        : InfinarioAccessTokenProduction;
            }

            if (platform == "buffpanel")
            {
                return MyGameService.BranchName.StartsWith("dev")
                    ? BuffPanelAccessTokenDevelop
                    : (MyGameService.BranchName == "weekly" || MyGameService.BranchName == "master" || MyGameService.BranchName == "SVN" || MyGameService.BranchName == "GIT" || MyGameService.BranchName == "ERROR")
                        ? BuffPanelAccessTokenDevelop
                        : BuffPanelAccessTokenProduction;
            }

            if (platform == "gameanalytics")
            {
                return MyGameService.BranchName.StartsWith("dev")
                    ? GameAnalyticsAccessTokenDevelop
                    : (MyGameService.BranchName == "weekly" || MyGameService.BranchName == "master" || MyGameService.BranchName == "SVN" || MyGameService.BranchName == "GIT" || MyGameService.BranchName == "ERROR")
                        ? GameAnalyticsAccessTokenDevelop
                        : GameAnalyticsAccessTokenProduction;
            }

            // Reached for any key not matched above, including null.
            return string.Empty;
        }

        /// <summary>
        /// Keeps every base field and adds the player's voice chat switch and volume from the game
        /// config.
        /// </summary>
        protected override Dictionary<string, object> GetSessionData(bool isFirstRun)
        {
            var dict = base.GetSessionData(isFirstRun);

            dict["audio_voice_chat_enabled"] = MySandboxGame.Config.EnableVoiceChat;
            dict["audio_voice_chat_volume"] = MySandboxGame.Config.VoiceChatVolume;

            return dict;
        }

        /// <summary>
        /// Adds world settings to the base gameplay-start fields.
        /// </summary>
        protected override Dictionary<string, object> GetGameplayStartData(MyGameEntryEnum entry, MyObjectBuilder_SessionSettings settings)
        {
            var dict = base.GetGameplayStartData(entry, settings);

            // The settings must be the medieval subtype. For any other type, `as` yields null and
            // the first property read below throws.
            var s = settings as MyObjectBuilder_MedievalSessionSettings;

            // Keys are grouped by prefix (game, sun, destruction, npc, fast_travel), and each one
            // holds the raw setting value.
            dict["game_player_inventory_size"] = s.InventorySizeMultiplier;
            dict["game_autosave_interval"] = s.AutoSaveInMinutes;
            dict["game_autosave_max_backups"] = s.MaxBackupSaves;
            dict["game_spectator_enabled"] = s.EnableSpectator;
            dict["game_show_player_names"] = s.ShowPlayerNamesOnHud;

            dict["sun_day_duration"] = s.SunRotationIntervalMinutes;
            dict["sun_season_duration"] = s.DaysPerSeason;
            dict["sun_solar_altitude"] = s.MaxSolarAltitude;

            dict["destruction_max_objects"] = s.MaxFloatingObjects;
            dict["destruction_max_fracture_pieces"] = s.MaxActiveFracturePieces;
            dict["destruction_structural_integrity_enabled"] = s.EnableStructuralSimulation;
            dict["destruction_ruin_decay_enabled"] = s.EnableLargeDynamicGridDecay;

            dict["npc_max_ai"] = s.MaximumBots;
            dict["npc_hostile_ai_enabled"] = s.EnableHostileAI;

            dict["fast_travel_enabled"] = s.EnableFastTravel;
            dict["fast_travel_reachability_enabled"] = s.EnableTravelReachability;

            return dict;
        }

        /// <summary>
        /// Adds nothing, so the event carries only the base end-of-gameplay fields.
        /// </summary>
        protected override Dictionary<string, object> GetGameplayEndData()
        {
            var dict = base.GetGameplayEndData();

            return dict;
        }

        /// <summary>
        /// nrOfResearchDone is sent as research_completed, alongside the name of the research just
        /// unlocked.
        /// </summary>
        public void ReportResearchUnlocked(string researchName, int nrOfResearchDone)
        {
            var data = CopyDefaultSessionData();
            // Every event below reads the game mode from MySession.Static, so a session must be
            // active when any Report method is called.
            data["game_mode"] = MySession.Static.Settings.GameMode;
            data["research_name"] = researchName;
            data["research_completed"] = nrOfResearchDone;

            ReportEvent("research_unlocked", data);
        }

        public void ReportClaimArea(String kingdom, String region, String area)
        {
            var data = CopyDefaultSessionData();
            data["game_mode"] = MySession.Static.Settings.GameMode;
            data["claim_kingdom"] = kingdom;
            data["claim_region"] = region;
            data["claim_area"] = area;
            // Joins the three parts with commas. Kingdom "A", region "B" and area "C" give
            // "A,B,C", and empty parts leave adjacent commas.
            data["claim_location"] = kingdom + "," + region + "," + area;

            ReportEvent("claim_area", data);
        }

        /// <summary>
        /// Sends both ends of the trip part by part, plus the distance as given by the caller.
        /// </summary>
        public void ReportFastTravel(string fromKingdom, string fromRegion, string fromArea, string toKingdom, string toRegion, string toArea, int distance)
        {
            var data = CopyDefaultSessionData();
            data["game_mode"] = MySession.Static.Settings.GameMode;
            data["from_kingdom"] = fromKingdom;
            data["from_region"] = fromRegion;
            data["from_area"] = fromArea;
            data["to_kingdom"] = toKingdom;
            data["to_region"] = toRegion;
            data["to_area"] = toArea;
            data["travel_distance"] = distance;

            ReportEvent("fast_travel", data);
        }

        /// <summary>
        /// The start, completion and cancellation events share the same two quest fields and differ
        /// only in event name.
        /// </summary>
        public void ReportQuestStart(string questArcId, string questId)
        {
            var data = CopyDefaultSessionData();
            data["game_mode"] = MySession.Static.Settings.GameMode;
            data["quest_id"] = questId;
            data["quest_arc_id"] = questArcId;

            ReportEvent("quest_started", data);
        }

        public void ReportQuestCompletion(string questArcId, string questId)
        {
            var data = CopyDefaultSessionData();
            data["game_mode"] = MySession.Static.Settings.GameMode;
            data["quest_id"] = questId;
            data["quest_arc_id"] = questArcId;

            ReportEvent("quest_completed", data);
        }

        public void ReportQuestCancellation(string questArcId, string questId)
        {
            var data = CopyDefaultSessionData();
            data["game_mode"] = MySession.Static.Settings.GameMode;
            data["quest_id"] = questId;
            data["quest_arc_id"] = questArcId;

            ReportEvent("quest_cancelled", data);
        }

        /// <summary>
        /// Carries no fields beyond the defaults and the game mode.
        /// </summary>
        public void ReportQuestLogOpen()
        {
            var data = CopyDefaultSessionData();
            data["game_mode"] = MySession.Static.Settings.GameMode;

            ReportEvent("questlog_opened", data);
        }

        /// <summary>
        /// isTracked records the new tracking state after the change.
        /// </summary>
        public void ReportQuestTrackingChanged(string questArcId, string questId, bool isTracked)
        {
            var data = CopyDefaultSessionData();
            data["game_mode"] = MySession.Static.Settings.GameMode;
            data["quest_id"] = questId;
            data["quest_arc_id"] = questArcId;
            data["quest_is_tracked"] = isTracked;

            ReportEvent("quest_tracking_changed", data);
        }

        /// <summary>
        /// Each entry of bannerLayerData becomes a top-level field of the event.
        /// </summary>
        public void ReportBannerChange(Dictionary<string, object> bannerLayerData)
        {
            var data = CopyDefaultSessionData();
            data["game_mode"] = MySession.Static.Settings.GameMode;

            // Entries are written last, so a key that matches a default field or "game_mode"
            // overwrites that value.
            foreach (var entry in bannerLayerData)
            {
                data[entry.Key] = entry.Value;
            }

            ReportEvent("banner_changed", data);
        }

        /// <summary>
        /// Sends each definition id both as its full string and split into type and subtype, next
        /// to the blueprint item count and the item amount.
        /// </summary>
        public void ReportStartCrafting(MyDefinitionId blueprintId, int numberOfItems, MyDefinitionId itemId, int amount)
        {
            var data = CopyDefaultSessionData();
            data["game_mode"] = MySession.Static.Settings.GameMode;
            data["craft_blueprint_id"] = blueprintId.ToString();
            data["craft_blueprint_typeid"] = blueprintId.TypeId.ToString();
            data["craft_blueprint_subtypeid"] = blueprintId.SubtypeId.String;
            data["craft_blueprint_item_count"] = numberOfItems;
            data["craft_item_id"] = itemId.ToString();
            data["craft_item_typeid"] = itemId.TypeId.ToString();
            data["craft_item_subtypeid"] = itemId.SubtypeId.String;
            data["craft_item_amount"] = amount;

            ReportEvent("craft_started", data);
        }

        public void ReportToolbarPageSwitch(int oldPage, int newPage)
        {
            var data = CopyDefaultSessionData();
            data["game_mode"] = MySession.Static.Settings.GameMode;
            data["toolbar_old_page"] = oldPage;
            data["toolbar_new_page"] = newPage;

            ReportEvent("toolbar_switch", data);
        }

        /// <summary>
        /// Records the search text, the chosen item's definition id and the slot it was placed in.
        /// </summary>
        public void ReportGScreenSearch(string searchString, string itemDefinitionId, int slot)
        {
            var data = CopyDefaultSessionData();
            data["game_mode"] = MySession.Static.Settings.GameMode;
            data["gscreen_search_string"] = searchString;
            data["gscreen_item_id"] = itemDefinitionId;
            data["gscreen_destination_slot"] = slot;

            ReportEvent("gscreen_search", data);
        }

        /// <summary>
        /// Positions are sent as Vector3D.ToString text, not as separate coordinates.
        /// </summary>
        public void ReportJanitorEntityRepositioned(string entityType, Vector3D pickupPosition, Vector3D dropOffPosition)
        {
            var data = CopyDefaultSessionData();
            data["game_mode"] = MySession.Static.Settings.GameMode;
            data["janitor_entity_name"] = entityType;
            data["janitor_entity_pickup_position"] = pickupPosition.ToString();
            data["janitor_entity_dropoff_position"] = dropOffPosition.ToString();

            ReportEvent("janitor_entity_repositioned", data);
        }

        public void ReportJanitorEntityKilled(string entityType, Vector3D killPosition)
        {
            var data = CopyDefaultSessionData();
            data["game_mode"] = MySession.Static.Settings.GameMode;
            data["janitor_entity_name"] = entityType;
            data["janitor_entity_kill_position"] = killPosition.ToString();

            ReportEvent("janitor_entity_killed", data);
        }

        /// <summary>
        /// One develop and one production value per platform key. GetAccessToken is the only reader
        /// shown.
        /// </summary>
        private static string InfinarioAccessTokenProduction = "<infinario-production-access-token>";
        private static string InfinarioAccessTokenDevelop = "<infinario-develop-access-token>";

        private static string BuffPanelAccessTokenProduction = "<buffpanel-production-app-id>";
        private static string BuffPanelAccessTokenDevelop = "<buffpanel-develop-app-id>";

        private static string GameAnalyticsAccessTokenProduction = "<gameanalytics-production-key>:<gameanalytics-production-secret>";
        private static string GameAnalyticsAccessTokenDevelop = "<gameanalytics-develop-key>:<gameanalytics-develop-secret>";

        /// <summary>
        /// Lock object shared by all threads reading Instance.
        /// </summary>
        private static readonly object m_singletonGuard = new object();
    }
}
