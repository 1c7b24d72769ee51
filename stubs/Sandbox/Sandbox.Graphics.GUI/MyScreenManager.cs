// Stand-in for the engine's Sandbox.Graphics.GUI: the screen stack (add (its data loaded), remove, close (all from the top), focus, first screen of a type; the focused screen's input handled (input it closed on going no further), the mouse buttons' state kept for the next frame, and the visible screens drawn each frame) and the sandbox's front door to it.
using System;
using System.Collections.Generic;
using System.Linq;
using VRage.Input.Devices.Mouse;

namespace Sandbox.Graphics.GUI
{
    public static class MyScreenManager
    {
        private static readonly List<MyGuiScreenBase> m_screens = new List<MyGuiScreenBase>();
        private static MyGuiScreenBase m_lastFocus;
        private static MyGuiScreenBase m_inputFocus;

        public static IReadOnlyList<MyGuiScreenBase> Screens => m_screens;

        public static MyGuiScreenBase LastScreenWithFocus => m_lastFocus;

        public static MyGuiControlBase FocusedControl => GetScreenWithFocus()?.FocusedControl;

        public static event Action FocusedScreenChanged;

        public static void AddScreen(MyGuiScreenBase screen)
        {
            if (screen == null || m_screens.Contains(screen))
                return;
            m_screens.Add(screen);
            screen.LoadData();
            screen.OnAddedToManager();
            UpdateFocus();
        }

        public static void AddScreenNow(MyGuiScreenBase screen) => AddScreen(screen);

        public static void RemoveScreen(MyGuiScreenBase screen)
        {
            if (!m_screens.Remove(screen))
                return;
            if (screen.State != MyGuiScreenState.CLOSING && screen.State != MyGuiScreenState.CLOSED)
                screen.CloseScreen();
            // A text box focused on it stops taking the keys.
            (screen.FocusedControl as MyGuiControlTextbox)?.InputContext.Pop();
            screen.UnloadContent();
            UpdateFocus();
        }

        public static void CloseAllScreensNowExcept(MyGuiScreenBase except)
        {
            foreach (var screen in m_screens.AsEnumerable().Reverse().ToArray())
                if (screen != except)
                    screen.CloseScreen();
        }

        public static void RemoveAllScreensExcept(MyGuiScreenBase except) => CloseAllScreensNowExcept(except);

        public static T GetFirstScreenOfType<T>() where T : MyGuiScreenBase => m_screens.OfType<T>().FirstOrDefault();

        public static MyGuiScreenBase GetScreenWithFocus()
        {
            for (int i = m_screens.Count - 1; i >= 0; i--)
                if (m_screens[i].CanHaveFocus && m_screens[i].State != MyGuiScreenState.HIDDEN)
                    return m_screens[i];
            return null;
        }

        public static bool IsScreenOnTop(MyGuiScreenBase screen) => m_screens.Count > 0 && m_screens[m_screens.Count - 1] == screen;

        public static void ClearLastScreenWithFocus() => m_lastFocus = null;

        public static void Update()
        {
            var focus = GetScreenWithFocus();
            foreach (var screen in m_screens.ToArray())
                screen.Update(screen == focus);
        }

        // The focused screen handles the input first, then the keys pressed raise their actions through the input contexts.
        public static void HandleInput()
        {
            var focus = GetScreenWithFocus();
            if (focus != null)
            {
                var received = focus != m_inputFocus;
                m_inputFocus = focus;
                focus.HandleInput(received);
            }
            // A screen that closed on its input (a click on its button) took that input: the game's contexts don't get it as well.
            if (focus?.State != MyGuiScreenState.CLOSED)
                VRage.Input.MyGameInput.Static.HandleInput(VRage.Input.MyInput.Static);
            m_leftWasDown = VRage.Input.MyInput.Static.IsMouseDown(MyMouseButtons.Left);
            m_rightWasDown = VRage.Input.MyInput.Static.IsMouseDown(MyMouseButtons.Right);
        }

        private static bool m_leftWasDown;
        private static bool m_rightWasDown;

        // Whether the mouse button was down when the input was last handled (the frame before), from which controls tell its presses and releases.
        internal static bool WasMouseDown(MyMouseButtons button) => button == MyMouseButtons.Left ? m_leftWasDown : button == MyMouseButtons.Right && m_rightWasDown;

        // Visible screens draw (plainly: nothing is rendered), bottom up; screens below the focused one only if they draw without focus.
        public static void Draw()
        {
            var focus = GetScreenWithFocus();
            var screens = m_screens.ToArray();
            var focusIndex = Array.IndexOf(screens, focus);
            for (int i = 0; i < screens.Length; i++)
                if (screens[i].State != MyGuiScreenState.HIDDEN && screens[i].State != MyGuiScreenState.CLOSED && (i >= focusIndex || screens[i].DrawEvenWithoutFocus))
                    screens[i].Draw();
        }

        private static void UpdateFocus()
        {
            var focus = GetScreenWithFocus();
            if (focus == m_lastFocus)
                return;
            m_lastFocus = focus;
            FocusedScreenChanged?.Invoke();
        }
    }

    public enum UrlOpenMode
    {
        SteamOrExternal,
        SteamOrExternalWithConfirm,
        ExternalBrowser,
    }

    public static class MyGuiSandbox
    {
        public static void AddScreen(MyGuiScreenBase screen) => MyScreenManager.AddScreen(screen);

        public static void RemoveScreen(MyGuiScreenBase screen) => MyScreenManager.RemoveScreen(screen);

        public static T CreateScreen<T>(params object[] args) where T : MyGuiScreenBase => (T)Activator.CreateInstance(typeof(T), args);

        public static void OpenUrl(string url, UrlOpenMode openMode) { }

        public static void OpenUrlWithFallback(string url, string urlFriendlyName, bool useWhitelist = false) { }

        public static void LoadContent() { }
    }
}
