/*
 * Shows the players from the base class list as a multi-select listbox whose checks mirror which
 * players have individual access in the given permission accessor. Applying a selection sends the
 * full set of checked players in one call.
 */
using System.Collections.Generic;
using Medieval.Entities.Components;

namespace Medieval.GUI.ContextMenu.DataSources
{
    public class MyIndividualPlayerAccessDataSource : MyPlayerListDataSourceBase, IMyListboxDataSource, IMyContextMenuDataSource
    {
        /// <summary>
        /// Scratch list shared by all instances; it is cleared after each use so the next call
        /// starts empty.
        /// </summary>
        private static List<long> m_tmpLongList = new List<long>();

        private MyAccessPermissionHelper.Accessor m_permissions;

        public MyIndividualPlayerAccessDataSource(MyAccessPermissionHelper.Accessor permissions, long ownerIdentityId) 
            : base(ownerIdentityId)
        {
            m_permissions = permissions;
        }

        public void GetItemSelection(List<bool> output)
        {
            foreach (long id in m_players)
            {
                output.Add(m_permissions.HasIndividualAccess(id));
            }
        }

        public void SetItemSelection(List<bool> input)
        {
            int index = 0;
            // Input entries match m_players by position, so the input must be in that order and no
            // longer than the player list.
            foreach (var item in input)
            {
                if (item)
                {
                    m_tmpLongList.Add(m_players[index]);
                }
                index++;
            }

            m_permissions.ChangeIndividualAccess(m_tmpLongList);
            m_tmpLongList.Clear();
        }

        public void Close()
        {
        }
    }
}
