using System.Collections.Generic;
using System.Linq;
using Sandbox.Game.Gui;
using Sandbox.Game.GUI;
using Sandbox.Graphics.GUI;
using Sandbox.Gui.Controls;
using Sandbox.Gui.Utility;
using Xunit;

namespace Medieval.Game.Tests.Gui
{
    [Collection("Gui")]
    public class GuiStandInTests
    {
        private class TestScreen : MyGuiScreenBase
        {
            public int ClosedCount;

            public override string GetFriendlyName() => "TestScreen";

            protected override void OnClosed()
            {
                ClosedCount++;
                base.OnClosed();
            }
        }

        private class OtherScreen : TestScreen
        {
        }

        public GuiStandInTests() => MyScreenManager.CloseAllScreensNowExcept(null);

        [Fact]
        public void Screens_are_kept_on_a_stack()
        {
            var first = new TestScreen();
            var second = new OtherScreen();
            var focusChanges = new List<MyGuiScreenBase>();
            MyScreenManager.FocusedScreenChanged += focusChanges.Add;
            try
            {
                MyGuiSandbox.AddScreen(first);
                MyGuiSandbox.AddScreen(second);

                Assert.Same(second, MyScreenManager.GetScreenWithFocus());
                Assert.True(MyScreenManager.IsScreenOnTop(second));
                Assert.Same(second, MyScreenManager.GetFirstScreenOfType<OtherScreen>());
                Assert.Same(first, MyScreenManager.GetFirstScreenOfType<TestScreen>());

                Assert.True(second.CloseScreen());
                Assert.False(second.CloseScreen());
                Assert.Equal(1, second.ClosedCount);
                Assert.Equal(MyGuiScreenState.CLOSED, second.State);
                Assert.Same(first, MyScreenManager.GetScreenWithFocus());
                Assert.Null(MyScreenManager.GetFirstScreenOfType<OtherScreen>());
                Assert.Equal(new MyGuiScreenBase[] { first, second, first }, focusChanges);
            }
            finally
            {
                MyScreenManager.FocusedScreenChanged -= focusChanges.Add;
            }
        }

        [Fact]
        public void Screens_are_created_and_removed_through_the_sandbox()
        {
            var screen = MyGuiSandbox.CreateScreen<TestScreen>();
            MyGuiSandbox.AddScreen(screen);
            Assert.True(screen.IsLoaded);
            MyGuiSandbox.RemoveScreen(screen);
            Assert.Equal(1, screen.ClosedCount);
            Assert.False(screen.IsLoaded);
            Assert.Null(MyScreenManager.GetScreenWithFocus());
        }

        [Fact]
        public void Message_box_calls_its_callback_when_answered()
        {
            var answers = new List<MyDialogResult>();
            var box = MyMessageBox.Show("Really?", "Caption", MyMessageBoxButtons.YesNo, MyMessageBoxIcon.Question,
                MyMessageBoxDefaultButton.Button1, answers.Add);

            Assert.Same(box, MyScreenManager.GetFirstScreenOfType<MyMessageBox>());
            Assert.Equal("Really?", box.Text);
            Assert.Equal(MyMessageBoxButtons.YESNO, box.Buttons);

            box.Answer(MyDialogResult.Yes);
            Assert.Equal(new List<MyDialogResult> { MyDialogResult.Yes }, answers);
            Assert.Null(MyScreenManager.GetFirstScreenOfType<MyMessageBox>());

            MyMessageBox.Show("Again?", "Caption", MyMessageBoxButtons.YesNo, resultCb: answers.Add).Cancel();
            Assert.Equal(new List<MyDialogResult> { MyDialogResult.Yes, MyDialogResult.Cancel }, answers);
        }

        [Fact]
        public void Controls_keep_their_values_and_raise_changed_events()
        {
            var checkbox = new MyGuiControlCheckbox();
            int checkedChanges = 0;
            checkbox.IsCheckedChanged += c => checkedChanges++;
            checkbox.IsChecked = true;
            checkbox.IsChecked = true;
            Assert.True(checkbox.IsChecked);
            Assert.Equal(1, checkedChanges);

            var slider = new MyGuiControlSlider(minValue: 1f, maxValue: 8f, defaultValue: 2f);
            float reported = 0f;
            slider.ValueChanged += s => reported = s.Value;
            slider.IntValue = true;
            slider.Value = 5.4f;
            Assert.Equal(5f, slider.Value);
            Assert.Equal(5f, reported);
            slider.Value = 20f;
            Assert.Equal(8f, slider.Value);

            var combo = new MyGuiControlCombobox();
            long selected = -1;
            combo.ItemSelected += (c, key) => selected = key;
            combo.AddItem(10, "ten");
            combo.AddItem(20, "twenty");
            combo.SelectItemByKey(20);
            Assert.Equal(20, combo.GetSelectedKey());
            Assert.Equal(1, combo.GetSelectedIndex());
            Assert.Equal("twenty", combo.GetSelectedValue().ToString());
            Assert.Equal(20, selected);

            var button = new MyGuiControlImageButton { UserData = "payload", Text = "OK" };
            object clicked = null;
            button.ButtonClicked += b => clicked = b.UserData;
            button.PressButton();
            Assert.Equal("payload", clicked);
        }

        [Fact]
        public void Parents_keep_their_children()
        {
            var parent = new MyGuiControlParent();
            var label = new MyGuiControlLabel(text: "hello");
            var image = new MyGuiControlImage();
            parent.Controls.Add(label);
            parent.Controls.Insert(0, image);

            Assert.Equal(new MyGuiControlBase[] { image, label }, parent.Controls.ToArray());
            Assert.Same(parent, label.Owner);
            Assert.True(parent.Controls.Remove(label));
            Assert.Null(label.Owner);
            Assert.Single(parent.Controls);
        }

        [Fact]
        public void Grid_keeps_items_and_selection()
        {
            var grid = new MyGrid();
            var first = new MyGrid.Item { UserData = 1 };
            var second = new MyGrid.Item { UserData = 2 };
            grid.Add(first);
            grid.Add(second);
            int selectedIndex = -1;
            grid.ItemSelected += (g, args) => selectedIndex = args.ItemIndex;

            grid.SelectedIndex = 1;
            Assert.Same(second, grid.SelectedItem);
            Assert.Equal(1, selectedIndex);
            Assert.Null(grid.TryGetItemAt(5));
        }

        [Fact]
        public void Item_renderers_are_found_by_name()
        {
            MyGridItemRendererBase.RegisterRenderers(typeof(GuiStandInTests).Assembly);
            Assert.IsType<NamedRenderer>(MyGridItemRendererBase.CreateRenderer("TestRenderer"));
            Assert.IsType<MyGridItemRendererBase>(MyGridItemRendererBase.CreateRenderer("Unknown"));
        }

        [Fact]
        public void Debug_screens_are_found_by_attribute()
        {
            var screens = MyDebugScreens.FindScreens(typeof(GuiStandInTests).Assembly);
            var found = Assert.Single(screens);
            Assert.Equal(typeof(TestDebugScreen), found.Type);
            Assert.Equal("Tests", found.Attribute.Group);
        }
    }

    [MyItemRendererDescriptor("TestRenderer")]
    public class NamedRenderer : MyGridItemRendererBase
    {
    }

    [MyDebugScreen("Tests", "Test screen")]
    public class TestDebugScreen : MyGuiScreenDebugBase
    {
    }
}
