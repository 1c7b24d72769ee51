// Stand-in for the engine's VRage.Input: input state that a test can set (keys, mouse, analog values; the frame rolls it on; the characters new key presses type, and keys a control took), the game's input with its shortcut storage (defaults from the control definitions) raising bound actions (with a key's or button's analog value, 1 while pressed) through the input contexts, and control ids.
using System.Collections.Generic;
using VRage.Collections;
using VRage.Game.Input;
using VRage.Input.Devices.Joystick;
using VRage.Input.Devices.Keyboard;
using VRage.Input.Devices.Mouse;
using VRage.Input.Input;
using VRage.Utils;
using VRageMath;

namespace VRage.Input
{
    public class MyInput
    {
        public static MyInput Static = new MyInput();

        private readonly HashSet<MyKeys> m_keys = new HashSet<MyKeys>();
        private readonly HashSet<MyKeys> m_previousKeys = new HashSet<MyKeys>();
        private readonly HashSet<MyMouseButtons> m_mouseButtons = new HashSet<MyMouseButtons>();
        private readonly HashSet<MyMouseButtons> m_previousMouseButtons = new HashSet<MyMouseButtons>();
        private readonly Dictionary<MyInputValue, float> m_analog = new Dictionary<MyInputValue, float>();
        private int m_scrollWheel;
        private int m_previousScrollWheel;

        public Vector2 MousePosition;
        public Vector2 MouseAreaSize = new Vector2(1920, 1080);
        public float MouseSensitivity = 1f;
        public bool MouseXInversion;
        public bool MouseYInversion;
        public string JoystickInstanceName;
        public float JoystickSensitivity = 1f;
        public float JoystickExponent = 1f;
        public float JoystickDeadzone;
        public readonly List<string> JoystickNames = new List<string>();

        private readonly HashSet<MyKeys> m_takenKeys = new HashSet<MyKeys>();

        // The frames each key down was down before this one; held, a key repeats after 30 frames (half a second), then every 6.
        private readonly Dictionary<MyKeys, int> m_heldFrames = new Dictionary<MyKeys, int>();

        // The punctuation keys' characters, without and with Shift.
        private static readonly Dictionary<MyKeys, string> s_punctuation = new Dictionary<MyKeys, string>
        {
            [MyKeys.Space] = "  ", [MyKeys.OemPeriod] = ".>", [MyKeys.OemComma] = ",<", [MyKeys.OemMinus] = "-_", [MyKeys.OemQuestion] = "/?",
        };

        public void SetKey(MyKeys key, bool down)
        {
            if (down)
                m_keys.Add(key);
            else
                m_keys.Remove(key);
        }

        public void SetMouseButton(MyMouseButtons button, bool down)
        {
            if (down)
                m_mouseButtons.Add(button);
            else
                m_mouseButtons.Remove(button);
        }

        public void SetAnalogValue(MyInputValue input, float value) => m_analog[input] = value;

        public void SetMouseScrollWheelValue(int value) => m_scrollWheel = value;

        public void NextFrame()
        {
            foreach (var key in new List<MyKeys>(m_heldFrames.Keys))
                if (!m_keys.Contains(key))
                    m_heldFrames.Remove(key);
            foreach (var key in m_keys)
                m_heldFrames[key] = m_heldFrames.TryGetValue(key, out var frames) ? frames + 1 : 1;
            m_previousKeys.Clear();
            m_previousKeys.UnionWith(m_keys);
            m_previousMouseButtons.Clear();
            m_previousMouseButtons.UnionWith(m_mouseButtons);
            m_previousScrollWheel = m_scrollWheel;
            m_analog.Clear();
            m_takenKeys.Clear();
        }

        // The characters the keys newly pressed this frame type: letters (capitals with Shift), digits (their signs with Shift), punctuation.
        internal void GetTypedCharacters(List<char> characters)
        {
            characters.Clear();
            var shift = IsAnyShiftKeyDown();
            foreach (var key in m_keys)
            {
                if (m_previousKeys.Contains(key))
                    continue;
                var name = key.ToString();
                if (name.Length == 1)
                    characters.Add(shift ? name[0] : char.ToLowerInvariant(name[0]));
                else if (name.Length == 2 && name[0] == 'D')
                    characters.Add(shift ? ")!@#$%^&*("[name[1] - '0'] : name[1]);
                else if (s_punctuation.TryGetValue(key, out var typed))
                    characters.Add(typed[shift ? 1 : 0]);
            }
        }

