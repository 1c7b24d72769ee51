using VRage.ObjectBuilders;

namespace ObjectBuilders.GameSystems
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_BannerComponent : MyObjectBuilder_Base
  {
    public class BannerBuilder
    {
      public int BannerId;
    }
  }
}
