using System.Collections.Generic;
using VRage.Game.Entity;
using Sandbox.Graphics.GUI;
using VRage.Utils;
using Sandbox;
using Medieval.Constants;
using VRage.Input;
using VRageMath;
using Sandbox.Graphics;
using Medieval.GUI.MainMenu;

namespace Medieval.GUI.ContextMenu
{
    /// <summary>
    /// Represents a generic onscreen context menu.
    /// </summary>
    public class MyContextMenuScreen : MyGuiScreenBase
    {
        /// <summary>
        /// True while any context menu screen exists, not only when it has focus.
        /// </summary>
        public static bool IsContextMenuOpen { get { return MyScreenManager.GetFirstScreenOfType<MyContextMenuScreen>() != null; } }

        /// <summary>
        /// Currently open menus.
        /// </summary>
        protected List<MyContextMenu> m_menus = new List<MyContextMenu>();

        /// <summary>
        /// Spacing between menus.
        /// </summary>
        protected float m_menuSpacing;

        /// <inheritdoc/>
        public override string GetFriendlyName()
        {
            return "Context Menu";
        }


        /// <summary>
        /// Gets a context menu of the currently open screen by subtype ID.
        /// </summary>
        /// <param name="subtypeId">Sub-type ID.</param>
        /// <returns>The context menu matching the given sub-type ID.</returns>
        public static MyContextMenu GetContextMenu(string subtypeId)
        {
            // Looks only at the first context menu screen; returns null when none is open or no
            // menu matches.
            var screen = MyScreenManager.GetFirstScreenOfType<MyContextMenuScreen>();
            if (screen == null)
                return null;

            foreach (var menu in screen.m_menus)
            {
                if (menu.Definition.Id.SubtypeName == subtypeId)
                    return menu;
            }

            return null;
        }


        /// <summary>
        /// Opens a context menu screen with the specified context menu.
        /// </summary>
        /// <param name="owner">Context menu owner.</param>
        /// <param name="subtypeId">Sub-type ID of the context menu.</param>
        /// <param name="contextArguments">Arguments to pass to the context menu.</param>
        /// <returns>The new menu.</returns>
        public static MyContextMenu OpenMenu(MyEntity owner, string subtypeId, params object[] contextArguments)
        {
            // Only one context menu screen is kept: a focused one is closed before the new one
            // opens.
            if (MyScreenManager.LastScreenWithFocus is MyContextMenuScreen)
                CloseMenu();

            var menus = new List<MyContextMenu>();
            MyContextMenu menu = MyContextMenuFactory.CreateContextMenu(owner, subtypeId, contextArguments);
            // A null menu from the factory still opens an empty screen, which HandleInput then
            // closes on a later update; the method returns null.
            if (menu != null)
            {
                // Closing any one menu closes the whole screen, not just that menu.
                menu.OnClosing += MenuOnClosing;
                menus.Add(menu);
            }
            MyContextMenuScreen screen = new MyContextMenuScreen(menus);
            // A menu that cannot be closed removes the Use binding, so Use no longer closes the
            // screen.
            if (menu != null && menu.CanBeClosed == false) {
                screen.m_inputContext.UnregisterAction(MyInputActionConstants.Use);
            }
            MyGuiSandbox.AddScreen(screen);

            SetMousePosition();
            return menu;
        }


        /// <summary>
        /// Adds a menu to the currently open context menu.
        /// </summary>
        public static MyContextMenu AddMenu(MyEntity owner, string subtypeId, params object[] contextArguments)
        {
            // Adds only to a context menu screen that has focus; otherwise nothing is created and
            // null is returned.
            MyContextMenuScreen screen = MyScreenManager.LastScreenWithFocus as MyContextMenuScreen;
            if (screen == null)
                return null;

            var menu = MyContextMenuFactory.CreateContextMenu(owner, subtypeId, contextArguments);
            if (menu == null)
                return null;
            menu.OnClosing += MenuOnClosing;
            // One non-closable menu disables Use for the whole screen, and adding more menus never
            // registers it again.
            if (menu.CanBeClosed == false) {
                screen.m_inputContext.UnregisterAction(MyInputActionConstants.Use);
            }
            screen.Controls.Add(menu);
            screen.m_menus.Add(menu);

            // Re-centres all menus, so the earlier ones shift left to make room.
            screen.UpdateMenuPositions();
            return menu;
        }


