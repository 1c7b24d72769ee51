/*
 * Supplies a single text value: the respawn count for location type T from the planet respawn
 * component's client data, formatted with the invariant culture and followed by x, so 3 becomes
 * "3x". SetData and Close do nothing.
 */
using Medieval.Entities.Components;
using Medieval.Players;
using System.Globalization;

namespace Medieval.GUI.ContextMenu.DataSources
{
    public class MyRespawnCountDataSource<T> : IMySingleValueDataSource<string> where T : MyRespawnLocation
    {
        const string MULTIPLE_SYMBOL = "x";

        public MyRespawnCountDataSource() { }

        public string GetData()
        {
            return MyMedievalPlanetRespawnComponent.Static.ClientData.GetRespawnCount<T>().ToString(CultureInfo.InvariantCulture) + MULTIPLE_SYMBOL;
        }

        public void SetData(string value) { }

        public void Close() { }
    }
}
