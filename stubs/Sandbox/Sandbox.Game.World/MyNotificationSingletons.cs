// Stand-in for the engine's Sandbox.Game.World: the shared HUD notifications.
using Sandbox.Game.Gui;
using VRage.Utils;

namespace Sandbox.Game.World
{
    public static class MyNotificationSingletons
    {
        public static readonly MyHudNotification InventoryFull = new MyHudNotification(MyStringId.GetOrCompute("NotificationInventoryFull"));
        public static readonly MyHudNotification InventoryConstraint = new MyHudNotification(MyStringId.GetOrCompute("NotificationInventoryConstraint"));
        public static readonly MyHudNotification InventoryConstraintFailed = new MyHudNotification(MyStringId.GetOrCompute("NotificationInventoryConstraintFailed"));
        public static readonly MyHudNotification Unauthorized = new MyHudNotification(MyStringId.GetOrCompute("NotificationUnauthorized"));
        public static readonly MyHudNotification MultiplayerOnly = new MyHudNotification(MyStringId.GetOrCompute("NotificationMultiplayerOnly"));
        public static readonly MyHudNotification IncompleteGrid = new MyHudNotification(MyStringId.GetOrCompute("NotificationIncompleteGrid"));
    }
}
