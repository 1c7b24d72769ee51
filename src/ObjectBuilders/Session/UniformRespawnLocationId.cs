/*
 * Identifies a respawn location by its provider plus a ulong id. Value equality on both parts lets
 * it key dictionaries and sets, and Comparer is the default comparer, which uses that equality.
 */
using System;
using System.Collections.Generic;

namespace Medieval.ObjectBuilders.Session
{
  public struct UniformRespawnLocationId : IEquatable<UniformRespawnLocationId>
  {
    public static readonly IEqualityComparer<UniformRespawnLocationId> Comparer = EqualityComparer<UniformRespawnLocationId>.Default;

    public UniformRespawnProviderId Provider;
    public ulong LocationId;

    public UniformRespawnLocationId(UniformRespawnProviderId provider, ulong locationId)
    {
      Provider = provider;
      LocationId = locationId;
    }

    public bool Equals(UniformRespawnLocationId other) => LocationId == other.LocationId && Provider.Equals(other.Provider);

    public override bool Equals(object obj) => obj is UniformRespawnLocationId other && Equals(other);

    /// <summary>
    /// Multiplies the provider hash by 397 and XORs in the location hash. For example, provider
    /// hash 1 and location id 5 give 397 ^ 5 = 392.
    /// </summary>
    public override int GetHashCode() => Provider.GetHashCode() * 397 ^ LocationId.GetHashCode();

    public override string ToString() => $"{Provider}:{LocationId}";

    public static bool operator ==(UniformRespawnLocationId left, UniformRespawnLocationId right) => left.Equals(right);

    public static bool operator !=(UniformRespawnLocationId left, UniformRespawnLocationId right) => !left.Equals(right);
  }
}
