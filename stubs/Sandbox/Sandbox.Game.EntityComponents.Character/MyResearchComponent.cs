// Stand-in for the engine's Sandbox.Game.EntityComponents.Character: a character's research, made from its builder and saved with it: the research ids unlocked (and which are new), told to listeners as they unlock; what a research definition lists is locked until one research listing it is unlocked.
using System;
using System.Collections.Generic;
using System.Linq;
using Sandbox.Definitions;
using Sandbox.Game.Players;
using VRage.Game;
using VRage.Game.Components;
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Components.Character;

namespace Sandbox.Game.EntityComponents.Character
{
    [MyComponent(typeof(MyObjectBuilder_ResearchComponent))]
    public class MyResearchComponent : MyEntityComponent
    {
        private readonly HashSet<MyDefinitionId> m_unlocked = new HashSet<MyDefinitionId>();
        private readonly HashSet<MyDefinitionId> m_recent = new HashSet<MyDefinitionId>();

        public static event Action<long, string, int> OnResearchUnlocked;

        public int UnlockedTopics => m_unlocked.Count;

        public IEnumerable<MyDefinitionId> Unlocked => m_unlocked;

        public override bool IsSerialized => true;

        public bool IsUnlocked(MyDefinitionId researchId) => m_unlocked.Contains(researchId);

        // Usable when research is off in the session, or nothing locks it, or a research that lists it is unlocked.
        public bool CanUse(MyDefinitionId id)
        {
            if (Sandbox.Game.World.MySession.Static?.Settings.PlayersNeedResearch == false)
                return true;
            var lockedBy = MyResearchDefinition.IsLockedBy(id);
            return lockedBy.Count == 0 || lockedBy.Any(r => IsUnlocked(r.Id));
        }

        // The research still locked for this character that lists id, or null when it can be used.
        public List<MyResearchDefinition> IsLockedBy(MyDefinitionId id) => CanUse(id) ? null : MyResearchDefinition.IsLockedBy(id);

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

        public override void Deserialize(MyObjectBuilder_EntityComponent builder)
        {
            base.Deserialize(builder);
            foreach (var id in ((MyObjectBuilder_ResearchComponent)builder).Research)
                m_unlocked.Add(id);
        }

        public override MyObjectBuilder_EntityComponent Serialize(bool copy = false)
        {
            var builder = (MyObjectBuilder_ResearchComponent)base.Serialize(copy);
            builder.Research = m_unlocked.Select(id => (SerializableDefinitionId)id).ToList();
            return builder;
        }
    }
}
