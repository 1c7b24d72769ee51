/*
 * Maps power-provider component types to the control types marked with
 * PowerProviderControlAttribute and creates them by reflection. An exact type match comes first;
 * otherwise the provider type is compared against each registered key.
 */
using System;
using System.Collections.Generic;
using Medieval.Entities.Components.Crafting;
using VRage.Meta;

namespace Medieval.GUI.Ingame.Crafting
{

	[MyAttributeMetadataIndexer(typeof(PowerProviderControlAttribute))]
	public class MyPowerProviderControlFactory : MyAttributeIndexerBase<PowerProviderControlAttribute, Type>
	{
		public new static MyPowerProviderControlFactory Static => (MyPowerProviderControlFactory)MyAttributeIndexerBase<PowerProviderControlAttribute, Type>.Static;

		public static bool TryCreateControl(MyCraftingController.PowerProvider powerProvider, out MyPowerProviderControl control)
		{
			Type providerType = powerProvider.ProviderType;
			if (!Static.TryGetType(providerType, out var result))
			{
				// Fallback for subclasses or interface implementations; there is no break, so the
				// last matching entry in enumeration order wins.
				foreach (KeyValuePair<Type, Type> entry in Static.Values)
				{
					Type key = entry.Key;
					Type value = entry.Value;
					if (key.IsAssignableFrom(providerType))
					{
						result = value;
					}
				}
			}
			// Activator needs a constructor taking the PowerProvider, as both shown controls have;
			// if the type is not a MyPowerProviderControl, `as` yields null and the method returns
			// false.
			control = ((result != null) ? (Activator.CreateInstance(result, powerProvider) as MyPowerProviderControl) : null);
			return control != null;
		}
	}
}
