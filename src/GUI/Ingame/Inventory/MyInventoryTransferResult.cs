/*
 * Outcome of an inventory transfer: success, target full, or constraint rejected.
 */
namespace Medieval.GUI.Ingame.Inventory;

public enum MyInventoryTransferResult
{
    Ok,
    Full,
    ConstraintFailed
}
