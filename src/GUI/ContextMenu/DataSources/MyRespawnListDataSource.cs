/*
 * Lists the respawn locations of type T from the planet respawn component's client data for a
 * listbox and maps the listbox selection back to a chosen respawn. GetItems records the respawn
 * ids in the same order as the names it outputs. GetItemSelection and SetItemSelection therefore
 * depend on GetItems having been called first, so that their list positions line up with the
 * listbox rows.
 */
using Medieval.Entities.Components;
using Medieval.ObjectBuilders.Session;
using Medieval.Players;
using System;
using System.Collections.Generic;
using VRage;
using VRage.Utils;

namespace Medieval.GUI.ContextMenu.DataSources
{
    public class MyRespawnListDataSource<T> : IMyListboxDataSource
        where T : MyRespawnLocation
    {
        private static MyStringId m_itemTypeId;

        private readonly List<UniformRespawnLocationId> m_respawnIds = new List<UniformRespawnLocationId>();

        public MyRespawnListDataSource()
        {
            m_itemTypeId = MyStringId.GetOrCompute("Respawn");
        }

        public void GetItems(List<MyTuple<MyStringId, string>> output)
        {
            m_respawnIds.Clear();
            foreach (var respawnId in MyMedievalPlanetRespawnComponent.Static.ClientData.GetAllRespawns<T>())
            {
                m_respawnIds.Add(respawnId);
                output.Add(new MyTuple<MyStringId, string>(m_itemTypeId, MyMedievalPlanetRespawnComponent.Static.ClientData.GetRespawnName(respawnId)));
            }
        }

        public void GetItemSelection(List<bool> output)
        {
            foreach (var respawnId in m_respawnIds)
            {
                output.Add(MyMedievalPlanetRespawnComponent.Static.ClientData.SelectedRespawn == respawnId);
            }
        }

        public void SetItemSelection(List<bool> input)
        {
            // Only the first checked row counts; with none checked, IndexOf gives -1 and the
            // current respawn is kept.
            int index = input.IndexOf(true);
            if (m_respawnIds.IsValidIndex(index))
                MyMedievalPlanetRespawnComponent.Static.ClientData.SetRespawnLocation(m_respawnIds[index]);
        }

        public void Close()
        {

        }
    }
}