        // A key a control took this frame (Enter in a text box) raises no action through the input contexts.
        internal void TakeKey(MyKeys key) => m_takenKeys.Add(key);

        public bool IsKeyPressed(MyKeys key) => m_keys.Contains(key);

        public bool IsKeyDown(MyKeys key) => m_keys.Contains(key);

        public bool IsNewKeyPressed(MyKeys key) => m_keys.Contains(key) && !m_previousKeys.Contains(key);

        public bool IsAnyShiftKeyDown() => IsKeyDown(MyKeys.Shift) || IsKeyDown(MyKeys.LeftShift) || IsKeyDown(MyKeys.RightShift);

        public bool IsAnyCtrlKeyDown() => IsKeyDown(MyKeys.Control) || IsKeyDown(MyKeys.LeftControl) || IsKeyDown(MyKeys.RightControl);

        public bool IsAnyAltKeyDown() => IsKeyDown(MyKeys.Alt) || IsKeyDown(MyKeys.LeftAlt) || IsKeyDown(MyKeys.RightAlt);

        public bool IsMouseDown(MyMouseButtons button) => m_mouseButtons.Contains(button);

        // Whether the shortcut's key or button (with its modifiers) is down now and was down the frame before; None for an empty shortcut.
        public MyInputStateFlags GetShortcutState(MyShortcut shortcut)
        {
            bool now, before;
            if (shortcut.Input.Source == MyInputSource.Keyboard)
            {
                if (m_takenKeys.Contains((MyKeys)shortcut.Input.KeyCode))
                    return MyInputStateFlags.None;
                now = m_keys.Contains((MyKeys)shortcut.Input.KeyCode);
                before = m_previousKeys.Contains((MyKeys)shortcut.Input.KeyCode);
            }
            else if (shortcut.Input.Source == MyInputSource.Mouse)
            {
                now = m_mouseButtons.Contains((MyMouseButtons)shortcut.Input.KeyCode);
                before = m_previousMouseButtons.Contains((MyMouseButtons)shortcut.Input.KeyCode);
            }
            else
                return MyInputStateFlags.None;
            var modifiers = shortcut.Control == IsAnyCtrlKeyDown() && shortcut.Shift == IsAnyShiftKeyDown() && shortcut.Alt == IsAnyAltKeyDown()
                // A key alone's shortcut takes the key pressed with modifiers that no shortcut of the key with them takes.
                || !shortcut.Control && !shortcut.Shift && !shortcut.Alt && now
                && MyGameInput.Static.Shortcuts.GetShortcutActions(new MyShortcut { Input = shortcut.Input, Control = IsAnyCtrlKeyDown(), Shift = IsAnyShiftKeyDown(), Alt = IsAnyAltKeyDown() }).Count == 0;
            var flags = ((now && modifiers) ? MyInputStateFlags.Pressed : MyInputStateFlags.Released) | (before ? MyInputStateFlags.WasPressed : MyInputStateFlags.WasReleased);
            // A key's new press, and its repeat while held, is a press or its first repeat, which allows a block's free rotation.
            if ((flags & MyInputStateFlags.Pressed) != 0 && shortcut.Input.Source == MyInputSource.Keyboard && IsPressOrRepeat((MyKeys)shortcut.Input.KeyCode))
                flags |= MyInputStateFlags.FirstRepeat | MyInputStateFlags.AllowFreeRotation;
            return flags;
        }

        private bool IsPressOrRepeat(MyKeys key) => !m_heldFrames.TryGetValue(key, out var frames) || frames >= 30 && (frames - 30) % 6 == 0;

        public bool IsKeyValid(MyKeys key) => key != MyKeys.None;

        public bool IsMouseButtonValid(MyMouseButtons button) => button != MyMouseButtons.None;

