/*
 * Decays fracture pieces while they are in the scene, rescheduling and re-enabling them on every
 * reset.
 */
using ObjectBuilders.Components.Decay;
using Medieval.GameSystems.DecaySystem;
using Medieval.WorldEnvironment.Modules;
using VRage.Game.Components;
using VRage.Library.Utils;

namespace Medieval.Entities.Components.Decay;

[MyComponent(typeof(MyObjectBuilder_FracturePieceDecayComponent))]
public class MyFracturePieceDecayComponent : MySimpleDecayComponent
{
    /// <inheritdoc />
    protected override bool ShouldBeRegistered => Entity.InScene;

    /// <inheritdoc />
    protected override void ResetInternal()
    {
        base.ResetInternal();
        if (MyCuttableEnvironmentModule.IsEntityFracturedTree(Entity))
        {
            // Fractured trees get a fixed 1000000 added to local time in place of the definition's
            // DecayTime; both branches add the same random offset.
            DecayTime = MyDecaySystem.GetLocalTime() + 1000000 + MyRandom.Instance.Next(500);
            Enabled = true;
        }
        else
        {
            DecayTime = GetInitialDecayTime() + MyRandom.Instance.Next(500);
            Enabled = true;
        }
    }
}
