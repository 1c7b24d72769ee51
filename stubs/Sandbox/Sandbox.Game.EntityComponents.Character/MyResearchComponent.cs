// Stand-in for the engine's Sandbox.Game.EntityComponents.Character: a character's research, the research ids unlocked (and which are new), told to listeners as they unlock.
using System;
using System.Collections.Generic;
using Sandbox.Game.Players;
using VRage.Game;
using VRage.Game.Components;

namespace Sandbox.Game.EntityComponents.Character
{
    public class MyResearchComponent : MyEntityComponent
    {
        private readonly HashSet<MyDefinitionId> m_unlocked = new HashSet<MyDefinitionId>();
        private readonly HashSet<MyDefinitionId> m_recent = new HashSet<MyDefinitionId>();

        public static event Action<long, string, int> OnResearchUnlocked;

        public int UnlockedTopics => m_unlocked.Count;

        public IEnumerable<MyDefinitionId> Unlocked => m_unlocked;

        public bool IsUnlocked(MyDefinitionId researchId) => m_unlocked.Contains(researchId);

        public bool CanUse(MyDefinitionId id) => true;

        public bool IsRecent(MyDefinitionId id) => m_recent.Contains(id);

        public void ClearRecent(MyDefinitionId id) => m_recent.Remove(id);

        public void Unlock(MyDefinitionId researchId)
        {
            if (!m_unlocked.Add(researchId))
                return;
            m_recent.Add(researchId);
            long identityId = MyIdentities.Static?.GetIdentityFromEntity(Entity)?.Id ?? 0;
            OnResearchUnlocked?.Invoke(identityId, researchId.SubtypeName, m_unlocked.Count);
        }

        public void Lock(MyDefinitionId researchId)
        {
            m_unlocked.Remove(researchId);
            m_recent.Remove(researchId);
        }
    }
}
