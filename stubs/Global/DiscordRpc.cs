// Stand-in for the Discord rich presence binding (global namespace): plain, nothing is sent.
public static class DiscordRpc
{
    public struct RichPresence
    {
        public string state;
        public string details;
        public long startTimestamp;
        public long endTimestamp;
        public string largeImageKey;
        public string largeImageText;
        public string smallImageKey;
        public string smallImageText;
    }

    public struct EventHandlers
    {
    }

    public static void Initialize(string applicationId, ref EventHandlers handlers, bool autoRegister, string optionalSteamId) { }

    public static void UpdatePresence(ref RichPresence presence) { }

    /// <summary>
    /// Calls no handlers here, whereas the library runs the callbacks for queued events.
    /// </summary>
    public static void RunCallbacks() { }

    public static void Shutdown() { }
}
