/*
 * A hand item that can remember an optional treasure position and keep it across save and load.
 * Deserialize takes the location from the builder only when one is stored, and Serialize writes it
 * into the builder from the base class only when a location is set.
 */
using Medieval.ObjectBuilders.Items;
using VRage.Definitions;
using VRage.Definitions.Inventory;
using VRage.Game;
using VRage.Game.Entity;
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Definitions.Inventory;
using VRage.ObjectBuilders.Inventory;
using VRage.Scene;
using VRage.Utils;
using VRageMath;

namespace Medieval.Inventory.Items
{
	[MyInventoryItemType(typeof(MyObjectBuilder_TreasureMapItem))]
	public class MyTreasureMapItem : Sandbox.Game.Inventory.MyHandItem
	{
		public Vector3D? TreasureLocation;
		
		/// <inheritdoc />
		public override void Deserialize(MyObjectBuilder_InventoryItem item)
		{
			base.Deserialize(item);

			var handItemObjectBuilder = item as MyObjectBuilder_TreasureMapItem;
			// A builder with no location leaves any TreasureLocation already held unchanged rather
			// than clearing it.
			if(handItemObjectBuilder != null && handItemObjectBuilder.TreasureLocation.HasValue)
                TreasureLocation = handItemObjectBuilder.TreasureLocation;
		}

		/// <inheritdoc />
		public override MyObjectBuilder_InventoryItem Serialize()
		{
			var item = base.Serialize();

			var handItemObjectBuilder = item as MyObjectBuilder_TreasureMapItem;
			// If the base class returns some other builder type, the location is silently left out
			// of the saved data.
			if(handItemObjectBuilder != null && TreasureLocation.HasValue)
				handItemObjectBuilder.TreasureLocation = TreasureLocation;

			return item;
		}
    }
}
