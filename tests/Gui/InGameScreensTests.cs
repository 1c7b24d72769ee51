using System.Linq;
using Medieval.GUI;
using Medieval.GUI.Hud;
using Medieval.GUI.Ingame.Common;
using Medieval.GUI.MainMenu;
using Sandbox.Game.Gui;
using Sandbox.Graphics;
using Sandbox.Graphics.GUI;
using VRage.Input;
using VRage.Input.Devices.Keyboard;
using VRage.Input.Devices.Mouse;
using VRageMath;
using Xunit;

namespace Medieval.Game.Tests.Gui
{
    public class InGameScreensTests
    {
        // A key pressed for one frame and let go the next, as a player taps it.
        internal static void Tap(GameRun run, MyKeys key)
        {
            MyInput.Static.SetKey(key, true);
            run.Frames(1);
            MyInput.Static.SetKey(key, false);
            run.Frames(1);
        }

        // Text typed as a player types it: a key tapped for each character, Shift held for capitals and '!'; '\b' is Backspace.
        internal static void Type(GameRun run, string text)
        {
            foreach (var c in text)
            {
                var shift = char.IsUpper(c) || c == '!';
                var key = c switch
                {
                    ' ' => MyKeys.Space, '.' => MyKeys.OemPeriod, '/' => MyKeys.OemQuestion, '!' => MyKeys.D1, '\b' => MyKeys.Back,
                    _ => (MyKeys)System.Enum.Parse(typeof(MyKeys), char.IsDigit(c) ? "D" + c : char.ToUpperInvariant(c).ToString()),
                };
                MyInput.Static.SetKey(MyKeys.Shift, shift);
                Tap(run, key);
                MyInput.Static.SetKey(MyKeys.Shift, false);
            }
        }

        [Fact]
        public void QuickLaunchShowsTheHudAndItsKeysOpenScreens()
        {
            using var run = GameRun.Start(null, "-quicklaunch");
            run.Frames(3);

            Assert.NotNull(MyGuiScreenGamePlay.Static);
            Assert.NotNull(MyScreenManager.GetFirstScreenOfType<MyGuiScreenHudMedieval>());
            Assert.Null(MyScreenManager.GetFirstScreenOfType<MyMainMenuScreen>());
            // A bar for each of the character's stats; Food falls by itself (hunger) and its filled part (the bar's only image that
            // follows the value) shrinks with it.
            var bars = MyScreenManager.GetFirstScreenOfType<MyGuiScreenHudMedieval>().StatsControl.Controls.Where(c => c.ToolTip != null).ToList();
            Assert.Equal(new[] { "Health", "Food", "Stamina" }, bars.Select(b => b.ToolTip.Title));
            float Filled() => Descendants((MyGuiControlParent)bars[1]).OfType<MyGuiControlImage>().Sum(i => i.Size.X);
            var full = Filled();
            var food = Sandbox.Game.World.MySession.Static.LocalCharacter.Components.Get<Sandbox.Game.Entities.Entity.Stats.MyEntityStatComponent>().GetFood();
            var before = food.Current;
            run.Frames(120);
            Assert.True(food.Current < before);
            Assert.True(Filled() < full);

            Tap(run, MyKeys.I);
            var inventory = MyScreenManager.GetFirstScreenOfType<Medieval.GUI.Ingame.Inventory.MyInventoryScreen>();
            Assert.NotNull(inventory);
            Tap(run, MyKeys.I);
            Assert.Null(MyScreenManager.GetFirstScreenOfType<Medieval.GUI.Ingame.Inventory.MyInventoryScreen>());

            Tap(run, MyKeys.M);
            var map = MyScreenManager.GetFirstScreenOfType<Medieval.GUI.Ingame.Map.MyMapScreen>().MapControl;
            Assert.IsType<Medieval.GUI.Ingame.Map.RenderLayers.MyBackgroundLayer>(map.CurrentView.RenderLayers[0]);
            Assert.True(map.Planet.Components.Get<Medieval.GUI.Ingame.Map.IMyMapBackgroundGenerator>().IsKingdomReady(VRageMath.Base6Directions.Direction.Forward));
            Tap(run, MyKeys.M);

            Tap(run, MyKeys.G);
            var handbook = MyScreenManager.GetFirstScreenOfType<MyHandbookScreen>();
            Assert.NotNull(handbook);
            Tap(run, MyKeys.Escape);
            Assert.Null(MyScreenManager.GetFirstScreenOfType<MyHandbookScreen>());

            Tap(run, MyKeys.F10);
            Assert.NotNull(MyScreenManager.GetFirstScreenOfType<MyMedievalMasterScreen>());
            Tap(run, MyKeys.Escape);
            Assert.Null(MyScreenManager.GetFirstScreenOfType<MyMedievalMasterScreen>());
            Assert.Null(MyScreenManager.GetFirstScreenOfType<MyMainMenuScreen>());

            // Leaving the world (main menu key, Exit to main menu, don't save) brings the main menu back.
            Tap(run, MyKeys.Escape);
            AnswerStartQuestions();
            Press(MyScreenManager.GetFirstScreenOfType<MyMainMenuScreen>(), VRage.MyTexts.GetString(MyCommonTexts.ScreenMenuButtonExitToMainMenu));
            Press(MyScreenManager.GetScreenWithFocus(), VRage.MyTexts.GetString(MyCommonTexts.No));
            Assert.Null(MyGuiScreenGamePlay.Static);
            Assert.Null(MyScreenManager.GetFirstScreenOfType<MyGuiScreenHudMedieval>());
            Assert.NotNull(MyScreenManager.GetFirstScreenOfType<MyMainMenuScreen>());
            Assert.False(Sandbox.MySandboxGame.IsPaused);
        }

