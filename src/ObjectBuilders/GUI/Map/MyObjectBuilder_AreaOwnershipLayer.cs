/*
 * Planet map layer with allied, player and enemy background colors stored as Vector4 values, plus
 * a shaded texture name.
 */
using VRage.ObjectBuilders;
using VRageMath;

namespace ObjectBuilders.GUI.Map
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_AreaOwnershipLayer : MyObjectBuilder_PlanetMapRenderLayer
  {
    public Vector4 AlliedBgColor;
    public Vector4 PlayerBgColor;
    public Vector4 EnemyBgColor;
    public string ShadedTexture;
  }
}
