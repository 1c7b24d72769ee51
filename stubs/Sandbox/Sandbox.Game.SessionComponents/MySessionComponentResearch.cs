// Stand-in for the engine's Sandbox.Game.SessionComponents: the research each identity has done, kept per identity until reset.
using System.Collections.Generic;
using VRage.Game;
using VRage.Session;

namespace Sandbox.Game.SessionComponents
{
    [MySessionComponent(AlwaysOn = true)]
    public class MySessionComponentResearch : MySessionComponent
    {
        public class ResearchData
        {
            public readonly HashSet<MyDefinitionId> Research = new HashSet<MyDefinitionId>();
            public readonly HashSet<MyDefinitionId> Overrides = new HashSet<MyDefinitionId>();
        }

        private readonly Dictionary<long, ResearchData> m_research = new Dictionary<long, ResearchData>();

        public ResearchData GetResearch(long identityId) => m_research.TryGetValue(identityId, out var data) ? data : null;

        public void ResetResearch(long identityId, bool removeOverrides)
        {
            if (!m_research.TryGetValue(identityId, out var data))
                return;
            data.Research.Clear();
            if (removeOverrides)
                m_research.Remove(identityId);
        }
    }
}