        // The search key opens the handbook on its search page; a typed name finds the item, and a usage search ("!") finds what a recipe makes of it.
        [Fact]
        public void TheSearchKeyOpensTheHandbookWhoseSearchFindsItemsAndRecipes()
        {
            using var run = GameRun.Start(new[] { "Search.xml" }, "-quicklaunch");
            run.Frames(1);
            Tap(run, MyKeys.G);
            var handbook = MyScreenManager.GetFirstScreenOfType<MyHandbookScreen>();
            var search = Descendants(handbook).OfType<Medieval.GUI.Controls.MySearchBox>().Single();
            string[] Found() => Descendants(handbook).OfType<Sandbox.Gui.Controls.MyGrid>()
                .SelectMany(g => Enumerable.Range(0, g.GetItemsCount()).Select(g.GetItemAt))
                .Select(item => (item?.UserData as VRage.Game.MyDefinitionBase)?.Id.SubtypeName).Where(name => name != null).ToArray();

            Click(search.TextBox, new VRageMath.Vector2(0.1f, 0.5f)); // its left, away from the clear button
            Type(run, new string('\b', search.TextBox.Text.Length) + "reed");
            Assert.Equal(new[] { "Reed" }, Found());
            Type(run, "\b\b\b\b!reed");
            Assert.Equal(new[] { "Basket" }, Found());
        }

        // The handbook's help button, then its Advanced bookmark: a search prefix's row double-clicked is written into the search box.
        [Fact]
        public void AnAdvancedSearchPrefixDoubleClickedGoesIntoTheSearchBox()
        {
            using var run = GameRun.Start(null, "-quicklaunch");
            run.Frames(1);
            Tap(run, MyKeys.G);
            var handbook = MyScreenManager.GetFirstScreenOfType<MyHandbookScreen>();
            Click(Descendants(handbook).OfType<MyGuiControlImageButton>().Single(b => b.ToolTip?.ToolTips.FirstOrDefault()?.Text.ToString() == "Inventory_ContextualHelp_Tooltip"));
            Click(Descendants(handbook).OfType<MyGuiControlImageButton>().Single(b => b.UserData is MyBookmark m && m.BookmarkIdentifier.String == "SearchAdvanced"));
            var table = Descendants(handbook).OfType<MyGuiControlTable>().Single();
            ClickRow(table, 1, 2);

            var prefix = table.GetRow(1).GetCell(0).Text.ToString();
            Assert.Equal(prefix, Descendants(handbook).OfType<Medieval.GUI.Controls.MySearchBox>().Single().TextBox.Text);
        }

