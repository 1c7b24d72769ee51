/*
 * Marks a control class with the provider component type it displays; the indexer reads Key to
 * build the factory's lookup table.
 */
using System;
using VRage.Meta;

namespace Medieval.GUI.Ingame.Crafting
{

	[AttributeUsage(AttributeTargets.Class)]
	public class PowerProviderControlAttribute : Attribute, IMyKeyAttribute<Type>
	{
		public Type PowerProviderType
		{
			get;
			private set;
		}

		/// <summary>
		/// Exposes the provider type as the index key.
		/// </summary>
		Type IMyKeyAttribute<Type>.Key => PowerProviderType;

		public PowerProviderControlAttribute(Type powerProviderType)
		{
			PowerProviderType = powerProviderType;
		}
	}
}
