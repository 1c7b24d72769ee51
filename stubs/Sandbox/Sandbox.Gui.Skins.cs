// Stand-in for the engine's Sandbox.Gui.Skins: the current skin, a set of named textures and styles kept as data; a name the game looks up that the skin lacks gets a blank placeholder (no art).
using System;
using System.Collections.Generic;
using Sandbox.Graphics.GUI;
using Sandbox.Gui.Styles;
using VRage.Utils;
using VRageMath;

namespace Sandbox.Gui.Skins
{
    public static class MyGuiSkinManager
    {
        public static MyGuiSkinDefinition Skin { get; set; } = new MyGuiSkinDefinition();
    }

    public class MyGuiSkinDefinition
    {
        public class IconStyleDefinition
        {
            public string Normal;
            public string Highlight;
            public string Active;
            public string ActiveHighlight;
            public string Disabled;
        }

        public class MyContextMenuStyleDefinition
        {
            public MyStringId ImageStyle;
            public MyStringId SeparatorStyle;
            public MyStringId TitleLabelStyle;
            public Vector2 Margin;
            public float SeparatorHeight;
            public MyGuiCompositeTexture Avatar = new MyGuiCompositeTexture(string.Empty);
        }

        // Blank, a button list's buttons are as big as the game's own default (75 pixels square).
        public class MyButtonListStyleDefinition
        {
            public MyStringId ButtonStyleId;
            public Vector2 ButtonSize = new Vector2(75f, 75f);
            public Vector2 ButtonMargin;
        }

        // The style of the name in the skin's control styles (label, button, listbox, textbox, slider, grid, image), or null.
        public MyGuiControlBase.StyleDefinition FindStyle(MyStringId name)
        {
            foreach (var styles in new[] { LabelStyles, ButtonStyles, ListboxStyles, TextboxStyles, SliderStyles, GridStyles, ImageStyles })
                if (styles.Holds(name, out var style))
                    return style;
            return null;
        }

        public MyFontStyle DefaultFontStyle = new MyFontStyle(MyGuiConstants.DEFAULT_FONT, 1f, Color.White, MyFontType.Default);
        public MyGuiControlLabel.StyleDefinition DefaultLabel = new MyGuiControlLabel.StyleDefinition();
        public MyGuiControlImageButton.StyleDefinition DefaultButton = new MyGuiControlImageButton.StyleDefinition();
        public MyGuiControlCheckbox.StyleDefinition DefaultCheckbox = new MyGuiControlCheckbox.StyleDefinition();
        public MyGuiControlSlider.StyleDefinition DefaultSlider = new MyGuiControlSlider.StyleDefinition();
        public MyGuiControlCombobox.StyleDefinition DefaultCombobox = new MyGuiControlCombobox.StyleDefinition();
        public MyGuiControlTextbox.StyleDefinition DefaultTextbox = new MyGuiControlTextbox.StyleDefinition();
        public MyGuiControlTable.StyleDefinition DefaultTable = new MyGuiControlTable.StyleDefinition();
        public MyGuiControlListbox.StyleDefinition DefaultListbox = new MyListboxStyle();
        public MyGuiControlImage.StyleDefinition DefaultImage = new MyGuiControlImage.StyleDefinition();
        public MySkinEntries<MyGuiCompositeTexture> Textures = new MySkinEntries<MyGuiCompositeTexture>();
        public MySkinEntries<MyFontStyle> FontStyles = new MySkinEntries<MyFontStyle>();
        public MySkinEntries<MyGuiControlLabel.StyleDefinition> LabelStyles = new MySkinEntries<MyGuiControlLabel.StyleDefinition>();
        public MySkinEntries<MyGuiControlImageButton.StyleDefinition> ButtonStyles = new MySkinEntries<MyGuiControlImageButton.StyleDefinition>();
        public MySkinEntries<MyGuiControlListbox.StyleDefinition> ListboxStyles = new MySkinEntries<MyGuiControlListbox.StyleDefinition>();
        public MySkinEntries<MyGuiControlTextbox.StyleDefinition> TextboxStyles = new MySkinEntries<MyGuiControlTextbox.StyleDefinition>();
        public MySkinEntries<MyGuiControlSlider.StyleDefinition> SliderStyles = new MySkinEntries<MyGuiControlSlider.StyleDefinition>();
        public MySkinEntries<MyGuiControlGrid.StyleDefinition> GridStyles = new MySkinEntries<MyGuiControlGrid.StyleDefinition>(() => new MyGridStyle());
        public MySkinEntries<IconStyleDefinition> IconStyles = new MySkinEntries<IconStyleDefinition>();
        public MySkinEntries<MyContextMenuStyleDefinition> ContextMenuStyles = new MySkinEntries<MyContextMenuStyleDefinition>();
        public MySkinEntries<MyGuiControlImage.StyleDefinition> ImageStyles = new MySkinEntries<MyGuiControlImage.StyleDefinition>();
        public MySkinEntries<MyButtonListStyleDefinition> ButtonListStyles = new MySkinEntries<MyButtonListStyleDefinition>();
    }

    // A skin's named entries: a name looked up that the skin lacks becomes a blank placeholder, kept from then on.
    public class MySkinEntries<T> : Dictionary<MyStringId, T> where T : class
    {
        private readonly Func<T> m_blank;

        public MySkinEntries(Func<T> blank = null) { m_blank = blank; }

        /// <summary>
        /// Unlike Dictionary.TryGetValue, which returns false and leaves the dictionary unchanged
        /// for a missing key, this version stores a blank value under the missing name and always
        /// returns true. The blank comes from the factory given to the constructor, or from Blank
        /// when there is none.
        /// </summary>
        public new bool TryGetValue(MyStringId name, out T value)
        {
            if (!base.TryGetValue(name, out value))
                base[name] = value = m_blank?.Invoke() ?? Blank();
            return true;
        }

        public new T this[MyStringId name]
        {
            // A missing name gives a newly stored blank value here, where the Dictionary indexer
            // throws KeyNotFoundException.
            get
            {
                TryGetValue(name, out var value);
                return value;
            }
            set => base[name] = value;
        }

        public bool Holds(MyStringId name, out T value) => base.TryGetValue(name, out value);

        private static T Blank()
        {
            if (typeof(T) == typeof(MyGuiCompositeTexture))
                return (T)(object)new MyGuiCompositeTexture(string.Empty);
            if (typeof(T) == typeof(MyFontStyle))
                return (T)(object)new MyFontStyle(MyGuiConstants.DEFAULT_FONT, 1f, Color.White, MyFontType.Default);
            if (typeof(T) == typeof(MyGuiControlBase.StyleDefinition))
                return (T)(object)new MyListboxStyle();
            return Activator.CreateInstance<T>();
        }
    }
}
