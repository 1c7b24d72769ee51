/*
 * Keeps the wonders recorded for one area, keyed by their related entity id, with a read-only view
 * for readers and internal Add, Remove and Update for changes.
 */
using System.Collections.Generic;
using Medieval.Entities.Components.Planet.AreaContents;
using VRage.Game.Components;

namespace Medieval.Entities.Components.Planet.Wonders
{
    /// <summary>
    /// General class which holds data on wonders that have been built in certain region.
    /// </summary>
    public class MyAreaWonders
    {
        private readonly MyPlanetWonderTrackerComponent m_owner;
        
        /// <summary>
        /// A live view of the dictionary values, so later changes show through to readers.
        /// </summary>
        public IReadOnlyCollection<MyWonderContentInfo> Wonders => m_wonders.Values;
        private readonly Dictionary<long, MyWonderContentInfo> m_wonders = new Dictionary<long, MyWonderContentInfo>();

        public MyAreaWonders(MyPlanetWonderTrackerComponent owner)
        {
            m_owner = owner;
        }


        #region Interface - For internal manipulation

        /// <summary>
        /// An id already present is replaced rather than throwing, so Add then behaves like Update.
        /// </summary>
        internal void Add(MyWonderContentInfo wonderInfo)
        {
            if (m_wonders.TryGetValue(wonderInfo.RelatedEntityId, out var value))
            {
                m_wonders[wonderInfo.RelatedEntityId] = wonderInfo;
                return;
            }
            m_wonders.Add(wonderInfo.RelatedEntityId, wonderInfo);
        }

        /// <summary>
        /// Removing an unknown id does nothing.
        /// </summary>
        internal void Remove(long wonderEntityId)
        {
            m_wonders.Remove(wonderEntityId);
        }

        /// <summary>
        /// Inserts the entry when the id is missing, and overwrites it otherwise.
        /// </summary>
        internal void Update(MyWonderContentInfo wonderInfo)
        {
            m_wonders[wonderInfo.RelatedEntityId] = wonderInfo;
        }
        #endregion
    }
}