        public bool IsJoystickButtonValid(MyJoystickButtons button) => button != MyJoystickButtons.None;

        public void GetKeysDown(List<MyKeys> keys)
        {
            keys.Clear();
            keys.AddRange(m_keys);
        }

        public void GetMouseButtonsPressed(List<MyMouseButtons> buttons)
        {
            buttons.Clear();
            buttons.AddRange(m_mouseButtons);
        }

        public void GetMouseAxesChanged(List<MyMouseAxes> axes)
        {
            axes.Clear();
            foreach (var value in m_analog)
                if (value.Key.Source == MyInputSource.MouseAxis && value.Value != 0)
                    axes.Add((MyMouseAxes)value.Key.KeyCode);
        }

        public void GetJoystickButtonsPressed(List<MyJoystickButtons> buttons) => buttons.Clear();

        public void GetJoystickAxesChanged(List<MyJoystickAxes> axes)
        {
            axes.Clear();
            foreach (var value in m_analog)
                if (value.Key.Source == MyInputSource.JoystickAxis && value.Value != 0)
                    axes.Add((MyJoystickAxes)value.Key.KeyCode);
        }

        public float GetInputAnalogValue(MyInputValue input) => m_analog.TryGetValue(input, out var value) ? value : 0f;

        public Vector2 GetMousePosition() => MousePosition;

        public void SetMousePosition(int x, int y) => MousePosition = new Vector2(x, y);

        public Vector2 GetMouseAreaSize() => MouseAreaSize;

        public int MouseScrollWheelValue() => m_scrollWheel;

        public int PreviousMouseScrollWheelValue() => m_previousScrollWheel;

        public int DeltaMouseScrollWheelValue() => m_scrollWheel - m_previousScrollWheel;

        public float GetMouseSensitivity() => MouseSensitivity;

        public bool GetMouseXInversion() => MouseXInversion;

        public bool GetMouseYInversion() => MouseYInversion;

        public float GetJoystickSensitivity() => JoystickSensitivity;

        public float GetJoystickExponent() => JoystickExponent;

        public float GetJoystickDeadzone() => JoystickDeadzone;

        public List<string> EnumerateJoystickNames() => JoystickNames;
    }

    public class MyShortcutStorage
    {
        public class ShortcutMapping
        {
            public MyShortcut First;
            public MyShortcut Second;
        }

        // A saved binding: the action's name and its shortcuts.
        public class SavedBinding
        {
            public string Action;
            public MyShortcut First;
            public MyShortcut Second;
        }

        private static readonly System.Xml.Serialization.XmlSerializer Serializer = new System.Xml.Serialization.XmlSerializer(typeof(List<SavedBinding>));

        private readonly Dictionary<MyStringHash, ShortcutMapping> m_actions = new Dictionary<MyStringHash, ShortcutMapping>(MyStringHash.Comparer);

        // The saved bindings' file in the user data folder.
        private static string FilePath => System.IO.Path.Combine(VRage.FileSystem.MyFileSystem.UserDataPath, "Bindings.xml");

        public DictionaryReader<MyStringHash, ShortcutMapping> ActionsToShortcuts => m_actions;

        public void AssignShortcut(MyStringHash action, MyShortcut shortcut, int slot)
        {
            if (!m_actions.TryGetValue(action, out var mapping))
                m_actions[action] = mapping = new ShortcutMapping();
            if (slot == 0)
                mapping.First = shortcut;
            else
                mapping.Second = shortcut;
        }

        public HashSet<MyStringHash> GetShortcutActions(MyShortcut shortcut)
        {
            var actions = new HashSet<MyStringHash>(MyStringHash.Comparer);
            foreach (var pair in m_actions)
                if (pair.Value.First == shortcut || pair.Value.Second == shortcut)
                    actions.Add(pair.Key);
            return actions;
        }

        public void CopyFrom(MyShortcutStorage other)
        {
            m_actions.Clear();
            foreach (var pair in other.m_actions)
                m_actions[pair.Key] = new ShortcutMapping { First = pair.Value.First, Second = pair.Value.Second };
        }

        public void ClearData() => m_actions.Clear();