        // Use (E) on a credits board opens the credits screen with the game's credits, its departments and their persons; Escape closes it.
        [Fact]
        public void ACreditsBoardUsedShowsTheGamesCredits()
        {
            using var run = GameRun.Start(new[] { "Credits.xml" }, "-quicklaunch");
            run.Frames(3);
            CraftingStationTests.InSight("CreditsBoard", @"Models\CreditsBoard.mwm", "credits");
            run.Frames(1);
            Tap(run, MyKeys.E);

            var lines = Descendants(MyScreenManager.GetFirstScreenOfType<MyGuiScreenGameCredits>()).OfType<MyGuiControlLabel>().Select(label => label.Text).ToList();
            var department = Sandbox.Game.MyPerGameSettings.Credits.Departments.Last();
            Assert.Contains(department.Header, lines);
            Assert.Contains(department.SubDepartments[0].Persons.Last().Name, lines);
            Tap(run, MyKeys.Escape);
            Assert.Null(MyScreenManager.GetFirstScreenOfType<MyGuiScreenGameCredits>());
        }

        // The forward key typed into the chat goes into its text box, and pressed with the inventory open it stays the screen's:
        // the character doesn't move until the chat is sent and the inventory closed.
        [Fact]
        public void AScreenWithFocusKeepsTheMovementKeysFromTheCharacter()
        {
            using var run = GameRun.Start(null, "-quicklaunch");
            run.Frames(3);
            var character = Sandbox.Game.World.MySession.Static.LocalCharacter;
            var start = character.PositionComp.GetPosition();
            void Walk()
            {
                MyInput.Static.SetKey(MyKeys.W, true);
                run.Frames(3);
                MyInput.Static.SetKey(MyKeys.W, false);
                run.Frames(1);
            }

            Tap(run, MyKeys.Enter);
            run.Frames(2);
            Type(run, "wow");
            Assert.Equal("wow", Descendants(MyScreenManager.GetFirstScreenOfType<MyGuiScreenHudMedieval>()).OfType<MyGuiControlTextbox>().Single(t => t.HasFocus).Text);
            Tap(run, MyKeys.Enter);
            Tap(run, MyKeys.I);
            Walk();
            Assert.Equal(start, character.PositionComp.GetPosition());
            Tap(run, MyKeys.I);
            Walk();
            Assert.NotEqual(start, character.PositionComp.GetPosition());
        }

        internal static System.Collections.Generic.IEnumerable<MyGuiControlBase> Descendants(IMyGuiControlsParent parent)
        {
            foreach (var control in parent.Controls)
            {
                yield return control;
                if (control is IMyGuiControlsParent child)
                    foreach (var inner in Descendants(child))
                        yield return inner;
            }
        }

        // The button with the text, clicked.
        internal static void Press(IMyGuiControlsParent screen, string text) =>
            Click(Descendants(screen).OfType<MyGuiControlImageButton>().First(b => b.Text == text));

        // Admin mode switched (on, from off) as a player does: the admin menu's key, its focused check box clicked, Escape.
        internal static void ToggleAdminMode(GameRun run)
        {
            Tap(run, MyKeys.F10);
            Click(MyScreenManager.GetFirstScreenOfType<MyMedievalMasterScreen>().FocusedControl);
            Tap(run, MyKeys.Escape);
        }

        // The questions the main menu asks on its first update (consent to data collection; lower settings for low memory), answered No.
        internal static void AnswerStartQuestions()
        {
            while (MyScreenManager.GetScreenWithFocus() is Sandbox.Game.GUI.MyMessageBox box)
                Press(box, VRage.MyTexts.GetString(MyCommonTexts.No));
        }

