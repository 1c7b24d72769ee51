/*
 * Presents a permission accessor's keychain on/off states as a boolean array for a context menu.
 * The constructor sizes a buffer to the keychain system's lists-per-player count, fills it, and
 * subscribes so that any keychain status change refills every entry. Close removes that
 * subscription.
 */
using Medieval.Entities.Components;
using Medieval.GameSystems;

namespace Medieval.GUI.ContextMenu.DataSources
{
    public class MyKeychainAccessDataSource : IMyArrayDataSource<bool>
    {
        private MyAccessPermissionHelper.Accessor m_permissions;

        private bool[] m_buffer = new bool[3];

        public MyKeychainAccessDataSource(MyAccessPermissionHelper.Accessor permissions)
        {
            m_buffer = new bool[MyKeychainSystem.Static.ListsPerPlayer];
            m_permissions = permissions;
            m_permissions.KeychainStatusChanged += m_accessComp_KeychainStatusChanged;
            UpdateBuffer();
        }

        public void Close()
        {
            m_permissions.KeychainStatusChanged -= m_accessComp_KeychainStatusChanged;
        }

        private void m_accessComp_KeychainStatusChanged(int keychainIndex)
        {
            UpdateBuffer();
        }

        private void UpdateBuffer()
        {
            for(int i = 0; i < m_buffer.Length; ++i)
            {
                m_buffer[i] = m_permissions.IsKeychainActive(i);
            }
        }

        public int Length => m_buffer.Length;

        public bool GetData(int index)
        {
            return m_buffer[index];
        }

        public void SetData(int index, bool value)
        {
            // Does not write the buffer; GetData shows the new value only after the accessor
            // raises KeychainStatusChanged.
            m_permissions.ChangeKeychainStatus(index, value);
        }
    }
}
