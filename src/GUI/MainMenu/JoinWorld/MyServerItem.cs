/*
 * Wraps one entry of the join-world browser, backed either by a dedicated-server query result or
 * by a lobby, and answers name, player counts, mods, game mode, data hash and version from
 * whichever source is set; when both are set, Name and GameVersion take the lobby's value.
 * ServerType is a flag set that can grow through AddServerType and the favourite methods. Mod
 * details arrive through UpdateServerData: for a server it starts an asynchronous rules query
 * whose callbacks fill the mod list and raise OnServerItemLoaded, while for a lobby it reads the
 * mods at once and raises the event before returning.
 */
using System;
using System.Collections.Generic;
using Sandbox.Engine.Multiplayer;
using Sandbox.Game;
using VRage;
using VRage.GameServices;
using VRage.Library.Collections;
using VRage.Logging;
using VRageMath;

namespace Medieval.GUI.MainMenu.JoinWorld
{
  internal class MyServerItem
  {
    public MyServerFilter.ServerType ServerType { get; private set; }
    public MyGameServerItem Server { get; private set; }
    public IMyLobby Lobby { get; private set; }
    /// <summary>
    /// Each count-like property below checks Server first, then Lobby, and falls back to zero when
    /// neither is set.
    /// </summary>
    public ulong ServerId
    {
      get
      {
        if (Server != null)
          return Server.SteamID;
        return Lobby != null ? Lobby.LobbyId : 0UL;
      }
    }
    public int Players
    {
      get
      {
        if (Server != null)
          return Server.Players;
        return Lobby != null ? Lobby.MemberCount : 0;
      }
    }
    public int MaxPlayers
    {
      get
      {
        if (Server != null)
          return Server.MaxPlayers;
        return Lobby != null ? Lobby.MemberLimit : 0;
      }
    }
    /// <summary>
    /// Lobbies carry no ping, so -1 marks "not measured" for them and for an item with no source.
    /// </summary>
    public int Ping
    {
      get
      {
        if (Server != null)
          return Server.Ping;
        return -1;
      }
    }
    /// <summary>
    /// Invoked without a null check, so a handler must be attached before UpdateServerData runs or
    /// a rules callback fires.
    /// </summary>
    public event MyServerItem.ServerItemLoadedDelegate OnServerItemLoaded;
    public string Name
    {
      get
      {
        string serverName = "Unknown server";
        if (Server != null)
          serverName = Server.Name;
        if (Lobby != null)
          serverName = MyMultiplayerLobby.GetLobbyHostName(Lobby);
        // Strips only these three casings, so "My Official Realm" becomes "My  Realm" (two
        // spaces), while "oFFicial" stays.
        return serverName.Replace("official", "").Replace("Official", "").Replace("OFFICIAL", "");
      }
    }
    public string WorldName
    {
      get
      {
        if (Server != null)
          return Server.Map;
        return Lobby != null ? MyMultiplayerLobby.GetLobbyWorldName(Lobby) : "Unknown world";
      }
    }
    public MyServerItem(MyServerFilter.ServerType serverType, MyGameServerItem serverItem)
    {
      this.ServerType = serverType;
      this.Server = serverItem;
    }
    public MyServerItem(MyServerFilter.ServerType serverType, IMyLobby lobby)
    {
      this.ServerType = serverType;
      this.Lobby = lobby;
    }
    /// <summary>
    /// ORs the flag in, so an item can carry several types at once, for example DedicatedServer
    /// plus Favourite.
    /// </summary>
    public void AddServerType(MyServerFilter.ServerType serverType)
    {
      this.ServerType |= serverType;
    }
    private List<string> m_mods = new List<string>();
    public ulong ModCount
    {
      get
      {
        // For servers the count comes from the "mods" game tag, not from the received rules.
        if (Server != null)
          return Server.GetGameTagByPrefixUlong("mods");
        return Lobby != null ? (ulong) MyMultiplayerLobby.GetLobbyModCount(Lobby) : 0UL;
      }
    }
    public MyServerFilter.GameMode GameMode
    {
      get
      {
        // Only the tag value "C" counts as Creative; any other value, including none, maps to
        // Survival.
        if (Server != null)
          return Server.GetGameTagByPrefix("gamemode") == "C" ? MyServerFilter.GameMode.Creative : MyServerFilter.GameMode.Survival;
        if (Lobby != null)
          return MyMultiplayerLobby.GetLobbyGameMode(Lobby) == VRage.Library.Utils.MyGameModeEnum.Creative ? MyServerFilter.GameMode.Creative : MyServerFilter.GameMode.Survival;
        return MyServerFilter.GameMode.None;
      }
    }
    public string DataHash
    {
      get
      {
        if (Server != null)
          return Server.GetGameTagByPrefix("datahash");
        return Lobby != null ? MyMultiplayerLobby.GetDataHash(Lobby) : string.Empty;
      }
    }
    private Dictionary<string, string> m_receivedRules;
    private bool m_isLoading;
    /// <summary>
    /// True once a rules dictionary is stored; both rules callbacks clear it first, so a failed
    /// refresh turns an already loaded item back to unloaded.
    /// </summary>
    public bool IsLoaded
    {
      get
      {
        return this.m_receivedRules != null;
      }
    }
    public IEnumerable<string> Mods
    {
      get
      {
        foreach (string mod in m_mods)
          yield return mod;
      }
    }
    private void OnServerRulesReceived(Dictionary<string, string> rules)
    {
      // Clearing state before inspecting the reply means an empty or null reply leaves the item
      // unloaded and ready for another query.
      this.m_receivedRules = null;
      this.m_isLoading = false;
      if (rules == null || rules.Count == 0)
      {
        this.OnServerItemLoaded(this, false);
      }
      else
      {
        this.m_receivedRules = rules;
        try
        {
          int modCount = 0;
          // A missing "mods" key throws KeyNotFoundException and is reported as corrupted rules; a
          // non-numeric value leaves modCount at 0, so the previous mod list stays.
          int.TryParse(rules["mods"], out modCount);
          if (modCount > 0)
          {
            m_mods.Clear();
            // Rules are keyed "mod0" through "modN-1"; with "mods" = "2" the names under "mod0"
            // and "mod1" are read and then sorted.
            for (int index = 0; index < modCount; ++index)
            {
              string modName = rules["mod" + index.ToString()];
              m_mods.Add(modName);
            }
            m_mods.Sort();
          }
          this.OnServerItemLoaded(this, true);
        }
        catch (KeyNotFoundException)
        {
          MyLog.Default.WriteLine(string.Format("Server returned corrupted rules: Address = {0}, Name = '{1}'", Server.NetAdr, Server.Name));
          this.OnServerItemLoaded(this, false);
        }
      }
    }
    private void OnServerRulesFailed()
    {
      // Reports through the same event as a corrupted reply, so listeners see one failure path.
      MyLog.Default.WriteLine(string.Format("Failed to get server rules: Address = {0}, Name = '{1}'", Server.NetAdr, Server.Name));
      this.m_receivedRules = null;
      this.m_isLoading = false;
      this.OnServerItemLoaded(this, false);
    }
    public void UpdateServerData()
    {
      // Prevents a second rules query while one is outstanding; the callbacks reset the flag.
      if (this.m_isLoading)
        return;
      if (this.Server != null)
      {
        MyGameService.GetServerRules(Server.NetAdr.Address.ToIPv4NetworkOrder(), (ushort) Server.NetAdr.Port, new ServerRulesResponse(this.OnServerRulesReceived), new Action(this.OnServerRulesFailed));
        this.m_isLoading = true;
      }
      if (Lobby == null)
        return;
      // An empty dictionary is enough to make IsLoaded true, since lobby mods are read directly
      // instead of from rules.
      m_receivedRules = new Dictionary<string, string>();
      m_mods.Clear();
      foreach (VRage.SerializableModReference lobbyMod in MyMultiplayerLobby.GetLobbyMods(Lobby))
        m_mods.Add(lobbyMod.Name);
      OnServerItemLoaded(this, true);
    }
    public Version GameVersion
    {
      get
      {
        Version result = new Version(0, 0);
        if (this.Server != null)
        {
          string versionTag = Server.GetGameTagByPrefix("version");
          // An empty tag keeps 0.0 without parsing; an unparseable tag also yields 0.0.
          if (!string.IsNullOrWhiteSpace(versionTag) && !Version.TryParse(versionTag, out result))
            result = new Version(0, 0);
        }
        if (this.Lobby != null)
        {
          result = MyMultiplayerLobby.GetLobbyAppVersion(Lobby);
          if (result == null)
            return new Version(0, 0);
        }
        return result;
      }
    }
    public string GameVersionString
    {
      get
      {
        if (Server != null)
        {
          string versionTag = Server.GetGameTagByPrefix("version");
          int major, minor, build;
          if (versionTag.Length >= 7 && !versionTag.Contains(".")
              && int.TryParse(versionTag.Substring(0, 1), out major)
              && int.TryParse(versionTag.Substring(1, 3), out minor)
              && int.TryParse(versionTag.Substring(4, 3), out build))
          {
            return string.Format("0.{0}.{1}.{2}", major, minor, build);
          }
          Version result = new Version(0, 0);
          return Version.TryParse(versionTag, out result) ? string.Format("{0}.{1}.{2}.{3:X}", result.Major, result.Minor, result.Build, result.Revision) : versionTag;
        }
        if (Lobby == null)
          return "Unknown";
        Version appVersion = MyMultiplayerLobby.GetLobbyAppVersion(Lobby);
        // A missing or 0.0 lobby version is shown as "Unknown" rather than as zeros.
        return appVersion == null || appVersion == new Version(0, 0) ? "Unknown" : string.Format("{0}.{1}.{2}.{3:X}", appVersion.Major, appVersion.Minor, appVersion.Build, appVersion.Revision);
      }
    }
    public override string ToString()
    {
      // Lists the source-type flags after the load state, for example "[id] name [True, DS, FAV]".
      string description = "[" + this.Server.SteamID + "] " + this.Server.Name + " [" + this.IsLoaded.ToString();
      if ((this.ServerType & MyServerFilter.ServerType.DedicatedServer) != MyServerFilter.ServerType.None)
        description += ", DS";
      if ((this.ServerType & MyServerFilter.ServerType.ClientHosted) != MyServerFilter.ServerType.None)
        description += ", CS";
      if ((this.ServerType & MyServerFilter.ServerType.Favourite) != MyServerFilter.ServerType.None)
        description += ", FAV";
      if ((this.ServerType & MyServerFilter.ServerType.History) != MyServerFilter.ServerType.None)
        description += ", HIS";
      if ((this.ServerType & MyServerFilter.ServerType.LAN) != MyServerFilter.ServerType.None)
        description += ", LAN";
      return description + "]";
    }
    public void AddToFavourites()
    {
      // The flag check keeps the platform call and ServerType in step, so a repeat call does
      // nothing; lobby-backed items cannot be favourited.
      if (this.Server == null || (this.ServerType & MyServerFilter.ServerType.Favourite) != MyServerFilter.ServerType.None)
        return;
      MyGameService.AddFavoriteGame(this.Server.NetAdr.Address.ToIPv4NetworkOrder(), (ushort) this.Server.NetAdr.Port, (ushort) this.Server.NetAdr.Port);
      this.ServerType |= MyServerFilter.ServerType.Favourite;
    }
    public void RemoveFromFavourites()
    {
      if (this.Server == null || (this.ServerType & MyServerFilter.ServerType.Favourite) == MyServerFilter.ServerType.None)
        return;
      // Mirrors AddToFavourites, passing the same address and port values so the same entry is
      // removed.
      MyGameService.RemoveFavoriteGame(this.Server.NetAdr.Address.ToIPv4NetworkOrder(), (ushort) this.Server.NetAdr.Port, (ushort) this.Server.NetAdr.Port);
      this.ServerType &= ~MyServerFilter.ServerType.Favourite;
    }
    /// <summary>
    /// succeeded is false for an empty, corrupted or failed rules reply and true when mods were
    /// read.
    /// </summary>
    public delegate void ServerItemLoadedDelegate(MyServerItem serverItem, bool succeeded);
  }
}
