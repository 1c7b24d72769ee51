/*
 * Planet map layer with seven icon names, one for each non-empty mix of player, ally and enemy.
 */
using VRage.ObjectBuilders;

namespace ObjectBuilders.GUI.Map
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_RegionOwnershipLayer : MyObjectBuilder_PlanetMapRenderLayer
  {
    public string PlayerIcon;
    public string AllyIcon;
    public string EnemyIcon;
    public string PlayerAllyIcon;
    public string PlayerEnemyIcon;
    public string AllyEnemyIcon;
    public string PlayerAllyEnemyIcon;
  }
}