        // The mouse moved over the control's centre, the button pressed for a frame and let go the next.
        internal static void Click(MyGuiControlBase control, MyMouseButtons button = MyMouseButtons.Left) => Click(control, new Vector2(0.5f), button);

        // The mouse moved to a point of the control (its fraction across and down from the top left), the button pressed there for a
        // frame and let go the next.
        internal static void Click(MyGuiControlBase control, Vector2 at, MyMouseButtons button = MyMouseButtons.Left)
        {
            MoveTo(control, at);
            MyInput.Static.SetMouseButton(button, true);
            Sandbox.MySandboxGame.Static.Update(Sandbox.MySandboxGame.FrameTime);
            MyInput.Static.SetMouseButton(button, false);
            Sandbox.MySandboxGame.Static.Update(Sandbox.MySandboxGame.FrameTime);
        }

        // Two clicks on the control's centre, soon one after the other.
        internal static void DoubleClick(MyGuiControlBase control)
        {
            Click(control);
            Click(control);
        }

        // The left button pressed where the mouse is moved first, the mouse moved (a frame) to where it is moved then, the button let go there.
        private static void Drag(System.Action from, System.Action to)
        {
            from();
            MyInput.Static.SetMouseButton(MyMouseButtons.Left, true);
            Sandbox.MySandboxGame.Static.Update(Sandbox.MySandboxGame.FrameTime);
            to();
            Sandbox.MySandboxGame.Static.Update(Sandbox.MySandboxGame.FrameTime);
            MyInput.Static.SetMouseButton(MyMouseButtons.Left, false);
            Sandbox.MySandboxGame.Static.Update(Sandbox.MySandboxGame.FrameTime);
        }

        // The left button pressed at one point of the control, the mouse moved (a frame) to the other and the button let go there.
        internal static void Drag(MyGuiControlBase control, Vector2 from, Vector2 to) => Drag(() => MoveTo(control, from), () => MoveTo(control, to));

        private static void MoveTo(MyGuiControlBase control, Vector2 at) =>
            MyInput.Static.MousePosition = MyGuiManager.GetScreenCoordinateFromNormalizedCoordinate(control.GetPositionAbsoluteTopLeft() + control.Size * at);

        // A grid's slot centre (a fraction of the grid): the grid's columns and rows share its size.
        private static Vector2 Slot(Sandbox.Gui.Controls.MyGrid grid, int index) =>
            new Vector2(index % grid.ColumnsCount + 0.5f, index / grid.ColumnsCount + 0.5f) / new Vector2(grid.ColumnsCount, grid.RowsCount);

        // A grid's slot clicked at its centre.
        internal static void ClickSlot(Sandbox.Gui.Controls.MyGrid grid, int index, MyMouseButtons button = MyMouseButtons.Left) => Click(grid, Slot(grid, index), button);

        // A grid's item dragged by the mouse: the left button pressed on its slot, the mouse moved (a frame) onto the other grid's
        // slot, or with no grid given to the top left corner, off the screen's panels, and the button let go there.
        internal static void DragSlot(Sandbox.Gui.Controls.MyGrid grid, int index, Sandbox.Gui.Controls.MyGrid to = null, int toIndex = 0) =>
            Drag(() => MoveTo(grid, Slot(grid, index)), () =>
            {
                if (to != null)
                    MoveTo(to, Slot(to, toIndex));
                else
                    MyInput.Static.MousePosition = MyGuiManager.GetScreenCoordinateFromNormalizedCoordinate(new Vector2(0.01f));
            });

        // A row of a list or table clicked (twice for a double click) at its middle: a table's rows are RowHeight high under its
        // header, a list box's share its height among its visible rows, a spawn list's are its style's item high.
        internal static void ClickRow(MyGuiControlBase list, int row, int clicks = 1)
        {
            var y = list switch
            {
                MyGuiControlTable table => (row + (table.HeaderVisible ? 1.5f : 0.5f)) * table.RowHeight,
                MyGuiControlListbox listbox => (row + 0.5f) * listbox.Size.Y / listbox.VisibleRowsCount,
                _ => (row + 0.5f) * ((Sandbox.Gui.Styles.MyListboxStyle)list.Style).ItemSize.Y,
            };
            for (var i = 0; i < clicks; i++)
                Click(list, new Vector2(0.5f, y / list.Size.Y));
        }

