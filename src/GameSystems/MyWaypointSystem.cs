/*
 * Stores a description for each waypoint tag, keyed by the hash of its name. Both registration
 * methods keep the first description given for a name and return the hash, but only
 * RegisterWaypointTag logs an error on a repeat.
 */
using System.Collections.Generic;
using VRage.Game.Components;
using VRage.Logging;
using VRage.Utils;
using VRageMath;

namespace Medieval.GameSystems
{
    [MySessionComponentDescriptor(MyUpdateOrder.NoUpdate)]
    public class MyWaypointSystem : MySessionComponentBase
    {
        private readonly Dictionary<MyStringHash, string> m_tagDescription = new Dictionary<MyStringHash, string>();

        public MyStringHash TryRegisterWaypointTag(string name, string description)
        {
            var tag = MyStringHash.GetOrCompute(name);
            if (!m_tagDescription.ContainsKey(tag))
            {
                m_tagDescription[tag] = description;
            }

            return tag;
        }

        public MyStringHash RegisterWaypointTag(string name, string description)
        {
            var tag = MyStringHash.GetOrCompute(name);
            if (m_tagDescription.ContainsKey(tag))
            {
                MyLog.Default.Error("Tag {0} is already registered with description {1}.", name, m_tagDescription[tag]);
            }
            else
            {
                m_tagDescription[tag] = description;
            }

            return tag;
        }

        public string GetTagDescription(MyStringHash tag)
        {
            // The indexer throws KeyNotFoundException for a tag that was never registered.
            return m_tagDescription[tag];
        }
    }
}