        /// <summary>
        /// Opens a context menus screen with the specified context menus.
        /// </summary>
        /// <param name="owner">Context menus owner.</param>
        /// <param name="subtypeIds">Sub-type IDs of the menus.</param>
        /// <param name="spacing">Horzontal spacing between menus.</param>
        public static void OpenMenu(MyEntity owner, string[] subtypeIds, float spacing = 0.25f)
        {
            if (MyScreenManager.LastScreenWithFocus is MyContextMenuScreen)
                CloseMenu();

            // Checked after closing, so an empty list still closes the open menu but opens
            // nothing.
            if (subtypeIds == null || subtypeIds.Length == 0)
                return;

            var menus = new List<MyContextMenu>();
            bool canBeClosed = true;
            for (int i = 0; i < subtypeIds.Length; i++)
            {
                MyContextMenu menu = MyContextMenuFactory.CreateContextMenu(owner, subtypeIds[i]);
                if (menu != null)
                {
                    // If any menu cannot be closed, Use is unregistered for the whole screen.
                    canBeClosed &= menu.CanBeClosed;
                    menu.OnClosing += MenuOnClosing;
                    menus.Add(menu);
                }
            }
            MyContextMenuScreen screen = new MyContextMenuScreen(menus, spacing);
            if (canBeClosed == false) {
                screen.m_inputContext.UnregisterAction(MyInputActionConstants.Use);
            }
            MyGuiSandbox.AddScreen(screen);
            SetMousePosition();
        }

        /// <summary>
        /// Closes the first open <see cref="MyContextMenuScreen"/>.
        /// </summary>
        public static void CloseMenu()
        {
            MyContextMenuScreen contextMenuScreen = MyScreenManager.GetFirstScreenOfType<MyContextMenuScreen>();
            if (contextMenuScreen != null)
                contextMenuScreen.CloseScreen();
        }
        /// <summary>
        /// Called when a context menu is about to close.
        /// </summary>
        /// <param name="menu">The context menu that is about to close.</param>
        private static void MenuOnClosing(MyContextMenu menu)
        {
            // The closing menu is ignored; the first context menu screen is closed as a whole.
            MyContextMenuScreen contextMenuScreen = MyScreenManager.GetFirstScreenOfType<MyContextMenuScreen>();
            if (contextMenuScreen != null)
                contextMenuScreen.CloseScreen();
        }


        /// <summary>
        /// Sets the mouse position to the current screen's center.
        /// </summary>
        private static void SetMousePosition()
        {
            int sizeX = MyGuiManager.GetSafeFullscreenRectangle().Width;
            int sizeY = MyGuiManager.GetSafeFullscreenRectangle().Height;

            // Centres the cursor on the safe area, e.g. a 1920x1080 area gives (960, 540).
            MyInput.Static.SetMousePosition(sizeX / 2, sizeY / 2);
        }


        /// <summary>
        /// Creates a new instance of this screen.
        /// </summary>
        /// <param name="menus">Menus to open.</param>
        /// <param name="spacing">Horizontal spacing between menus.</param>
        protected MyContextMenuScreen(List<MyContextMenu> menus, float spacing = 0.25f)
            : base(new Vector2(0.5f, 0.5f), MyGuiConstants.SCREEN_BACKGROUND_FADE_BLANK_DARK_PROGRESS_SCREEN, new Vector2(1f, 1f),
                backgroundTransition: MySandboxGame.Config.UIBkOpacity, guiTransition: MySandboxGame.Config.UIOpacity)
        {
            // No background colour, so the game stays visible behind the menus.
            BackgroundColor = null;

            m_menuSpacing = spacing;
            foreach (MyContextMenu menu in menus)
            {
                Controls.Add(menu);
                m_menus.Add(menu);
            }

            UpdateMenuPositions();

            // Screens below stay drawn, and Esc is handled by the CloseScreen action rather than
            // the base screen.
            CanHideOthers = false;
            m_closeOnEsc = false;
        }