        [Fact]
        public void NewGameCustomizedPlayStartsTheWorldWithTheChosenSettings()
        {
            using var run = GameRun.Start();
            run.Frames(1);
            AnswerStartQuestions();
            Press(MyScreenManager.GetFirstScreenOfType<MyMainMenuScreen>(), VRage.MyTexts.GetString(MyCommonTexts.ScreenMenuButtonNewWorld));
            run.Frames(1);
            // The preset's button (focused) opens its settings to customize.
            Click(Assert.IsType<MyGuiControlImageButton>(MyScreenManager.GetFirstScreenOfType<MyNewGameScreen>().FocusedControl));
            run.Frames(1);
            var customize = MyScreenManager.GetFirstScreenOfType<MyCustomizeSettingsScreen>();
            Press(customize, VRage.MyTexts.GetString(MyCommonTexts.WorldSettings_GameModeCreative));
            // Advanced: the inventory multiplier (1x-10x) dragged to 5x, the bots (1-30) to 10; OK.
            Press(customize, VRage.MyTexts.GetString(MyMedievalTexts.CustomizePresetScreen_Button_Advanced));
            var advanced = MyScreenManager.GetFirstScreenOfType<MyAdvancedWorldSettingsScreen>();
            MyGuiControlSlider Slider(VRage.Utils.MyStringId tooltip) => Descendants(advanced).OfType<MyGuiControlSlider>().Single(s => s.ToolTip?.ToolTips[0].Text == VRage.MyTexts.GetString(tooltip));
            var inventory = Slider(MyMedievalTexts.ToolTipWorldSettings_InventoryMultiplier);
            Drag(inventory, new Vector2(inventory.Ratio, 0.5f), new Vector2(4 / 9f, 0.5f));
            var bots = Slider(MyMedievalTexts.WorldSettings_MaxBots_Tooltip);
            Drag(bots, new Vector2(bots.Ratio, 0.5f), new Vector2(9.2f / 29, 0.5f));
            // A Ctrl-click on a slider asks for its value instead (Escape leaves it); the solar altitude's asks in real degrees, 30 typed and OK store 60.
            void CtrlClick(MyGuiControlSlider slider)
            {
                MyInput.Static.SetKey(MyKeys.LeftControl, true);
                Click(slider, new Vector2(0.9f, 0.5f));
                MyInput.Static.SetKey(MyKeys.LeftControl, false);
            }
            CtrlClick(bots);
            Assert.NotNull(MyScreenManager.GetFirstScreenOfType<Sandbox.Game.GUI.Dialogs.MyFloatInputDialog>());
            Tap(run, MyKeys.Escape);
            var altitude = Slider(MyMedievalTexts.WorldSettings_SolarAltitude_Tooltip);
            CtrlClick(altitude);
            var dialog = MyScreenManager.GetFirstScreenOfType<Sandbox.Game.GUI.Dialogs.MyFloatInputDialog>();
            Type(run, new string('\b', dialog.Controls.OfType<MyGuiControlTextbox>().Single().Text.Length) + "30");
            Click(dialog.Controls.OfType<MyGuiControlButton>().Single());
            Assert.Equal(60f, altitude.Value);
            Press(advanced, VRage.MyTexts.GetString(MyCommonTexts.Ok));
            Press(customize, VRage.MyTexts.GetString(MyMedievalTexts.CustomizePresetScreen_Button_Play));
            run.Frames(3);

            var session = Sandbox.Game.World.MySession.Static;
            Assert.True(session.Ready);
            Assert.IsType<Medieval.ObjectBuilders.MyObjectBuilder_MedievalSessionSettings>(session.Settings);
            Assert.Equal(VRage.Library.Utils.MyGameModeEnum.Creative, session.Settings.GameMode);
            Assert.Equal(5f, ((Medieval.ObjectBuilders.MyObjectBuilder_MedievalSessionSettings)session.Settings).InventorySizeMultiplier);
            Assert.Equal(10, ((Medieval.ObjectBuilders.MyObjectBuilder_MedievalSessionSettings)session.Settings).MaximumBots);
            Assert.Equal(VRageMath.MathHelper.ToRadians(30f), ((Medieval.ObjectBuilders.MyObjectBuilder_MedievalSessionSettings)session.Settings).MaxSolarAltitude, 4);
            Assert.NotNull(MyScreenManager.GetFirstScreenOfType<MyGuiScreenHudMedieval>());
            Assert.Null(MyScreenManager.GetFirstScreenOfType<MyCustomizeSettingsScreen>());
        }

