/*
 * Session component that saves banners; each has a long ID, background and bonus colors, an int
 * BonusPattern and a list of layers, each pairing a pattern name with a color.
 */
using System.Collections.Generic;
using VRage.Game;
using VRage.ObjectBuilders;
using VRageMath;

namespace ObjectBuilders.GameSystems
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_BannerComponent : MyObjectBuilder_SessionComponent
  {
    /// <summary>
    /// Starts empty, so a new instance always has a list to add banners to.
    /// </summary>
    public List<BannerBuilder> Banners = new List<BannerBuilder>();

    public class BannerBuilder
    {
      public long BannerId;
      public Color BackgroundColor;
      public Color BonusColor;
      public int BonusPattern;
      public List<LayerBuilder> Layers = new List<LayerBuilder>();
    }

    public class LayerBuilder
    {
      public string Pattern;
      public Color Color;
    }
  }
}
