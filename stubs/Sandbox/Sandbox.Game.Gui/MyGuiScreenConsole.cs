// Stand-in for the engine's Sandbox.Game.Gui: the host's developer keys: the console key (tilde) opens the console screen, whose text box runs its line on Enter and shows the answer; the debug key (F4) opens the list of the game's [MyDebugScreen] screens, each opened by its button.
using System.Linq;
using Sandbox.Graphics.GUI;
using VRage.DevConsole;
using VRage.Input;
using VRage.Input.Devices.Keyboard;
using VRageMath;

namespace Sandbox.Game.Gui
{
    public static class MyDeveloperKeys
    {
        public const MyKeys ConsoleKey = MyKeys.OemTilde;
        public const MyKeys DebugScreensKey = MyKeys.F4;

        // Each key opens its screen, or closes it when it is open.
        internal static void HandleInput()
        {
            if (MyInput.Static.IsNewKeyPressed(ConsoleKey))
                Toggle<MyGuiScreenConsole>();
            else if (MyInput.Static.IsNewKeyPressed(DebugScreensKey))
                Toggle<MyGuiScreenDebugScreens>();
        }

        private static void Toggle<T>() where T : MyGuiScreenBase, new()
        {
            var open = MyScreenManager.GetFirstScreenOfType<T>();
            if (open != null)
                open.CloseScreen();
            else
                MyScreenManager.AddScreen(new T());
        }
    }

    public class MyGuiScreenConsole : MyGuiScreenBase
    {
        public MyGuiScreenConsole()
            : base(new Vector2(0.5f, 0.25f), null, new Vector2(1f, 0.5f))
        {
            CanHideOthers = false;
            Input = new MyGuiControlTextbox(new Vector2(0f, 0.2f));
            Answer = new MyGuiControlLabel(new Vector2(0f, 0.1f));
            Controls.Add(Answer);
            Controls.Add(Input);
            FocusedControl = Input;
        }

        public MyGuiControlTextbox Input { get; }
        public MyGuiControlLabel Answer { get; }

        public override string GetFriendlyName() => "MyGuiScreenConsole";

        // Typed keys are the console's, not the game's.
        protected override void SetupInput()
        {
            base.SetupInput();
            m_inputContext.ConsumesAllInput = true;
        }

        public override void HandleInput(bool receivedFocusInThisUpdate)
        {
            base.HandleInput(receivedFocusInThisUpdate);
            if (!MyInput.Static.IsNewKeyPressed(MyKeys.Enter) || Input.Text.Length == 0)
                return;
            Answer.Text = MyConsole.TryExecute(Input.Text, out var result) ? result.ToString() : "Unknown command: " + Input.Text;
            Input.Text = string.Empty;
        }
    }

    public class MyGuiScreenDebugScreens : MyGuiScreenBase
    {
        public MyGuiScreenDebugScreens()
            : base(new Vector2(0.15f, 0.5f), null, new Vector2(0.3f, 1f))
        {
            CanHideOthers = false;
            var position = new Vector2(0f, -0.45f);
            foreach (var screen in MyDebugScreens.FindScreens(MySandboxGame.Static.GetType().Assembly).OrderBy(s => s.Attribute.Group).ThenBy(s => s.Attribute.Name))
            {
                var type = screen.Type;
                Controls.Add(new MyGuiControlButton(position, new Vector2(0.28f, 0.04f), text: screen.Attribute.Group + " / " + screen.Attribute.Name,
                    onButtonClick: _ => MyScreenManager.AddScreen((MyGuiScreenBase)System.Activator.CreateInstance(type))));
                position.Y += 0.05f;
            }
        }

        public override string GetFriendlyName() => "MyGuiScreenDebugScreens";
    }
}
