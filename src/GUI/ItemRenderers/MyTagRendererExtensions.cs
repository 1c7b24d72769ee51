/*
 * Collects the icon arrays of a tag's items, skipping items without icons, so MyTagItem.IconSet
 * can cycle through them.
 */
using System.Collections.Generic;
using VRage.Definitions.Inventory;

namespace Medieval.GUI.ItemRenderers;

public static class MyTagRendererExtensions
{
	public static List<string[]> GetIconSet(this MyItemTagDefinition tag)
	{
		List<string[]> iconSet = new List<string[]>();
		foreach (MyInventoryItemDefinition item in tag.Items)
		{
			if (item.Icons != null)
			{
				iconSet.Add(item.Icons);
			}
		}
		return iconSet;
	}
}
