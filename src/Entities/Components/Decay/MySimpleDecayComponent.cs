/*
 * Fades an entity out over a set duration and then, if the definition says so, closes it. Init and
 * GetInitialDecayTime set when decay starts from the definition's DecayTime. Update records the
 * start time and requests decay. Each Decay call turns the elapsed game time into a dithering
 * value for every render object, and reports done once the full DecayDuration has passed, after
 * which EndDecay runs.
 */
using Medieval.Definitions;
using Sandbox.Game.World;
using VRage;
using VRage.Entity;
using VRage.Game;
using VRage.Game.Components;
using VRage.Library.Utils;
using VRage.ModAPI;
using VRage.Network;
using Medieval.GameSystems.DecaySystem;
using VRageMath;
using VRageRender;
using Sandbox.Game.Multiplayer;
using VRage.Game.ObjectBuilders.ComponentSystem;

namespace Medieval.Entities.Components.Decay;

[MyComponent(typeof(MyObjectBuilder_SimpleDecayComponent))]
public class MySimpleDecayComponent : MyDecayComponentBase
{
    private double m_decayStartMs;

    #region Properties

    protected MySimpleDecayComponentDefinition Definition => m_definition as MySimpleDecayComponentDefinition;

    #endregion

    #region Methods

    /// <inheritdoc />
    public override void Init(MyEntityComponentDefinition definition)
    {
        base.Init(definition);
        DecayTime = GetInitialDecayTime() + MyRandom.Instance.Next(500);
    }

    protected int GetInitialDecayTime()
    {
        return MyDecaySystem.GetLocalTime() + (int)Definition.DecayTime.TotalMilliseconds;
    }

    #endregion

    /// <inheritdoc />
    public override bool IsSerialized => Definition.Serialize;

    /// <inheritdoc />
    public override int Update()
    {
        m_decayStartMs = MySession.Static.ElapsedGameTime.TotalMilliseconds;
        return DECAY_REQUEST;
    }

    /// <inheritdoc />
    protected override DecayState Decay()
    {
        var elapsed = (MySession.Static.ElapsedGameTime.TotalMilliseconds - m_decayStartMs);
        // Example: DecayDuration 2000 ms with 500 ms elapsed gives a base of 0.75 and a dithering
        // of 0.25; at 2000 ms the base reaches 0 and decay is done.
        double ditheringBase = 1.0 - elapsed / Definition.DecayDuration.TotalMilliseconds;

        if (ditheringBase <= 0.0) return DecayState.DECAY_DONE;

        ditheringBase = MathHelper.Clamp(ditheringBase, 0.0, 1.0);
        // A dedicated server has no renderer, so dithering is set only on other instances.
        if (!MySession.Static.IsDedicated)
        {
            SetDithering(1f - (float)ditheringBase);
        }

        return DecayState.DECAY_IN_PROGRESS;
    }

    protected override void EndDecay()
    {
        base.EndDecay();

        // A client never closes an entity that is replicated; server entities and client-only
        // entities close here when CloseOnDecay is set.
        if (!Sync.IsServer && MyMultiplayer.ReplicationLayer.IsReplicated(Entity))
            return;

        if (Definition.CloseOnDecay)
            Entity.Close();
    }

    public void SetDithering(float dithering)
    {
        dithering = MathHelper.Clamp(dithering, 0f, 1f);

        for (var index = 0; index < Entity.Render.RenderObjectIDs.Length; index++)
        {
            uint renderObjectId = Entity.Render.RenderObjectIDs[index];
            if (renderObjectId != uint.MaxValue)
            {
                MyRenderProxy.UpdateRenderEntity(renderObjectId, null, null, dithering);
            }
        }
    }

}
