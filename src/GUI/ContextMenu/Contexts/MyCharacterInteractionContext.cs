/*
 * Menu context for one player's interaction with another character. It exposes a single
 * "Keychains" array source. Element i of that source tells whether keychain list i of the first
 * player grants access to the second player, and writing an element sets that permission. The
 * nested source caches these flags and refreshes them when the keychain system raises
 * KeychainChanged for the owning player.
 */
using Medieval.Entities.Components;
using Medieval.GameSystems;
using Medieval.GUI.ContextMenu.Attributes;
using Medieval.GUI.ContextMenu.DataSources;
using ObjectBuilders.GUI;
using Sandbox.Game.Entities.Character.Components;
using VRage.Utils;

namespace Medieval.GUI.ContextMenu.Contexts
{
    [MyContextMenuContextType(typeof(MyObjectBuilder_CharacterInteractionContext), isLocal: true)]
    public class MyCharacterInteractionContext : MyContextMenuContext
    {
        /// <summary>
        /// Reads come from a cached buffer, while writes go straight to MyKeychainSystem. The cache
        /// catches up only through the KeychainChanged event.
        /// </summary>
        private class KeychainDataSource : IMyArrayDataSource<bool>
        {
            private long m_playerId;
            private long m_otherPlayerId;
            private bool[] m_buffer = new bool[3];

            public KeychainDataSource(long playerId, long otherPlayerId)
            {
                m_playerId = playerId;
                m_otherPlayerId = otherPlayerId;

                // One entry per keychain list, so Length follows the system's ListsPerPlayer.
                m_buffer = new bool[MyKeychainSystem.Static.ListsPerPlayer];

                UpdateBuffer();

                //Subscribe for keychain changes
                MyKeychainSystem.Static.KeychainChanged += KeychainChanged;
            }

            public void Close()
            {
                //Unsubscribe keychain changes
                MyKeychainSystem.Static.KeychainChanged -= KeychainChanged;
            }

            private void KeychainChanged(MyKeychainSystem.KeyId keyId)
            {
                //Change is not for us
                if (keyId.OwnerId != m_playerId)
                    return;

                UpdateBuffer();
            }

            /// <summary>
            /// Rebuilds every entry at once, not just the list that changed, because the event only
            /// identifies the owner.
            /// </summary>
            private void UpdateBuffer()
            {
                for (int i = 0; i < m_buffer.Length; i++)
                {
                    m_buffer[i] = MyKeychainSystem.Static.HasPermission(m_playerId, i, m_otherPlayerId);
                }
            }

            public int Length
            {
                get { return m_buffer.Length; }
            }

            public bool GetData(int index)
            {
                return m_buffer[index];
            }

            /// <summary>
            /// m_buffer is not written here. The new value shows through GetData only after the
            /// system raises KeychainChanged for m_playerId.
            /// </summary>
            public void SetData(int index, bool value)
            {
                MyKeychainSystem.Static.SetPermission(m_playerId, index, m_otherPlayerId, value);
            }
        }

        public override void Init(object[] contextParams)
        {
            // Both parameters are player ids: the keychain owner first, then the player whose
            // access is shown.
            CheckParams(contextParams, typeof(long), typeof(long));

            long playerId = (long)contextParams[0];
            long otherPlayerId = (long)contextParams[1];

            m_dataSources.Add(MyStringId.GetOrCompute("Keychains"), new KeychainDataSource(playerId, otherPlayerId));
        }
    }
}
