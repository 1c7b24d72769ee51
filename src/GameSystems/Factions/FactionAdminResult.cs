/*
 * Result of a faction admin action, naming why it was refused.
 */
namespace Medieval.GameSystems.Factions;

public enum FactionAdminResult
{
    Ok,
    NotAMember,
    PermissionDenied,
    InvalidParameters
}