        // The default shortcut of each control definition, in its first slot (an empty one where it has none).
        public void LoadDefaultControls()
        {
            m_actions.Clear();
            foreach (var control in VRage.Game.MyDefinitionManager.GetOfType<VRage.Game.Definitions.Input.MyControlDefinition>())
                AssignShortcut(control.ActionId, control.DefaultShortcut, 0);
        }

        public void Save()
        {
            var bindings = new List<SavedBinding>();
            foreach (var pair in m_actions)
                bindings.Add(new SavedBinding { Action = pair.Key.String, First = pair.Value.First, Second = pair.Value.Second });
            using (var stream = System.IO.File.Create(FilePath))
                Serializer.Serialize(stream, bindings);
        }

        // The saved bindings (if any were saved) over those there are.
        public void Load()
        {
            if (!System.IO.File.Exists(FilePath))
                return;
            using (var stream = System.IO.File.OpenRead(FilePath))
                foreach (var binding in (List<SavedBinding>)Serializer.Deserialize(stream))
                    m_actions[MyStringHash.GetOrCompute(binding.Action)] = new ShortcutMapping { First = binding.First, Second = binding.Second };
        }
    }

    public class MyGameInput
    {
        public static MyGameInput Static = new MyGameInput();

        public readonly MyShortcutStorage Shortcuts = new MyShortcutStorage();

        public readonly MyInputFocusManager FocusManager = new MyInputFocusManager();

        // Each bound action whose shortcut is held or was just let go is raised through the focus manager with the state of its shortcut and its analog value (a key's or button's: 1 while pressed, 0 let go);
        // the actions of one shortcut go together, so the topmost context that takes one of them takes the key (Escape closes a screen, not also opening the menu below).
        public void HandleInput(MyInput input)
        {
            var pressed = new Dictionary<MyShortcut, List<MyStringHash>>();
            foreach (var pair in Shortcuts.ActionsToShortcuts)
            {
                var shortcut = pair.Value.First;
                var flags = input.GetShortcutState(shortcut);
                if ((flags & (MyInputStateFlags.Pressed | MyInputStateFlags.WasPressed)) == 0)
                    flags = input.GetShortcutState(shortcut = pair.Value.Second);
                if ((flags & (MyInputStateFlags.Pressed | MyInputStateFlags.WasPressed)) == 0)
                    continue;
                if (!pressed.TryGetValue(shortcut, out var actions))
                    pressed[shortcut] = actions = new List<MyStringHash>();
                actions.Add(pair.Key);
            }
            foreach (var pair in pressed)
            {
                var flags = input.GetShortcutState(pair.Key);
                FocusManager.Raise(pair.Value, flags, (flags & MyInputStateFlags.Pressed) != 0 ? 1f : 0f);
            }
        }
    }

    public static class MyControlsGeneral
    {
        public static readonly MyStringId PRIMARY_TOOL_ACTION = MyStringId.GetOrCompute("ToolPrimary");
        public static readonly MyStringId SECONDARY_TOOL_ACTION = MyStringId.GetOrCompute("ToolSecondary");
        public static readonly MyStringHash CUBE_ROTATE_VERTICAL_POSITIVE = MyStringHash.GetOrCompute("CubeRotateVerticalPositive");
        public static readonly MyStringHash CUBE_ROTATE_VERTICAL_NEGATIVE = MyStringHash.GetOrCompute("CubeRotateVerticalNegative");
        public static readonly MyStringHash CUBE_ROTATE_HORISONTAL_POSITIVE = MyStringHash.GetOrCompute("CubeRotateHorisontalPositive");
        public static readonly MyStringHash CUBE_ROTATE_HORISONTAL_NEGATIVE = MyStringHash.GetOrCompute("CubeRotateHorisontalNegative");
        public static readonly MyStringHash CUBE_ROTATE_ROLL_POSITIVE = MyStringHash.GetOrCompute("CubeRotateRollPositive");
        public static readonly MyStringHash CUBE_ROTATE_ROLL_NEGATIVE = MyStringHash.GetOrCompute("CubeRotateRollNegative");
    }
}
