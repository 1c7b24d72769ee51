/*
 * Layout settings for the banner editor screen. They hold a background and a foreground texture,
 * then a preview size, position and draw alignment for each of the large, medium and small banner
 * previews. The player banner button, the faction banner button and the layer list each get a
 * position, size and alignment in the same way.
 */
using VRage.Game;
using VRage.ObjectBuilders;
using VRage.Utils;
using VRageMath;

namespace ObjectBuilders.Definitions.GUI.Banner
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_BannerEditorDefinition : MyObjectBuilder_DefinitionBase
  {
    public string BackgroundTexture;
    public string ForegroundTexture;
    public Vector2I LargeBannerPreviewSize;
    public Vector2I LargeBannerPosition;
    public MyGuiDrawAlignEnum LargeBannerOriginAlign;
    public Vector2I MediumBannerPreviewSize;
    public Vector2I MediumBannerPosition;
    public MyGuiDrawAlignEnum MediumBannerOriginAlign;
    public Vector2I SmallBannerPreviewSize;
    public Vector2I SmallBannerPosition;
    public MyGuiDrawAlignEnum SmallBannerOriginAlign;
    public Vector2I PlayerBannerButtonPos;
    public Vector2I PlayerBannerButtonSize;
    public MyGuiDrawAlignEnum PlayerBannerButtonOriginAlign;
    public Vector2I FactionBannerButtonPos;
    public Vector2I FactionBannerButtonSize;
    public MyGuiDrawAlignEnum FactionBannerButtonOriginAlign;
    /// <summary>
    /// The layer group has only a start position, a per-button size and an alignment, and no
    /// preview size.
    /// </summary>
    public Vector2I LayersStartPosition;
    public Vector2I LayersButtonSize;
    public MyGuiDrawAlignEnum LayersStartOriginAlign;
  }
}
