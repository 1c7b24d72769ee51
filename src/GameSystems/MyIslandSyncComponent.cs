/*
 * Session component that turns off position-component synchronization for all position components
 * when session data loads; its unload and update overrides only call the base implementation.
 */
using VRage.Game.Components;

namespace Medieval.GameSystems
{
  // Solely exists to set a static flag
  public class MyIslandSyncComponent : MySessionComponentBase
  {
	public override void LoadData()
	{
	  base.LoadData();

	  VRage.Game.Components.MyPositionComponent.SynchronizationEnabled = false;
	}

	protected override void UnloadData()
	{
	  base.UnloadData();
	}

	public override void UpdateAfterSimulation()
	{
	  base.UpdateAfterSimulation();
	}
  }
}
