/*
 * Binds a boolean context menu control to the faction sharing setting of an access permission
 * accessor, reading and writing it directly with nothing cached.
 */
using Medieval.Entities.Components;

namespace Medieval.GUI.ContextMenu.DataSources
{
    public class MyFactionPermissionDataSource : IMySingleValueDataSource<bool>, IMyContextMenuDataSource
    {
        private MyAccessPermissionHelper.Accessor m_permissions;

        public MyFactionPermissionDataSource(MyAccessPermissionHelper.Accessor permissions)
        {
            m_permissions = permissions;
        }

        public bool GetData()
        {
            return m_permissions.HasFactionSharing();
        }

        public void SetData(bool value)
        {
            m_permissions.ChangeFactionSharing(value);
        }

        public void Close()
        {
        }
    }
}
