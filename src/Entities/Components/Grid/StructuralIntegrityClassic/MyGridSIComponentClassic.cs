/*
 * Runs a structural integrity simulation on the grid only while its physics is static. When added
 * to the scene, it subscribes to physics changes. A static grid then enables SI right away if
 * voxel support reports IsCompated; otherwise it polls each fixed update until it does. Turning
 * dynamic closes and drops the instance, and turning static again builds a fresh one. While SI is
 * enabled, each voxel support update forces a recalculation, and load queries return 0 without an
 * instance.
 */
using Medieval.Definitions.Components.Grid;
using Medieval.ObjectBuilders.Components.Grid;
using Medieval.ObjectBuilders.Components.Grid.StructuralIntegrityClassic;
using VRage;
using VRage.Components;
using VRage.Components.Entity.CubeGrid;
using VRage.Components.Physics;
using VRage.Components.Session;
using VRage.Engine;
using VRage.Entity.Block;
using VRage.Game;
using VRage.Game.Components;
using VRage.Game.Entity;
using Sandbox.Game.EntityComponents.Grid;

namespace Medieval.Entities.Components.Grid.StructuralIntegrityClassic
{
  [MyComponent(typeof(MyObjectBuilder_GridSIComponentClassic))]
  [MyDependency(typeof(MyGridVoxelSupportComponent))]
  [MyDependency(typeof(MyGridDataComponent))]
  public class MyGridSIComponentClassic : MyEntityComponent, IComponentDebugDraw, IUpdatableComponent, IComponent, IStructuralIntegrityComponent
  {
    MyGridSIComponentClassicDefinition m_definition;

    [Automatic]
    readonly MyGridDataComponent m_grid;

    [Automatic]
    readonly MyGridVoxelSupportComponent m_voxelSupport;

    [Automatic]
    readonly MyGridRigidBodyComponent m_rigidBody;

    public override void Init(MyEntityComponentDefinition definition)
    {
      base.Init(definition);

      m_definition = definition as MyGridSIComponentClassicDefinition;

      if(StructuralIntegrity != null)
        StructuralIntegrity.DestructionParticleEffect = m_definition.DestructionParticleEffect;
    }

    public override void OnAddedToScene()
    {
      base.OnAddedToScene();

      // Subscribing before the static check means a grid added as dynamic still gets SI once it
      // later becomes static.
      m_rigidBody.OnPhysicsChanged += OnPhysicsChanged;

      if (Entity.Physics.IsStatic)
      {
        if (m_voxelSupport.IsCompated)
          EnableSI();
        else
          AddFixedUpdate(WaitForCompat);
      }
    }
    
    [FixedUpdate]
    public void WaitForCompat()
    {
      if (m_voxelSupport.IsCompated)
      {
        // Both conditions are checked again because, while waiting, OnPhysicsChanged may already
        // have enabled SI or the grid may have turned dynamic. The polling stops once IsCompated
        // is true either way.
        if (StructuralIntegrity == null && Entity.Physics.IsStatic)
          EnableSI();
        RemoveFixedUpdate(WaitForCompat);
      }
    }

    void OnPhysicsChanged(MyPhysicsComponentBase obj)
    {
      // Avoids enabling or disabling SI on an entity that is being closed.
      if (Entity.MarkedForClose)
        return;

      // Only real transitions act: dynamic with SI disables, static without SI enables, and every
      // other combination does nothing.
      if (!obj.IsStatic && StructuralIntegrity != null)
        DisableSI();
      else if(obj.IsStatic && StructuralIntegrity == null)
        EnableSI();
    }

    void EnableSI()
    {
        // Builds a new instance when none is present, as DisableSI releases the previous one.
        if(StructuralIntegrity == null)
            StructuralIntegrity = new MyStructuralIntegrity(m_grid);

      if (m_definition != null)
        StructuralIntegrity.DestructionParticleEffect = m_definition.DestructionParticleEffect;
      
      StructuralIntegrity.Enabled = true;
      // This handler is paired with the unsubscribe in DisableSI, so a closed instance no longer
      // receives voxel updates.
      m_voxelSupport.OnVoxelSupportUpdated += OnVoxelSupportUpdated;
    }

    void DisableSI()
    {
      // SI is disabled and unsubscribed before Close, so no recalculation is forced on an instance
      // that is shutting down.
      StructuralIntegrity.Enabled = false;
      m_voxelSupport.OnVoxelSupportUpdated -= OnVoxelSupportUpdated;
      StructuralIntegrity.Close();
      StructuralIntegrity = null;
    }

    void OnVoxelSupportUpdated()
    {
      StructuralIntegrity.ForceRecalculation();
    }

    public override void OnRemovedFromScene()
    {
      if (StructuralIntegrity != null)
        DisableSI();
      m_rigidBody.OnPhysicsChanged -= OnPhysicsChanged;
      base.OnRemovedFromScene();
    }

    #region IComponentDebugDraw
    public void DebugDraw()
    {
        if(m_grid.Size < 2.5)
            return;

        if (StructuralIntegrity != null)
        StructuralIntegrity.DebugDraw();
    }

    #endregion


    #region IStructuralIntegrity

    public MyStructuralIntegrity StructuralIntegrity { get; private set; }

    /// <summary>
    /// Gets the normalized load for the specified block
    /// </summary>
    public float GetNormalizedLoadForBlock(BlockId blockId)
    {
      MyBlock block = m_grid.GetBlock(blockId);
      // Gives 0 when the block is not in the grid or SI is absent, for example on a dynamic grid
      // or while still waiting for voxel support.
      if (block == null || StructuralIntegrity == null)
        return 0;

      return StructuralIntegrity.GetNormalizedLoadForBlock(block);
    }

    #endregion IStructuralIntegrity
  }
}
