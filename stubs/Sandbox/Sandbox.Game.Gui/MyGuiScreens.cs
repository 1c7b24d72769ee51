// Stand-in for the engine's Sandbox.Game.Gui: the gameplay screen (put up with the game's HUD and the local player's toolbar when a world becomes ready, the screens before it gone; taken down with the world's other screens when the world unloads; its keys open the character's inventory), the credits screen (the game's credits, a label a line), and where the audio statistics screen is registered.
using System;
using System.Collections.Generic;
using System.Linq;
using Sandbox.Engine.Analytics;
using Sandbox.Graphics.GUI;
using VRage.Utils;

namespace Sandbox.Game.Gui
{
    public class MyGuiScreenGamePlay : MyGuiScreenBase
    {
        public static MyGuiScreenGamePlay Static { get; set; }
        public static MyGuiScreenBase ActiveGameplayScreen { get; set; }

        public MyGuiScreenGamePlay()
        {
            CanHideOthers = false;
            m_closeOnEsc = false;
            m_drawEvenWithoutFocus = true;
            // The game's keys go on to the controlled entity's and the tools' contexts.
            m_grabInputFocus = false;
        }

        public override string GetFriendlyName() => "MyGuiScreenGamePlay";

        // The inventory key opens the local character's own crafting or, without one, its inventory (through the HUD).
        protected override void SetupInput()
        {
            m_inputContext.RegisterAction(MyStringHash.GetOrCompute("InventoryScreen"), () => MyGuiScreenHudBase.Static?.ShowCrafting(null));
        }

        public static void StartLoading(Action loadingAction, string customLoadingScreenImage = null) => loadingAction?.Invoke();

        // A world became ready: the screens up to now (main menu, start questions) go, the gameplay screen and the HUD of the game's type come up, and the gameplay start is reported to the game's analytics (where the game made them).
        internal static void OnSessionReady(VRage.Session.MySession session)
        {
            MyScreenManager.CloseAllScreensNowExcept(null);
            Static = new MyGuiScreenGamePlay();
            MyScreenManager.AddScreen(Static);
            if (MyPerGameSettings.GUI.HUDScreen != null)
                MyScreenManager.AddScreen((MyGuiScreenBase)Activator.CreateInstance(MyPerGameSettings.GUI.HUDScreen));
            // The local player's toolbar, of the entity it controls.
            if (session.ControlledEntity != null)
                Sandbox.Game.Screens.Helpers.MyLocalToolbar.Current = Sandbox.Game.Screens.Helpers.MyLocalToolbar.Create(session.ControlledEntity);
            // A failed report (a game's data over settings it doesn't expect) does not stop the world.
            try
            {
                MyAnalyticsHelper.Existing?.ReportGameplayStart(session.Settings);
            }
            catch (Exception e)
            {
                session.Log.Error("The gameplay start report failed: " + e);
            }
        }

        // The world unloads: its screens go, the gameplay screen and the HUD with them (the caller brings back the menu).
        internal static void OnSessionUnloading()
        {
            MyScreenManager.CloseAllScreensNowExcept(null);
            Static = null;
            Sandbox.Game.Screens.Helpers.MyLocalToolbar.Current = null;
        }
    }

    // The game's credits (MyPerGameSettings.Credits), a label a line: each department's header, its sub-departments' headers and
    // persons, then the notices' lines.
    public class MyGuiScreenGameCredits : MyGuiScreenBase
    {
        public MyGuiScreenGameCredits()
        {
            var lines = new List<string>();
            foreach (var department in MyPerGameSettings.Credits.Departments)
            {
                lines.Add(department.Header);
                foreach (var sub in department.SubDepartments)
                {
                    if (!string.IsNullOrEmpty(sub.Header))
                        lines.Add(sub.Header);
                    lines.AddRange(sub.Persons.Select(person => person.Name));
                }
            }
            foreach (var notice in MyPerGameSettings.Credits.CreditNotices)
                lines.AddRange(notice.CreditNoticeLines.Select(line => line.ToString()));
            foreach (var line in lines)
                Controls.Add(new MyGuiControlLabel(text: line));
        }

        public override string GetFriendlyName() => "MyGuiScreenGameCredits";
    }

    public static class MyDX9Gui
    {
        public static Type AudioStatistics { get; set; }
    }
}
