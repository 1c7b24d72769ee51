using System.Collections.Generic;
using ObjectBuilders.Definitions;
using Sandbox;
using Sandbox.Definitions.Components.Character;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.ObjectBuilder;
using VRageMath;
using MyObjectBuilder_MedievalCharacterPickupComponentDefinition = ObjectBuilders.Definitions.MyObjectBuilder_MedievalCharacterPickupComponentDefinition;

namespace Medieval.Definitions
{
	/// <summary>
	/// Pickup times and tool blacklists are kept per exact definition and per object builder type;
	/// exact entries win over type entries on lookup.
	/// </summary>
	[MyDefinitionType(typeof(MyObjectBuilder_MedievalCharacterPickupComponentDefinition))]
	public class MyMedievalCharacterPickupComponentDefinition : MyCharacterPickupComponentDefinition
	{
		private Dictionary<MyDefinitionId, int> m_itemPickupTimes;
		private Dictionary<MyObjectBuilderType, int> m_objectTypePickupTimes;
		private HashSet<MyDefinitionId> m_blacklistedTools;
		private HashSet<MyObjectBuilderType> m_blacklistedToolTypes;

		public Vector2 WheelPosition = new Vector2(0.5f, 0.45f);
		public string WheelTexture = "Textures\\GUI\\Icons\\ProgressCircle128.dds";
		public int WheelSize = 128;
		public float WheelRadiansPerSecond = 6.28f;
		public float WheelScale = 0.36f;

		public MyMedievalCharacterPickupComponentDefinition()
		{
			// The supplied comparers are used so definition ids and builder types hash by their
			// own equality rules.
			m_itemPickupTimes = new Dictionary<MyDefinitionId, int>(MyDefinitionId.Comparer);
			m_objectTypePickupTimes = new Dictionary<MyObjectBuilderType, int>(MyObjectBuilderType.Comparer);
			m_blacklistedTools = new HashSet<MyDefinitionId>();
			m_blacklistedToolTypes = new HashSet<MyObjectBuilderType>();
		}

		protected override void Init(MyObjectBuilder_DefinitionBase builder)
		{
			base.Init(builder);
			var definition = builder as MyObjectBuilder_MedievalCharacterPickupComponentDefinition;
			if (definition != null)
			{
				if (definition.PickableItems != null)
				{
					foreach (var item in definition.PickableItems)
					{
						MyObjectBuilderType type;
						if (item.TypeId != null)
						{
							type = MyObjectBuilderType.Parse(item.TypeId);
						}
						else
						{
							// A pickable item without a type cannot be grouped, so loading stops
							// with an exception after the error is logged.
							var message = $"\"TypeId\" must be defined in a pickable item for {builder.Id}";
							MySandboxGame.Log.WriteLine(message);
							throw new System.ArgumentException(message);
						}

						if (item.SubtypeId != null)
						{
							// Exact Defintion held
							m_itemPickupTimes.Add(new MyDefinitionId(type, item.SubtypeId), item.PickupTime);
						}
						else
						{
							// Entire Type of item grouping
							m_objectTypePickupTimes.Add(type, item.PickupTime);
						}
					}
				}

				if (definition.ToolBlacklist != null)
				{
					foreach (var item in definition.ToolBlacklist)
					{
						MyObjectBuilderType type;
						if (item.TypeId != null)
						{
							type = MyObjectBuilderType.Parse(item.TypeId);
						}
						else
						{
							// Tool blacklist entries reuse the pickable item message, so a missing
							// type here logs the same text.
							var message = $"\"TypeId\" must be defined in a pickable item for {builder.Id}";
							MySandboxGame.Log.WriteLine(message);
							throw new System.ArgumentException(message);
						}

						if (item.SubtypeId != null)
						{
							// Exact Defintion held
							m_blacklistedTools.Add(new MyDefinitionId(type, item.SubtypeId));
						}
						else
						{
							// Entire Type of item grouping
							m_blacklistedToolTypes.Add(type);
						}
					}
				}

				// Wheel Defintions
				{
					// Wheel values are read unconditionally, so the builder must always carry a
					// Wheel entry or this throws.
					WheelPosition = new Vector2(definition.Wheel.PosX, definition.Wheel.PosY);
					WheelTexture = definition.Wheel.Texture;
					WheelSize = definition.Wheel.Size;
					WheelScale = definition.Wheel.Scale;
					WheelRadiansPerSecond = definition.Wheel.RadiansPerSecond;
				}
			}
		}

		/// <summary>
		/// Checks type based pickup times, parent class types are checked until a derived type is found.
		/// for performance of subsequent lookups the type is added immediately under the derived types
		/// definition.
		/// </summary>
		public bool GetPickupTime(MyObjectBuilderType objectType, out int pickupTime)
		{
			// The walk goes from the given type up through its base types, so a time set on a base
			// type covers every derived type.
			System.Type type = objectType;
			for (System.Type currentType = type; currentType != null; currentType = currentType.BaseType)
			{
				if (m_objectTypePickupTimes.TryGetValue(currentType, out pickupTime))
				{
					// Caching the inherited value under the derived type makes the next lookup a
					// single hit; an exact match needs no entry.
					if(currentType != type)
						m_objectTypePickupTimes.Add(objectType, pickupTime);

					return true;
				}
			}

			pickupTime = 0;
			return false;
		}

		/// <summary>
		/// Checks ID based lookup times, if not found we fall back to type grouping
		/// </summary>
		public bool GetPickupTime(MyDefinitionId itemDefinitionId, out int pickupTime)
		{
			if (m_itemPickupTimes.TryGetValue(itemDefinitionId, out pickupTime))
			{
				return true;
			}
			else if (GetPickupTime(itemDefinitionId.TypeId, out pickupTime))
			{
				return true;
			}

			pickupTime = 0;
			return false;
		}

		/// <summary>
		/// Checks the type based blacklist, parent class types are checked until a blacklisted type is found.
		/// for performance of subsequent lookups the type is added to the blacklisted types.
		/// </summary>
		public bool IsToolBlacklisted(MyObjectBuilderType objectType)
		{
			System.Type type = objectType;
			for (System.Type currentType = type; currentType != null; currentType = currentType.BaseType)
			{
				if (m_blacklistedToolTypes.Contains(currentType))
				{
					// The derived type is added so later checks stop at the first step of the
					// walk.
					if (currentType != type)
						m_blacklistedToolTypes.Add(objectType);

					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Checks ID based lookup, if not found we fall back to type grouping
		/// </summary>
		public bool IsToolBlacklisted(MyDefinitionId id)
		{
			return m_blacklistedTools.Contains(id) || IsToolBlacklisted(id.TypeId);
		}
	}
}
