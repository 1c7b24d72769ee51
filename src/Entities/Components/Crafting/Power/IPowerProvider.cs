using System;
using System.Collections.Generic;
using VRage.Game.Entity;

namespace Medieval.Entities.Components.Crafting.Power;

/// <summary>
/// The enabled flag is the provider's new power state, passed along with the sender.
/// </summary>
public delegate void PowerStateChangedDelegate(IPowerProvider powerProvider, bool enabled);

/// <summary>
/// Power is measured as a TimeSpan of run time rather than in watts, so consuming and returning
/// power always use the same unit as game time.
/// </summary>
public interface IPowerProvider 
{
    /// <summary>
    /// The efficiency of the power provider.
    /// The higher the efficiency, the faster the tasks are completed.
    /// This value scales the watt usage of the crafting component.
    /// </summary>
    float PowerEfficiency { get; }

    /// <summary>
    /// The name of the power provider
    /// </summary>
    string PowerProviderName { get; }

    /// <summary>
    /// Attempts to consume power from the provider.
    /// </summary>
    /// <param name="amount">The amount of power to consume.</param>
    /// <returns>True if poWer was consumed, false if there is no power left to consume.</returns>
    bool TryConsumePower(TimeSpan amount);

    /// <summary>
    /// Returns the amount of power back to the capacitors.
    /// </summary>
    /// <param name="amount">The amount of power to return.</param>
    void ReturnPower(TimeSpan amount);

    /// <summary>
    /// Computes number of potential power units which this power provider had the potential to provide
    /// for the given range of game time. This is used for offline crafting.
    /// </summary>
    /// <param name="startTime"></param>
    /// <param name="endTime"></param>
    /// <returns></returns>
    TimeSpan ComputePotentialPower(TimeSpan startTime, TimeSpan endTime);

    /// <summary>
    /// Consume the potential power to maintain capacitor level.
    /// </summary>
    /// <param name="consumedTime"></param>
    /// <returns></returns>
    TimeSpan ConsumePotentialPower(TimeSpan consumedTime);

    /// <summary>
    /// Event for when the power state changes.
    /// </summary>
    event PowerStateChangedDelegate OnPowerChanged;

    /// <summary>
    /// Extra inventories the provider exposes to crafting, such as fuel storage. It may be empty.
    /// </summary>
    IEnumerable<MyInventoryBase> AdditionalInventories { get; }
}