        // Customize → Mods shows its lists in front once they are loaded: a local mod (a folder of the user's Mods) is available;
        // its row clicked and moved to the active list (the right arrow), OK, then Offline and Play start the world with it.
        [Fact]
        public void ALocalModChosenInModsIsTheWorlds()
        {
            using var run = GameRun.Start();
            var mod = System.IO.Path.Combine(run.UserDataPath, "Mods", "Banners");
            System.IO.Directory.CreateDirectory(mod);
            System.IO.File.WriteAllText(System.IO.Path.Combine(mod, "Readme.txt"), "Banners");
            run.Frames(1);
            AnswerStartQuestions();
            Press(MyScreenManager.GetFirstScreenOfType<MyMainMenuScreen>(), VRage.MyTexts.GetString(MyCommonTexts.ScreenMenuButtonNewWorld));
            run.Frames(1);
            Click(MyScreenManager.GetFirstScreenOfType<MyNewGameScreen>().FocusedControl);
            run.Frames(1);
            var customize = MyScreenManager.GetFirstScreenOfType<MyCustomizeSettingsScreen>();
            Press(customize, VRage.MyTexts.GetString(MyCommonTexts.WorldSettings_Mods));
            run.Frames(1);
            var mods = Assert.IsType<Medieval.GUI.MainMenu.WorldOptions.MyModsScreen>(MyScreenManager.GetScreenWithFocus());
            var available = Descendants(mods).OfType<MyGuiControlTable>().First();
            ClickRow(available, 0);
            Click(Descendants(mods).OfType<MyGuiControlImageButton>().Single(b => b.ToolTip?.ToolTips[0].Text == VRage.MyTexts.GetString(MyCommonTexts.ToolTipScreenMods_MoveRight)));
            Press(mods, VRage.MyTexts.GetString(MyCommonTexts.Ok));
            Press(customize, VRage.MyTexts.GetString(MyCommonTexts.WorldSettings_OnlineModeOffline));
            Press(customize, VRage.MyTexts.GetString(MyMedievalTexts.CustomizePresetScreen_Button_Play));
            run.Frames(3);

            Assert.Equal("Banners", Assert.Single(Sandbox.Game.World.MySession.Static.ModReferences).Name);
        }

