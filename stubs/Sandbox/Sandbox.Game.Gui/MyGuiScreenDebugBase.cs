// Stand-in for the engine's Sandbox.Game.Gui: debug screens, found by [MyDebugScreen] in the game assembly, with helpers that add bound checkboxes, sliders, labels and buttons.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Sandbox.Graphics.GUI;
using VRage.Utils;
using VRageMath;

namespace Sandbox.Game.Gui
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class MyDebugScreenAttribute : Attribute
    {
        public readonly string Group;
        public readonly string Name;

        public MyDebugScreenAttribute(string group, string name)
        {
            Group = group;
            Name = name;
        }
    }

    public static class MyDebugScreens
    {
        public static List<(MyDebugScreenAttribute Attribute, Type Type)> FindScreens(Assembly assembly) =>
            assembly.GetTypes()
                .Where(t => typeof(MyGuiScreenBase).IsAssignableFrom(t) && !t.IsAbstract)
                .Select(t => (Attribute: t.GetCustomAttribute<MyDebugScreenAttribute>(), Type: t))
                .Where(p => p.Attribute != null)
                .ToList();
    }

    public abstract class MyGuiScreenDebugBase : MyGuiScreenBase
    {
        protected Vector2 m_currentPosition;
        protected float m_maxWidth;

        protected MyGuiScreenDebugBase(Vector4? backgroundColor = null, bool isTopMostScreen = false)
            : this(new Vector2(0.98f, 0.5f), new Vector2(0.32f, 1f), backgroundColor, isTopMostScreen)
        {
        }

        protected MyGuiScreenDebugBase(Vector2 position, Vector2? size, Vector4? backgroundColor, bool isTopMostScreen)
            : base(position, backgroundColor, size ?? new Vector2(0.32f, 1f), isTopMostScreen)
        {
            m_drawEvenWithoutFocus = true;
            CanHideOthers = false;
        }

        public float Spacing { get; set; }

        public override string GetFriendlyName() => GetType().Name;

        private T Place<T>(T control) where T : MyGuiControlBase
        {
            control.Position = m_currentPosition;
            control.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP;
            Controls.Add(control);
            m_currentPosition.Y += control.Size.Y + Spacing;
            return control;
        }

        protected void AddShareFocusHint() { }

        /// <summary>
        /// The captionOffset argument is ignored here, so the caption goes at the running position
        /// like any other control; the game's debug screen shifts the caption by that offset.
        /// </summary>
        protected MyGuiControlLabel AddCaption(string text, Vector4? captionTextColor = null, Vector2? captionOffset = null, float captionScale = 1f) =>
            Place(new MyGuiControlLabel(text: text, colorMask: captionTextColor, textScale: captionScale, size: new Vector2(0.3f, 0.04f)));

        /// <summary>
        /// The controlGroup argument is ignored in this stub, so the label is never added to that
        /// list; the game's debug screen also adds the new label to a given group.
        /// </summary>
        protected MyGuiControlLabel AddLabel(string text, Vector4 color, float scale = 1f, List<MyGuiControlBase> controlGroup = null) =>
            Place(new MyGuiControlLabel(text: text, colorMask: color, textScale: scale, size: new Vector2(0.3f, 0.03f)));

        protected MyGuiControlCheckbox AddCheckBox(string text, bool checkedState, Action<MyGuiControlCheckbox> checkBoxChange, bool isEnabled = true)
        {
            var box = Place(new MyGuiControlCheckbox(isChecked: checkedState) { Size = new Vector2(0.3f, 0.03f), Enabled = isEnabled });
            box.SetToolTip(text);
            if (checkBoxChange != null)
                box.IsCheckedChanged += checkBoxChange;
            return box;
        }

        protected MyGuiControlCheckbox AddCheckBox(string text, Func<bool> getter, Action<bool> setter, bool isEnabled = true) =>
            AddCheckBox(text, getter != null && getter(), setter == null ? null : new Action<MyGuiControlCheckbox>(c => setter(c.IsChecked)), isEnabled);

        protected MyGuiControlCheckbox AddCheckBox(string text, object instance, MemberInfo memberInfo, bool isEnabled = true)
        {
            bool value = false;
            if (memberInfo is PropertyInfo property)
                value = (bool)property.GetValue(instance);
            else if (memberInfo is FieldInfo field)
                value = (bool)field.GetValue(instance);
            return AddCheckBox(text, value, c =>
            {
                if (memberInfo is PropertyInfo p)
                    p.SetValue(instance, c.IsChecked);
                else if (memberInfo is FieldInfo f)
                    f.SetValue(instance, c.IsChecked);
            }, isEnabled);
        }

        protected MyGuiControlSlider AddSlider(string text, float value, float valueMin, float valueMax, Action<MyGuiControlSlider> valueChange = null)
        {
            var slider = Place(new MyGuiControlSlider(minValue: valueMin, maxValue: valueMax, defaultValue: value, labelText: text));
            if (valueChange != null)
                slider.ValueChanged += s => valueChange((MyGuiControlSlider)s);
            return slider;
        }

        protected MyGuiControlSlider AddSlider(string text, float valueMin, float valueMax, Func<float> getter, Action<float> setter)
        {
            var slider = Place(new MyGuiControlSlider(minValue: valueMin, maxValue: valueMax, defaultValue: getter?.Invoke(), labelText: text));
            if (setter != null)
                slider.ValueChanged += s => setter(s.Value);
            return slider;
        }

        protected MyGuiControlSliderBase AddSlider(string text, MyGuiSliderProperties properties, Func<float> getter, Action<float> setter)
        {
            var slider = Place(new MyGuiControlSliderBase(props: properties));
            if (getter != null)
                slider.Value = getter();
            if (setter != null)
                slider.ValueChanged += s => setter(s.Value);
            return slider;
        }

        /// <summary>
        /// The controlGroup argument is ignored in this stub, so the button is never added to that
        /// list; the game's debug screen also adds the new button to a given group.
        /// </summary>
        protected MyGuiControlButton AddButton(string text, Action<MyGuiControlButton> onClick, List<MyGuiControlBase> controlGroup = null) =>
            Place(new MyGuiControlButton(text: text, onButtonClick: onClick, size: new Vector2(0.3f, 0.04f)));

        protected MyGuiControlCombobox AddCombo(List<MyGuiControlBase> controlGroup = null) =>
            Place(new MyGuiControlCombobox(size: new Vector2(0.3f, 0.04f)));

        protected MyGuiControlTextbox AddTextbox(string value, Action<MyGuiControlTextbox> onTextChanged = null)
        {
            var box = Place(new MyGuiControlTextbox(defaultText: value));
            if (onTextChanged != null)
                box.TextChanged += onTextChanged;
            return box;
        }
    }
}
