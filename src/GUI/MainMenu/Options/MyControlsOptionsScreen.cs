/*
 * Holds the mouse and controller options as a value struct and edits them on a screen of sliders,
 * two checkboxes and a controller combobox. CurrentSettings reads each control once it exists and
 * falls back to MySandboxGame.Config before that, and RecreateControls takes its starting values
 * from it. No change handlers are attached here, so edits have no effect until SaveData copies the
 * snapshot into the config and saves it. The combobox is the one control seeded from
 * MyInput.Static instead of from the snapshot.
 */
using Medieval.GameSystems;
using Sandbox;
using Sandbox.Game.GUI;
using Sandbox.Game.Screens;
using Sandbox.Graphics.GUI;
using System;
using System.Text;
using VRage;
using VRage.Input;
using VRageMath;

namespace Medieval.GUI.MainMenu.Options
{
    /// <summary>
    /// Snapshot of every control option; Equals checks all seven fields in order and returns false
    /// at the first difference.
    /// </summary>
    public struct MyControlsOptionsData : IEquatable<MyControlsOptionsData>
    {
        public float MouseSensitivity; 
        public bool InvertMouseX; 
        public bool InvertMouseY; 

        /// <summary>
        /// Null stands for the Disabled entry of the combobox.
        /// </summary>
        public string SelectedController; 
        public float ControllerSensitivity; 
        public float ControllerPrecision; 
        public float ControllerDeadzone; 

        public bool Equals(MyControlsOptionsData other)
        {
            if (this.MouseSensitivity != other.MouseSensitivity)
                return false;
            if (this.InvertMouseX != other.InvertMouseX)
                return false;
            if (this.InvertMouseY != other.InvertMouseY)
                return false;
            // String != compares contents, and two null names count as equal.
            if (this.SelectedController != other.SelectedController)
                return false;
            if (this.ControllerSensitivity != other.ControllerSensitivity)
                return false;
            if (this.ControllerPrecision != other.ControllerPrecision)
                return false;
            if (this.ControllerDeadzone != other.ControllerDeadzone)
                return false;

            return true;
        }
    }

    public class MyControlsOptionsScreen : MyOptionsScreenBase<MyControlsOptionsData>
    {
        private MyGuiControlSlider m_mouseSensitivitySlider;
        private MyGuiControlCheckbox m_invertMouseXCheckbox;
        private MyGuiControlCheckbox m_invertMouseYCheckbox;
        private MyGuiControlCombobox m_selectedControllerCombobox;
        private MyGuiControlSlider m_controllerSensitivitySlider;
        private MyGuiControlSlider m_controllerPrecisionSlider;
        private MyGuiControlSlider m_controllerDeadzoneSlider;

        /// <summary>
        /// Each field comes from its control when that control exists and from the config
        /// otherwise. The first RecreateControls therefore starts from the config, and later calls
        /// carry edits over from the old controls.
        /// </summary>
        protected override MyControlsOptionsData CurrentSettings
        {
            get
            {
                MyControlsOptionsData settings = new MyControlsOptionsData();

                if (m_mouseSensitivitySlider != null)
                    settings.MouseSensitivity = m_mouseSensitivitySlider.Value;
                else
                    settings.MouseSensitivity = MySandboxGame.Config.ControlsMouseSensitivity;

                if (m_invertMouseXCheckbox != null)
                    settings.InvertMouseX = m_invertMouseXCheckbox.IsChecked;
                else
                    settings.InvertMouseX = MySandboxGame.Config.ControlsMouseInvertX;

                if (m_invertMouseYCheckbox != null)
                    settings.InvertMouseY = m_invertMouseYCheckbox.IsChecked;
                else
                    settings.InvertMouseY = MySandboxGame.Config.ControlsMouseInvertY;

                if (m_selectedControllerCombobox != null)
                    settings.SelectedController = m_selectedControllerCombobox.GetSelectedKey() == 0 ? null : m_selectedControllerCombobox.GetSelectedValue()?.ToString();
                else
                    settings.SelectedController = MySandboxGame.Config.ControlsJoystickName;

                if (m_controllerSensitivitySlider != null)
                    settings.ControllerSensitivity = m_controllerSensitivitySlider.Value;
                else
                    settings.ControllerSensitivity = MySandboxGame.Config.ControlsJoystickSensitivity;

                if (m_controllerPrecisionSlider != null)
                    settings.ControllerPrecision = m_controllerPrecisionSlider.Value;
                else
                    settings.ControllerPrecision = MySandboxGame.Config.ControlsJoystickExponent;

                if (m_controllerDeadzoneSlider != null)
                    settings.ControllerDeadzone = m_controllerDeadzoneSlider.Value;
                else
                    settings.ControllerDeadzone = MySandboxGame.Config.ControlsJoystickDeadzone;

                return settings;
            }
        }

        public override string GetFriendlyName()
        {
            return "Controls Options";
        }

        public MyControlsOptionsScreen()
            : base(MyCommonTexts.ScreenCaptionControls, new Vector2(1000, 600) / MyGuiConstants.GUI_OPTIMAL_SIZE, 0.3f)
        {
            RecreateControls(true);
        }

