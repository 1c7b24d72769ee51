/*
 * Decays floating objects by the simple decay rules, but only when the definition gives a non-zero
 * DecayTime; a zero delay disables the component in Init and keeps it unregistered.
 */
using Medieval.Definitions;
using Medieval.GameSystems.DecaySystem;
using Sandbox.Game.World;
using VRage.Game;
using VRage.Game.Components;
using VRage.Library.Utils;
using ObjectBuilders.Components;

namespace Medieval.Entities.Components.Decay;

[MyComponent(typeof(MyObjectBuilder_FloatingObjectDecayComponent))]
public class MyFloatingObjectDecayComponent : MySimpleDecayComponent
{
    private MyFloatingObjectDecayComponentDefinition m_decayDefinition;

    protected override bool ShouldBeRegistered
    {
        get
        {
            _ = MySession.Static.Settings;
            // This reads the definition stored by Init, so Init must run before registration is
            // checked.
            if (m_decayDefinition.DecayTime.Ticks == 0)
                return false;
            return base.ShouldBeRegistered;
        }
    }

    public override void Init(MyEntityComponentDefinition definition)
    {
        base.Init(definition);
        m_decayDefinition = definition as MyFloatingObjectDecayComponentDefinition;
        _ = MySession.Static.Settings;
        if (m_decayDefinition.DecayTime.Ticks > 0)
        {
            DecayTime = MyDecaySystem.GetLocalTime() + (int)m_decayDefinition.DecayTime.TotalMilliseconds + MyRandom.Instance.Next(500);
        }
        else
        {
            this.Enabled = false;
        }
    }
}
