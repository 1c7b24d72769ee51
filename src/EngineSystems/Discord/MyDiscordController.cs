/*
 * Keeps a Discord Rich Presence status in step with the game: main-menu text at startup, a line
 * based on the session's online mode once a session is ready, and the main-menu text again when it
 * unloads. Init stores the configuration, tries to connect and fills the presence fields. Start
 * pushes that first presence and subscribes to session loading. Each fixed update connects or
 * disconnects when the EnableDiscord setting changes and pumps RPC callbacks. m_isEnabled mirrors
 * the setting, while m_discordHandlers is set only once Initialize has returned, and most RPC
 * calls sit inside empty catch blocks.
 */
using System;
using System.Xml.Serialization;
using static DiscordRpc;
using Sandbox;
using Sandbox.Engine.Multiplayer;
using Sandbox.Game.World;
using VRage.Components;
using VRage.Engine;
using VRage.Game;
using VRage.Network;
namespace Medieval.EngineSystems.Discord
{
    [SystemAttribute("Discord Rich Presence")]
    public class MyDiscordController : EngineSystem<MyDiscordController.Parameters>
    {
        public class Parameters
        {
            [XmlAttribute]
            public string AppId;
        }

        /// <summary>
        /// Kept in a field so OnSessionExit can restore exactly the text shown at startup.
        /// </summary>
        private readonly string MainMenuText = "Enjoying the main menu.";

        private Parameters m_configuration;
        private TimeSpan m_startupTime;

        /// <summary>
        /// Non-null only after DiscordRpc.Initialize returned without throwing, so it serves as the
        /// "connected" check that m_isEnabled alone cannot give.
        /// </summary>
        private EventHandlers? m_discordHandlers;
        private RichPresence m_presence;

        private bool m_isEnabled;

        public override void Init(Parameters configuration)
        {
            m_configuration = configuration;

            InitDiscord();

            // Seconds since the Unix epoch; sent as startTimestamp so the elapsed time counts from
            // game start.
            m_startupTime = DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1));

            m_presence.startTimestamp = (long)m_startupTime.TotalSeconds;
            m_presence.largeImageKey = "me_logo_with_background";
            m_presence.details = MainMenuText;
        }

        protected override void Start() 
        {
            base.Start();

            // MySession.OnLoading is static, while the ready and unload events belong to each
            // session instance, so they are attached anew per load.
            MySession.OnLoading += OnSessionLoading;

            // Update the init presence after init.
            if (m_isEnabled)
            {
                try { DiscordRpc.UpdatePresence(ref m_presence); }
                catch { }
            }
        }

        private void OnSessionLoading()
        {
            // OnSessionExit removes both handlers, so loading another session does not stack
            // duplicate subscriptions on a reused instance.
            MySession.Static.OnReady += OnSessionStarted;
            MySession.Static.OnBeginUnload += OnSessionExit;
        }

        private void OnSessionStarted()
        {
            // A host in OFFLINE or PRIVATE mode is reported as singleplayer. A client in OFFLINE
            // mode matches no case and keeps the previous details text.
            if (MySession.Static.IsServer)
            {
                switch (MySession.Static.OnlineMode)
                {
                    case MyOnlineModeEnum.PUBLIC:
                        SetPresenceDetails($"Playing on '{MyMultiplayer.Static.HostName}'.");
                        break;
                    case MyOnlineModeEnum.FRIENDS:
                        // The cast uses a null-conditional, so if the multiplayer object is not a
                        // MyMultiplayerServerBase the text shows empty quotes instead of throwing.
                        SetPresenceDetails($"Friends are welcome! '{(MyMultiplayer.Static as MyMultiplayerServerBase)?.HostName}'");
                        break;
                    case MyOnlineModeEnum.OFFLINE:
                    case MyOnlineModeEnum.PRIVATE:
                        SetPresenceDetails("Playing some singleplayer.");
                        break;
                }
            }
            else
            {
                switch (MySession.Static.OnlineMode)
                {
                    case MyOnlineModeEnum.PUBLIC:
                        SetPresenceDetails($"Playing on '{MyMultiplayer.Static.HostName}'.");
                        break;
                    case MyOnlineModeEnum.FRIENDS:
                    case MyOnlineModeEnum.PRIVATE:
                        SetPresenceDetails("Playing with friends.");
                        break;
                }
            }
        }

        private void OnSessionExit()
        {
            MySession.Static.OnReady -= OnSessionStarted;
            MySession.Static.OnBeginUnload -= OnSessionExit;

            SetPresenceDetails(MainMenuText);
        }

        protected override void Shutdown()
        {
            MySession.OnLoading -= OnSessionLoading;

            CloseDiscord();

            base.Shutdown();
        }

        [FixedUpdate]
        public void Update()
        {
            // Compares the cached flag with the live setting each tick, so toggling the option
            // connects or disconnects without a restart.
            if (m_isEnabled && !MySandboxGame.Config.EnableDiscord)
                CloseDiscord();
            else if (!m_isEnabled && MySandboxGame.Config.EnableDiscord)
            {
                InitDiscord();
                // Pushes the cached presence, which SetPresenceDetails kept current while
                // disabled, so the right text appears as soon as the connection is back.
                try { DiscordRpc.UpdatePresence(ref m_presence); }
                catch { }
            }

            if (m_isEnabled)
            {
                if (m_discordHandlers != null)
                    DiscordRpc.RunCallbacks();
            }
        }

        private void InitDiscord()
        {
            // Set from the setting even if Initialize throws. Later calls then see m_isEnabled
            // true but m_discordHandlers null and skip the RPC calls.
            m_isEnabled = MySandboxGame.Config.EnableDiscord;

            if (!MySandboxGame.Config.EnableDiscord)
                return;

            try
            {
                var handlers = new EventHandlers();

                DiscordRpc.Initialize(m_configuration.AppId, ref handlers, true, "YOUR_STEAM_APP_ID");

                m_discordHandlers = handlers;
            }
            catch { }
        }

        private void CloseDiscord()
        {
            // Cleared before the null check, so the flag drops even when no connection was ever
            // made.
            m_isEnabled = false;

            try
            {
                if (m_discordHandlers == null)
                    return;

                DiscordRpc.Shutdown();
                m_discordHandlers = null;
            }
            catch { }
        }


        private void SetPresenceDetails(string details)
        {
            // Written before the enabled check so the latest text is kept and sent once Discord is
            // enabled again.
            m_presence.details = details;

            if (!m_isEnabled)
                return;

            try
            {
                if (m_discordHandlers == null)
                    return;

                DiscordRpc.UpdatePresence(ref m_presence);
            }
            catch { }
        }

        /// <summary>
        /// Same pattern as SetPresenceDetails. An omitted tooltip writes an empty string, clearing
        /// any earlier largeImageText.
        /// </summary>
        private void SetLargeImageKey(string largeImageKey, string tooltip = "")
        {
            m_presence.largeImageKey = largeImageKey;
            m_presence.largeImageText = tooltip;

            if (!m_isEnabled)
                return;

            try
            {
                if (m_discordHandlers == null)
                    return;

                DiscordRpc.UpdatePresence(ref m_presence);
            }
            catch { }
        }
    }
}
