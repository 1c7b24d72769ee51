/*
 * Bit flags for faction rank permissions, combined with bitwise OR.
 */
using System;

namespace Medieval.GameSystems.Factions;

[Flags]
public enum FactionPermission
{
    None = 0x0,
    AcceptDeny = 0x1,
    Kick = 0x2,
    PromoteDemote = 0x4,
    EditPublicInformation = 0x8,
    EditPrivateInformation = 0x10,
    ManageRanks = 0x20,
    ManageDiplomacy = 0x40,
    EditFactionNameAndTag = 0x80,
    EditFactionBanner = 0x100,
    /// <summary>
    /// Value 0x153; lacks PromoteDemote, EditPublicInformation, ManageRanks and
    /// EditFactionNameAndTag.
    /// </summary>
    DefaultPermissions_Leader = AcceptDeny | Kick | EditPrivateInformation | ManageDiplomacy | EditFactionBanner,
    /// <summary>
    /// Every permission bit set, giving 0x1FF.
    /// </summary>
    DefaultPermissions_Full = DefaultPermissions_Leader | PromoteDemote | EditPublicInformation | EditPrivateInformation |
    							ManageRanks | ManageDiplomacy | EditFactionNameAndTag | EditFactionBanner,
}
