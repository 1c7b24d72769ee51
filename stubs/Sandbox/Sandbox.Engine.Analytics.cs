// Stand-in for the engine's Sandbox.Engine.Analytics: analytics that build their event data (the gameplay start when a world becomes ready) and hand it to the registered trackers, which send nothing (offline).
using System;
using System.Collections.Generic;
using VRage.Game;

namespace Sandbox.Engine.Analytics
{
    public enum MyGameEntryEnum
    {
        Custom,
        Scenario,
        Load,
        Join,
        QuickLaunch,
    }

    public interface IMyAnalytics
    {
        void ReportEvent(string name, Dictionary<string, object> data);
    }

    public class MyAnalyticsManager
    {
        public static MyAnalyticsManager Instance { get; } = new MyAnalyticsManager();

        private readonly List<IMyAnalytics> m_trackers = new List<IMyAnalytics>();

        public IReadOnlyList<IMyAnalytics> Trackers => m_trackers;

        public void RegisterAnalyticsTracker(IMyAnalytics tracker)
        {
            if (tracker != null && !m_trackers.Contains(tracker))
                m_trackers.Add(tracker);
        }

        public void FlushAndDispose() => m_trackers.Clear();
    }

    public class MyGameAnalytics : IMyAnalytics
    {
        private static MyGameAnalytics s_instance;

        /// <summary>
        /// Both arguments are ignored here and every call returns the same tracker, whereas the
        /// engine's tracker is set up with the access token and game version.
        /// </summary>
        public static MyGameAnalytics GetOrCreateInstance(string accessToken, string gameVersion) => s_instance ??= new MyGameAnalytics();

        public void ReportEvent(string name, Dictionary<string, object> data) { }
    }

    public class MyOpickaAnalytics : IMyAnalytics
    {
        /// <summary>
        /// Both arguments are ignored, whereas the engine's tracker keeps the user id and game
        /// version for the events it sends.
        /// </summary>
        public MyOpickaAnalytics(string userId, string gameVersion) { }

        public void ReportEvent(string name, Dictionary<string, object> data) { }
    }

    public class MyAnalyticsHelper
    {
        protected static readonly object m_singletonGuard = new object();
        protected static MyAnalyticsHelper m_instance;

        private MyGameEntryEnum m_entry;
        private DateTime m_loadingStart;

        public static MyAnalyticsHelper Instance
        {
            get
            {
                lock (m_singletonGuard)
                    return m_instance ??= new MyAnalyticsHelper();
            }
        }

        internal static MyAnalyticsHelper Existing
        {
            get
            {
                lock (m_singletonGuard)
                    return m_instance;
            }
        }

        protected MyAnalyticsHelper()
        {
            m_instance = this;
        }

        // Offline: the event goes to the registered trackers, which send nothing.
        public static void ReportEvent(string name, Dictionary<string, object> data)
        {
            foreach (var tracker in MyAnalyticsManager.Instance.Trackers)
                tracker.ReportEvent(name, data);
        }

        /// <summary>
        /// Every platform gets an empty token in this stub, whereas the engine's helper returns a
        /// token per platform.
        /// </summary>
        public virtual string GetAccessToken(string platform) => string.Empty;

        public void StoreLoadingStartTime() => m_loadingStart = DateTime.UtcNow;

        public void SetEntry(MyGameEntryEnum entry) => m_entry = entry;

        /// <summary>
        /// Does nothing in this stub, whereas the engine's helper starts its analytics here once
        /// consent is given.
        /// </summary>
        public void InitializeAfterGDPRConsent() { }

        // A world became ready: the session data and the gameplay start data of its settings, as one event.
        public void ReportGameplayStart(MyObjectBuilder_SessionSettings settings)
        {
            var data = GetSessionData(Sandbox.MySandboxGame.Config?.FirstTimeRun ?? false);
            foreach (var entry in GetGameplayStartData(m_entry, settings))
                data[entry.Key] = entry.Value;
            ReportEvent("game_start", data);
        }

        public void ReportGameQuit(string reason) => ReportEvent("game_quit", new Dictionary<string, object> { ["reason"] = reason });

        protected virtual Dictionary<string, object> GetSessionData(bool isFirstRun) => new Dictionary<string, object> { ["first_run"] = isFirstRun };

        protected virtual Dictionary<string, object> GetGameplayStartData(MyGameEntryEnum entry, MyObjectBuilder_SessionSettings settings)
            => new Dictionary<string, object> { ["entry"] = entry.ToString(), ["loading_time"] = (DateTime.UtcNow - m_loadingStart).TotalSeconds };

        protected Dictionary<string, object> CopyDefaultSessionData() => new Dictionary<string, object> { ["entry"] = m_entry.ToString() };

        protected virtual Dictionary<string, object> GetGameplayEndData() => new Dictionary<string, object> { ["entry"] = m_entry.ToString() };
    }
}
