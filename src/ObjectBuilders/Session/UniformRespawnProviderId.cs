/*
 * Identifies a respawn provider as either an entity component or a session component, chosen by
 * the explicit conversions. Equality compares both nullable ids, and an id with neither set prints
 * as None.
 */
using System;
using System.Collections.Generic;
using VRage.Game.Components;
using VRage.Session;

namespace Medieval.ObjectBuilders.Session
{
  public struct UniformRespawnProviderId : IEquatable<UniformRespawnProviderId>
  {
    public static readonly IEqualityComparer<UniformRespawnProviderId> Comparer = EqualityComparer<UniformRespawnProviderId>.Default;

    public EntityComponentId? Component;
    public SessionComponentId? Session;

    public static explicit operator UniformRespawnProviderId(EntityComponentId id) => new UniformRespawnProviderId { Component = id };

    public static explicit operator UniformRespawnProviderId(SessionComponentId id) => new UniformRespawnProviderId { Session = id };

    public bool Equals(UniformRespawnProviderId other) => Nullable.Equals(Component, other.Component) && Nullable.Equals(Session, other.Session);

    public override bool Equals(object obj) => obj is UniformRespawnProviderId other && Equals(other);

    /// <summary>
    /// A missing part hashes as 0, so a session-only id hashes to the session hash alone, while a
    /// component hash is first multiplied by 397.
    /// </summary>
    public override int GetHashCode() => (Component?.GetHashCode() ?? 0) * 397 ^ (Session?.GetHashCode() ?? 0);

    public override string ToString() => Component?.ToString() ?? Session?.ToString() ?? "None";
  }
}
