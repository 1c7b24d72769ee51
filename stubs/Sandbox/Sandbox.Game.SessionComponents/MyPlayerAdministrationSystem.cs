// Stand-in for the engine's Sandbox.Game.SessionComponents: MyPlayerAdministrationSystem, the promotion level of each player (the host of this offline game an admin) and the banned players, kept as set.
using System;
using System.Collections.Generic;

namespace Sandbox.Game.SessionComponents
{
    public enum PromotionLevel
    {
        None,
        Moderator,
        Admin,
    }

    public class MyPlayerAdministrationSystem
    {
        private readonly Dictionary<ulong, PromotionLevel> m_levels = new Dictionary<ulong, PromotionLevel>();
        private readonly HashSet<ulong> m_banned = new HashSet<ulong>();

        public static MyPlayerAdministrationSystem Static { get; private set; } = new MyPlayerAdministrationSystem();

        /// <summary>
        /// In this stub OnPlayerPromoted is never raised: PromotePlayer and DemotePlayer only
        /// change the stored level, while the game's system announces each promotion through this
        /// event.
        /// </summary>
        public event Action<PromotionData> OnPlayerPromoted;

        public static PromotionLevel GetPromotionLevel(ulong userId) =>
            Static != null && Static.m_levels.TryGetValue(userId, out var level) ? level : userId == Sandbox.Game.Multiplayer.Sync.MyId ? PromotionLevel.Admin : PromotionLevel.None;

        public static bool IsElevatedUser(ulong userId) => GetPromotionLevel(userId) != PromotionLevel.None;

        public void PromotePlayer(ulong userId)
        {
            if (GetPromotionLevel(userId) < PromotionLevel.Admin)
                m_levels[userId] = GetPromotionLevel(userId) + 1;
        }

        public void DemotePlayer(ulong userId)
        {
            if (GetPromotionLevel(userId) > PromotionLevel.None)
                m_levels[userId] = GetPromotionLevel(userId) - 1;
        }

        public void BanPlayer(ulong userId, TimeSpan? duration, string reason) => m_banned.Add(userId);
    }
}
