/*
 * Makes a dynamic grid decay by breaking off its topmost block, one at a time, on the server only.
 * The component is enabled only while the grid's physics is not static: scene entry and every
 * physics flag change recompute Enabled, and the same test decides whether it is serialized.
 * Update stamps the game time and asks for decay once the grid is nearly still. Decay then
 * fractures one block, through the grid data and fracturing components, each time more than the
 * definition's ExplosionDelay has passed since that stamp.
 */
using System;
using Medieval.Definitions;
using Medieval.GameSystems.DecaySystem;
using Sandbox.Game.World;
using VRage.Entity.Block;
using VRage.Game;
using VRage.Game.Components;
using VRage.Library.Utils;
using Medieval.ObjectBuilders;
using VRage.Components;
using VRage.Components.Entity.CubeGrid;
using Medieval.Entities.Components.Grid;
using VRage.Components.Physics;
using VRage.Entities.Gravity;
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.Game.Entity;
using Sandbox.Game.Multiplayer;
using VRageMath;

namespace Medieval.Entities.Components.Decay;

[MyComponent(typeof(MyObjectBuilder_CubeGridDecayComponent))]
[MyDependency(typeof(MyGridDataComponent), Critical = true)]
[MyDependency(typeof(MyGridBuildingComponent))]
[MyDependency(typeof(MyGridBlockFracturingComponent))]
public class MyCubeGridDecayComponent : MyDecayComponentBase
{
    #region Fields

    [Automatic]
    private readonly MyGridDataComponent m_gridDataComponent = null;

    [Automatic]
    private readonly MyGridBlockFracturingComponent m_gridFracturingComponent = null;

    private TimeSpan m_lastRemoval;

    #endregion

    #region Properties

    /// <inheritdoc />
    protected override bool ShouldBeRegistered
    {
        get
        {
            // A medieval session with large dynamic grid decay turned off keeps this component
            // unregistered; any other settings, including no session, defer to the base rule.
            return Sandbox.Game.World.MySession.Static?.Settings is MyObjectBuilder_MedievalSessionSettings settings && !settings.EnableLargeDynamicGridDecay ? false : base.ShouldBeRegistered;
        }
    }

    private MyCubeGridDecayComponentDefinition Definition => m_definition as MyCubeGridDecayComponentDefinition;

    #endregion

    #region Methods

    /// <inheritdoc />
    public override void Init(MyEntityComponentDefinition definition)
    {
        base.Init(definition);
        // The first decay is due at the current decay-system time plus the definition's DecayTime
        // in milliseconds, plus a random offset from MyRandom.Next(500) that spreads out grids
        // created together.
        DecayTime = MyDecaySystem.GetLocalTime() + (int)Definition.DecayTime.TotalMilliseconds + MyRandom.Instance.Next(500);
    }

    #endregion

    /// <inheritdoc />
    public override bool IsSerialized => !Entity.Physics.IsStatic;

    /// <inheritdoc />
    public override void OnAddedToContainer()
    {
        Enabled = false;
        base.OnAddedToContainer();
    }

    /// <inheritdoc />
    public override void OnAddedToScene()
    {
        base.OnAddedToScene();
        Entity.Physics.OnFlagsChanged += Physics_OnFlagsChanged;
        Enabled = !Entity.Physics.IsStatic;
    }

    /// <inheritdoc />
    public override void OnRemovedFromScene()
    {
        Entity.Physics.OnFlagsChanged -= Physics_OnFlagsChanged;
        base.OnRemovedFromScene();
    }

    private void Physics_OnFlagsChanged(RigidBodyFlag oldFlags, RigidBodyFlag newFlags)
    {
        Enabled = !Entity.Physics.IsStatic;
    }

    /// <inheritdoc />
    public override int Update()
    {
        // Resetting the stamp here makes the ExplosionDelay count from the last update before
        // decay began.
        m_lastRemoval = MySession.Static.ElapsedGameTime;
        // A squared speed under 0.2, a speed under about 0.45, counts as at rest; a moving grid or
        // one without physics gets 1000 instead of a decay request.
        if (Entity.Physics is not null && Entity.Physics.LinearVelocity.LengthSquared() < 0.2f)
        {
            return DECAY_REQUEST;
        }

        return 1000;
    }

    /// <inheritdoc />
    protected override DecayState Decay()
    {
        // Clients report progress without touching blocks, so blocks are destroyed only on the
        // server.
        if (!Sync.IsServer)
        {
            return DecayState.DECAY_IN_PROGRESS;
        }

        // Example: with ExplosionDelay 5 s, a stamp at 100 s and game time 106 s, time is 6 s, one
        // block is chipped off, and the stamp moves to 106 s.
        TimeSpan time = MySession.Static.ElapsedGameTime - m_lastRemoval;
        if (time > Definition.ExplosionDelay)
        {
            MyBlock block = GetBlockToDestroy();
            if (block is not null)
            {
                m_gridFracturingComponent.ConvertToFracturedBlock(block);
                m_gridFracturingComponent.ChipOffFracturedPieces(block, null, false, out bool _, null);

            }

            // The stamp advances to now even when no block was found, so the next attempt waits a
            // full delay.
            m_lastRemoval += time;
        }

        return DecayState.DECAY_IN_PROGRESS;
    }

    private MyBlock GetBlockToDestroy()
    {
        // Obtain the direction of gravity
        Vector3D gravityDir = MyGravityProviderSystem.CalculateTotalGravityInPoint(Entity.PositionComp.WorldAABB.Center);
        // Gravity is brought into the grid's local frame so it can be dotted with local block
        // positions; its length scales every score alike and does not change which block wins.
        gravityDir = Vector3D.TransformNormal(gravityDir, Entity.PositionComp.WorldMatrixNormalizedInv);

        float maxDot = float.MinValue;
        MyBlock maxBlock = null;

        foreach (MyBlock block in m_gridDataComponent.Blocks)
        {
            // The first block is taken and scored, so it is returned when no other block
            // scores higher.
            if (maxBlock == null)
            {
                maxBlock = block;
                // The score is minus the dot of the block's local position with local gravity, so
                // a block higher against gravity scores more.
                maxDot = (float)-Vector3D.Dot(Vector3D.Transform(m_gridDataComponent.GetBlockWorldMatrix(block).Translation, Entity.PositionComp.WorldMatrixNormalizedInv), gravityDir);
            }
            else
            {
                MatrixD blockWm = m_gridDataComponent.GetBlockWorldMatrix(block);
                var dot = (float)-Vector3D.Dot(Vector3D.Transform(blockWm.Translation, Entity.PositionComp.WorldMatrixNormalizedInv), gravityDir);
                if (dot > maxDot)
                {
                    maxDot = dot;
                    maxBlock = block;
                }
            }
        }

        return maxBlock;
    }

}
