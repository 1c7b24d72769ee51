// Stand-in for the engine's Sandbox.Game.Gui: the HUD screen base (the one HUD screen, HUD to GUI coordinates, object highlight kept as asked) and the changed inventory items indicator; nothing is drawn.
using Sandbox.Graphics;
using Sandbox.Graphics.GUI;
using VRage.Game.Components;
using VRageMath;

namespace Sandbox.Game.Gui
{
    public class MyHudObjectHighlightStyleData
    {
        public string AtlasTexture;
        public MyAtlasTextureCoordinate TextureCoord;
    }

    public class MyHudChangedInventoryItems : MyGuiControlBase
    {
        public MyHudChangedInventoryItems()
            : base(isActiveControl: false)
        {
        }
    }

    public abstract class MyGuiScreenHudBase : MyGuiScreenBase
    {
        protected float m_textScale = 1f;

        protected MyGuiScreenHudBase()
        {
            Static = this;
        }

        public static MyGuiScreenHudBase Static { get; protected set; }

        public MyHudSelectedObject HighlightedObject { get; private set; }
        public MyHudObjectHighlightStyleData HighlightStyle { get; private set; }

        public static Vector2 ConvertHudToNormalizedGuiPosition(ref Vector2 hudPosition)
        {
            float height = MyGuiManager.GetHudSize().Y;
            return height > 0f ? new Vector2(hudPosition.X, hudPosition.Y / height) : hudPosition;
        }

        public static bool PreventMultipleHudScreens() => Static != null && !MyScreenManager.IsScreenOnTop(Static);

        public virtual void ShowInventory(MyInventory inventory) { }

        public virtual void ShowCrafting(MyEntityComponent craftingComponent) { }

        protected void LoadTextureAtlas(out string atlasFile, out MyAtlasTextureCoordinate[] atlasCoords)
        {
            atlasFile = "Textures\\GUI\\HudAtlas.dds";
            atlasCoords = new[] { new MyAtlasTextureCoordinate { Offset = Vector2.Zero, Size = Vector2.One } };
        }

        protected void HandleSelectedObjectHighlight(MyHudSelectedObject selection, MyHudObjectHighlightStyleData styleData)
        {
            HighlightedObject = selection != null && selection.Visible ? selection : null;
            HighlightStyle = styleData;
        }
    }
}
