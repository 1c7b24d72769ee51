/*
 * Use contract keyed by dummy name: it declares supported, primary and secondary actions and
 * whether use is continuous, performs an action, and describes it.
 */
using VRage.Game.Entity;
using VRage.Game.Entity.UseObject;

namespace Medieval.Entities.UseObject;

public interface IMyGenericUseObjectInterface
{
    UseActionEnum SupportedActions { get; }
    UseActionEnum PrimaryAction { get; }
    UseActionEnum SecondaryAction { get; }

    bool ContinuousUsage { get; }

    void Use(string dummyName, UseActionEnum actionEnum, MyEntity user);
    MyActionDescription GetActionInfo(string dummyName, UseActionEnum actionEnum);
}
