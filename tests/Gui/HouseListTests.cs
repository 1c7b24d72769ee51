using System.Linq;
using Medieval.GameSystems.Factions;
using Medieval.GUI.Ingame.Common;
using Medieval.GUI.Ingame.Faction;
using Sandbox.Game.Players;
using Sandbox.Graphics.GUI;
using VRage.Input.Devices.Keyboard;
using VRageMath;
using Xunit;
using static Medieval.Game.Tests.Gui.InGameScreensTests;

namespace Medieval.Game.Tests.Gui
{
    public class HouseListTests
    {
        // Three houses of strangers; the houses page (H) lists them by tag. A click on its Tag header turns the list the other way,
        // a second click back, and a click on the Name header lists them by name. The header is the table's top row; its columns
        // share the width as the page gives them (7%, 20%, 73%).
        [Fact]
        public void TheHousesListSortsByAClickedColumnHeader()
        {
            using var run = GameRun.Start(null, "-quicklaunch");
            run.Frames(3);
            var houses = new[] { ("ELM", "House of Alder"), ("ASH", "House of Birch"), ("OAK", "House of Cedar") };
            for (var i = 0; i < houses.Length; i++)
            {
                var founder = MyPlayers.Static.CreatePlayer(new MyPlayer.PlayerId(1002 + (ulong)i), MyIdentities.Static.CreateIdentity("Stranger " + i)).Identity.Id;
                MyFactionManager.Instance.RequestCreateFaction(founder, houses[i].Item1, houses[i].Item2);
            }

            Tap(run, MyKeys.H);
            var handbook = MyScreenManager.GetFirstScreenOfType<MyHandbookScreen>();
            var table = Descendants(Descendants(handbook).OfType<MyHouseListPage>().Single()).OfType<MyGuiControlTable>().Single();
            string[] Tags() => table.Rows.Select(r => ((MyFaction)r.UserData).FactionTag).ToArray();
            void ClickHeader(float x) => Click(table, new Vector2(x, table.RowHeight / 2 / table.Size.Y));

            Assert.Equal(new[] { "ASH", "ELM", "OAK" }, Tags());
            ClickHeader(0.17f);
            Assert.Equal(new[] { "OAK", "ELM", "ASH" }, Tags());
            ClickHeader(0.17f);
            Assert.Equal(new[] { "ASH", "ELM", "OAK" }, Tags());
            ClickHeader(0.6f);
            Assert.Equal(new[] { "ELM", "ASH", "OAK" }, Tags());
        }
    }
}
