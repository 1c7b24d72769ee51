/*
 * Legacy power source contract: a provider reports whether it is powered and ready, raises an
 * event with a bool for each state, and accepts start and stop requests.
 */
using System;

namespace Medieval.Entities.Components.Crafting
{
    [Obsolete("This provides power to legacy CraftingComponentBase, use CraftingComponent and IPowerProvider instead.")]
    public interface IMyPowerProvider
    {
        string ProviderName { get; }
        bool IsPowered { get; }
        event Action<IMyPowerProvider, bool> PowerStateChanged;

        bool IsReady { get; }
        event Action<IMyPowerProvider, bool> ReadyStateChanged;

        void TryStart();
        void TryStop();
    }
}