        public override void RecreateControls(bool constructor)
        {
            base.RecreateControls(constructor);

            var settings = CurrentSettings;

            // Mouse sensitivity ranges from 0.1 to 3 and is shown through the "{0}" format; its
            // default is the value the screen opened with.
            m_mouseSensitivitySlider = CreateSlider(MyCommonTexts.MouseSensitivity, MyCommonTexts.MouseSensitivity_Tooltip, "{0}");
            m_mouseSensitivitySlider.MinValue = 0.1f;
            m_mouseSensitivitySlider.MaxValue = 3.0f;
            m_mouseSensitivitySlider.DefaultValue = settings.MouseSensitivity;
            m_mouseSensitivitySlider.Value = settings.MouseSensitivity;
            this.FocusedControl = m_mouseSensitivitySlider;

            m_invertMouseXCheckbox = CreateCheckbox(MyCommonTexts.InvertMouseX, MyCommonTexts.InvertMouseX_Tooltip);
            m_invertMouseXCheckbox.IsChecked = settings.InvertMouseX;

            m_invertMouseYCheckbox = CreateCheckbox(MyCommonTexts.InvertMouseY, MyCommonTexts.InvertMouseY_Tooltip);
            m_invertMouseYCheckbox.IsChecked = settings.InvertMouseY;

            CreateVerticalPadding();

            m_selectedControllerCombobox = CreateCombobox(MyCommonTexts.Joystick, MyCommonTexts.Joystick_Tooltip);
            // Keys are assigned in insertion order from 0, so each item's key equals its index,
            // which lets SelectItemByIndex use count directly.
            int count = 0;
            m_selectedControllerCombobox.AddItem(count++, MyTexts.Get(MyCommonTexts.Disabled));
            // Disabled is selected first and stays selected unless a listed joystick name matches.
            m_selectedControllerCombobox.SelectItemByIndex(0);

            foreach (var name in MyInput.Static.EnumerateJoystickNames())
            {
                m_selectedControllerCombobox.AddItem(count, new StringBuilder(name));
                // Selection follows MyInput.Static.JoystickInstanceName rather than
                // settings.SelectedController, so a rebuild drops an unsaved combobox choice; if
                // two joysticks share the matching name, the later one wins.
                if (MyInput.Static.JoystickInstanceName == name)
                    m_selectedControllerCombobox.SelectItemByIndex(count);
                count++;
            }

            // Controller sensitivity ranges from 0.1 to 6, twice the mouse maximum.
            m_controllerSensitivitySlider = CreateSlider(MyCommonTexts.JoystickSensitivity, MyCommonTexts.JoystickSensitivity_Tooltip, "{0}");
            m_controllerSensitivitySlider.MinValue = 0.1f;
            m_controllerSensitivitySlider.MaxValue = 6.0f;
            m_controllerSensitivitySlider.DefaultValue = settings.ControllerSensitivity;
            m_controllerSensitivitySlider.Value = settings.ControllerSensitivity;

            m_controllerPrecisionSlider = CreateSlider(MyCommonTexts.JoystickExponent, MyCommonTexts.JoystickExponent_Tooltip, "{0}");
            // Precision spans 1 to 8 and is stored as ControlsJoystickExponent in SaveData.
            m_controllerPrecisionSlider.MinValue = 1;
            m_controllerPrecisionSlider.MaxValue = 8;
            m_controllerPrecisionSlider.DefaultValue = settings.ControllerPrecision;
            m_controllerPrecisionSlider.Value = settings.ControllerPrecision;

            m_controllerDeadzoneSlider = CreateSlider(MyCommonTexts.JoystickDeadzone, MyCommonTexts.JoystickDeadzone_Tooltip, "{0}");
            // Deadzone spans 0 to 0.5.
            m_controllerDeadzoneSlider.MinValue = 0;
            m_controllerDeadzoneSlider.MaxValue = 0.5f;
            m_controllerDeadzoneSlider.DefaultValue = settings.ControllerDeadzone;
            m_controllerDeadzoneSlider.Value = settings.ControllerDeadzone;
        }

        protected override bool SaveData()
        {
            var settings = CurrentSettings;
            
            MySandboxGame.Config.ControlsMouseSensitivity = settings.MouseSensitivity;
            MySandboxGame.Config.ControlsMouseInvertX = settings.InvertMouseX;
            MySandboxGame.Config.ControlsMouseInvertY = settings.InvertMouseY;

            // A Disabled selection writes null here.
            MySandboxGame.Config.ControlsJoystickName = settings.SelectedController;
            MySandboxGame.Config.ControlsJoystickSensitivity = settings.ControllerSensitivity;
            MySandboxGame.Config.ControlsJoystickExponent = settings.ControllerPrecision;
            MySandboxGame.Config.ControlsJoystickDeadzone = settings.ControllerDeadzone;

            // Only the config is written; it is saved before base.SaveData, whose result is
            // returned.
            MySandboxGame.Config.Save();

            return base.SaveData();
        }
    }
}