        /// <summary>
        /// Constructs a new instance with no initial menus.
        /// </summary>
        protected MyContextMenuScreen()
            : base(new Vector2(0.5f, 0.5f), MyGuiConstants.SCREEN_BACKGROUND_FADE_BLANK_DARK_PROGRESS_SCREEN, new Vector2(1f, 1f),
                backgroundTransition: MySandboxGame.Config.UIBkOpacity, guiTransition: MySandboxGame.Config.UIOpacity)
        {
            BackgroundColor = null;

            CanHideOthers = false;
            m_closeOnEsc = false;
        }


        /// <inheritdoc/>
        protected override void SetupInput()
        {
            base.SetupInput();

            // Use closes the menu, the close screen action closes the top controller
            m_inputContext.RegisterAction(MyInputActionConstants.Use, CloseMenu);
            m_inputContext.RegisterAction(MyStringHash.GetOrCompute("CloseScreen"), CloseTopController);
        }

        /// <inheritdoc/>
        public override void RecreateControls(bool constructor)
        {
        }


        /// <summary>
        /// Closes the controllers that close with ESC in every visible menu.
        /// Removes the menus that have no controllers left.
        /// </summary>
        private void Close()
        {
            // Leaves the menus alone while a textbox has focus, so typing is not interrupted.
            if (MyScreenManager.FocusedControl is MyGuiControlTextbox)
                return;

            // Iterates backwards because menus can be removed from m_menus during the loop.
            for (int i = m_menus.Count - 1; i >= 0; i--)
            {
                MyContextMenu menu = m_menus[i];
                if (!menu.IsVisible)
                    continue;

                // Closes all controllers that are supposed to close with ESC.
                while (menu.NumberOfControllers > 0 && menu.TopController.CloseOnEsc)
                    menu.PopController();

                // If no more controllers are present, remove the menu
                if (menu.NumberOfControllers == 0)
                {
                    Controls.Remove(menu, true);
                    m_menus.Remove(menu);
                }
            }
        }

        /// <summary>
        /// Pops at most one Esc-closable controller per visible menu, unlike Close which pops all
        /// of them; menus left with no controllers are removed.
        /// </summary>
        private void CloseTopController()
        {
            // Backwards so that removing a menu does not skip the next one.
            for (int i = m_menus.Count - 1; i >= 0; i--)
            {
                MyContextMenu menu = m_menus[i];

                if (!menu.IsVisible)
                    continue;

                if (menu.NumberOfControllers > 0 && menu.TopController.CloseOnEsc)
                    menu.PopController();

                if (menu.NumberOfControllers == 0)
                {
                    Controls.Remove(menu, true);
                    m_menus.Remove(menu);
                }
            }
        }

        /// <inheritdoc/>
        public override void HandleInput(bool receivedFocusInThisUpdate)
        {
            // Once every menu is gone the screen closes itself; the update in which it gains focus
            // is skipped so a screen that opened empty still shows for one frame.
            if (m_menus.Count == 0 && !receivedFocusInThisUpdate)
            {
                State = MyGuiScreenState.CLOSING;
                return;
            }

            base.HandleInput(receivedFocusInThisUpdate);
        }


        /// <summary>
        /// Updates the horizontal position of the menus.
        /// </summary>
        protected void UpdateMenuPositions()
        {
            // Centres the row on zero, e.g. 3 menus with spacing 0.25 sit at -0.25, 0 and 0.25.
            float offset = -(m_menus.Count - 1) / 2f * m_menuSpacing;
            for (int i = 0; i < m_menus.Count; i++)
            {
                var menu = m_menus[i];
                // Menus with their own position keep it but still take up a slot in the row.
                if (!menu.HasPositionOverride)
                    menu.PositionX = offset + i * m_menuSpacing;
            }
        }

        /// <inheritdoc/>
        protected override void OnShow()
        {
            CheckSuppressInput();
            base.OnShow();
        }

        /// <inheritdoc/>
        public override void LoadData()
        {
            CheckSuppressInput();
            base.LoadData();
        }

        /// <summary>
        /// Grabs the input focus unless the main menu screen has focus.
        /// </summary>
        private void CheckSuppressInput()
        {
            // Input is left to the main menu when that screen has focus.
            var mainScreen = MyScreenManager.GetScreenWithFocus() as MyMainMenuScreen;
            m_grabInputFocus = mainScreen == null;
        }
    }
}