        // As an admin (admin mode switched on in the admin menu), the spawn-item key's screen adds the chosen amount of an item to the character's inventory (an amount of 0 adds none), and spawns a stack into the world where the next click aims.
        [Fact]
        public void SpawnItemScreenAddsTheAmountToTheInventory()
        {
            using var run = GameRun.Start(new[] { "SpawnItem.xml" }, "-quicklaunch");
            run.Frames(1);
            ToggleAdminMode(run);
            Tap(run, MyKeys.F11);
            var spawn = MyScreenManager.GetFirstScreenOfType<MySpawnItemScreen>();
            var items = Descendants(spawn).OfType<MyListbox>().Single();
            var amount = Descendants(spawn).OfType<MyGuiControlTextbox>().Single();
            ClickRow(items, 0);
            var id = ((VRage.Game.MyDefinitionBase)items.Items[0].UserData).Id;
            var inventory = Sandbox.Game.World.MySession.Static.LocalCharacter.GetInventory();
            var before = inventory.GetItemAmount(id);

            Click(amount);
            Assert.True(amount.HasFocus);
            Type(run, new string('\b', amount.Text.Length) + "7");
            Press(spawn, VRage.MyTexts.GetString(MyMedievalTexts.ScreenSpawn_AddToInventory));
            Assert.Equal(before + 7, inventory.GetItemAmount(id));
            Click(amount);
            Type(run, "\b0");
            Press(spawn, VRage.MyTexts.GetString(MyMedievalTexts.ScreenSpawn_AddToInventory));
            Assert.Equal(before + 7, inventory.GetItemAmount(id));

            // Spawn hands the stack to the clipboard; the next primary click lays it where the character looks down ahead.
            Click(amount);
            Type(run, "\b5");
            Press(spawn, VRage.MyTexts.GetString(MyMedievalTexts.ScreenSpawn_Spawn));
            var character = Sandbox.Game.World.MySession.Static.LocalCharacter;
            ToolsTests.Turn(character, 0, -VRageMath.MathHelper.PiOver4);
            run.Frames(1);
            ToolsTests.Click(run);
            var spawned = Sandbox.Game.World.MySession.Static.Scene.Entities.OfType<Sandbox.Game.Entities.MyFloatingObject>().Single();
            Assert.Equal(5, spawned.Item.Amount);
            Assert.InRange(VRageMath.Vector3D.Distance(spawned.PositionComp.GetPosition(), character.PositionComp.GetPosition()), 1, 3);
            Assert.Equal(before + 7, inventory.GetItemAmount(id));
        }

        // Options → Bindings lists the controls of the data; the inventory's key is rebound by pressing another, saved when
        // the screen closes, and after a restart that key opens the inventory.
        [Fact]
        public void ABindingIsReboundByPressingAKey()
        {
            using var run = GameRun.Start();
            run.Frames(1);
            AnswerStartQuestions();
            Press(MyScreenManager.GetFirstScreenOfType<MyMainMenuScreen>(), VRage.MyTexts.GetString(MyCommonTexts.ScreenMenuButtonOptions));
            Press(MyScreenManager.GetFirstScreenOfType<Medieval.GUI.MainMenu.Options.MyOptionsScreen>(), VRage.MyTexts.GetString(MyCommonTexts.ScreenOptionsButtonBindings));
            var bindings = MyScreenManager.GetFirstScreenOfType<Medieval.GUI.MainMenu.Options.MyBindingsScreen>();

            Press(bindings, "I");
            Tap(run, MyKeys.N);
            Tap(run, MyKeys.Escape);

            run.Stop();
            run.Launch("-quicklaunch");
            run.Frames(3);
            Tap(run, MyKeys.N);
            Assert.NotNull(MyScreenManager.GetFirstScreenOfType<Medieval.GUI.Ingame.Inventory.MyInventoryScreen>());
        }

        private sealed class Reports : Sandbox.Engine.Analytics.IMyAnalytics
        {
            public readonly System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, object>> Events = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, object>>();

            public void ReportEvent(string name, System.Collections.Generic.Dictionary<string, object> data) => Events[name] = data;
        }

        // A world that becomes ready is reported as the gameplay start, with the game's own session and settings data.
        [Fact]
        public void TheGameplayStartIsReportedWithTheGamesData()
        {
            var reports = new Reports();
            Sandbox.Engine.Analytics.MyAnalyticsManager.Instance.RegisterAnalyticsTracker(reports);
            try
            {
                using var run = GameRun.Start(null, "-quicklaunch");
                var data = reports.Events["game_start"];
                Assert.Equal(Sandbox.MySandboxGame.Config.EnableVoiceChat, data["audio_voice_chat_enabled"]);
                Assert.Equal(Sandbox.Game.World.MySession.Static.Settings.AutoSaveInMinutes, data["game_autosave_interval"]);
            }
            finally
            {
                Sandbox.Engine.Analytics.MyAnalyticsManager.Instance.FlushAndDispose();
            }
        }
    }
}
