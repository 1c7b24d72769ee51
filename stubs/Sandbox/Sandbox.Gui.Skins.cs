// Stand-in for the engine's Sandbox.Gui.Skins: the current skin, a set of named styles kept as data.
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
            public MyGuiCompositeTexture Avatar;
        }

        public class MyButtonListStyleDefinition
        {
            public MyStringId ButtonStyleId;
            public Vector2 ButtonSize;
            public Vector2 ButtonMargin;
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
        public Dictionary<MyStringId, MyGuiCompositeTexture> Textures = new Dictionary<MyStringId, MyGuiCompositeTexture>();
        public Dictionary<MyStringId, MyFontStyle> FontStyles = new Dictionary<MyStringId, MyFontStyle>();
        public Dictionary<MyStringId, MyGuiControlLabel.StyleDefinition> LabelStyles = new Dictionary<MyStringId, MyGuiControlLabel.StyleDefinition>();
        public Dictionary<MyStringId, MyGuiControlImageButton.StyleDefinition> ButtonStyles = new Dictionary<MyStringId, MyGuiControlImageButton.StyleDefinition>();
        public Dictionary<MyStringId, MyGuiControlListbox.StyleDefinition> ListboxStyles = new Dictionary<MyStringId, MyGuiControlListbox.StyleDefinition>();
        public Dictionary<MyStringId, MyGuiControlTextbox.StyleDefinition> TextboxStyles = new Dictionary<MyStringId, MyGuiControlTextbox.StyleDefinition>();
        public Dictionary<MyStringId, MyGuiControlSlider.StyleDefinition> SliderStyles = new Dictionary<MyStringId, MyGuiControlSlider.StyleDefinition>();
        public Dictionary<MyStringId, MyGuiControlGrid.StyleDefinition> GridStyles = new Dictionary<MyStringId, MyGuiControlGrid.StyleDefinition>();
        public Dictionary<MyStringId, IconStyleDefinition> IconStyles = new Dictionary<MyStringId, IconStyleDefinition>();
        public Dictionary<MyStringId, MyContextMenuStyleDefinition> ContextMenuStyles = new Dictionary<MyStringId, MyContextMenuStyleDefinition>();
        public Dictionary<MyStringId, MyGuiControlImage.StyleDefinition> ImageStyles = new Dictionary<MyStringId, MyGuiControlImage.StyleDefinition>();
        public Dictionary<MyStringId, MyButtonListStyleDefinition> ButtonListStyles = new Dictionary<MyStringId, MyButtonListStyleDefinition>();
    }
}
