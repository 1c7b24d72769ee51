using System.Linq;
using System.Text;
using Medieval.Entities.Components;
using Medieval.GUI.ContextMenu;
using Sandbox.Graphics.GUI;
using VRage.Input.Devices.Keyboard;
using VRage.ObjectBuilders;
using VRage.Session;
using Xunit;

namespace Medieval.Game.Tests
{
    public class SignpostTests
    {
        // The character looks at a signpost and taps the Use key: its context menu opens on the signpost's text; the text
        // typed and set there is kept on the signpost's component, and in the entity saved to a file and loaded back.
        [Fact]
        public void TextSetInTheSignpostMenuIsKeptOnItThroughSaveAndLoad()
        {
            using var run = GameRun.Start(new[] { "Signpost.xml" }, "-quicklaunch");
            run.Frames(3);
            var sign = CraftingStationTests.InSight("Signpost", @"Models\Signpost.mwm", "signpost");

            Gui.InGameScreensTests.Tap(run, MyKeys.E);
            var screen = MyScreenManager.GetFirstScreenOfType<MyContextMenuScreen>();
            Assert.NotNull(screen);
            Gui.InGameScreensTests.Click(SaveLoadTests.Descendants(screen).OfType<MyGuiControlTextbox>().Single());
            Gui.InGameScreensTests.Type(run, "To the mill");
            Gui.InGameScreensTests.Press(screen, "Set");
            run.Frames(2);

            Assert.Equal("To the mill", sign.Components.Get<MySignpostComponent>().Text);
            var file = System.IO.Path.Combine(run.UserDataPath, "Signpost.xml");
            Assert.True(MyObjectBuilderSerializer.SerializeXML(file, false, sign.GetObjectBuilder()));
            sign.Close();
            Assert.True(MyObjectBuilderSerializer.DeserializeXML(file, out MyObjectBuilder_EntityBase saved));
            var loaded = MySession.Static.Scene.LoadEntity(saved);
            Assert.Equal("To the mill", loaded.Components.Get<MySignpostComponent>().Text);
        }
    }
}
