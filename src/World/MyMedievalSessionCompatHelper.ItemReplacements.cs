using System;
using System.Security;
using Medieval.GUI;
using Medieval.ObjectBuilders;
using Medieval.ObjectBuilders.Components;
using Medieval.ObjectBuilders.Definitions;
using Medieval.ObjectBuilders.Definitions.Components.Crafting;
using Medieval.ObjectBuilders.Definitions.Equipment;
using Medieval.ObjectBuilders.Definitions.Items;
using Medieval.ObjectBuilders.GUI;
using Sandbox;
using Sandbox.Definitions;
using Sandbox.Definitions.Equipment;
using Sandbox.Engine.Multiplayer;
using Sandbox.Engine.Networking;
using Sandbox.Game;
using Sandbox.Game.Components;
using Sandbox.Game.Entities;
using Sandbox.Game.Entities.Character;
using Sandbox.Game.GUI;
using Sandbox.Game.Gui;
using Sandbox.Game.Inventory;
using Sandbox.Game.Localization;
using Sandbox.Game.Multiplayer;
using Sandbox.Game.World;
using Sandbox.Graphics.GUI;
using VRage;
using VRage.Audio;
using VRage.Game;
using VRage.Game.Entity;
using VRage.Game.Entity.UseObject;
using VRage.Library.Collections;
using VRage.Library.Utils;
using VRage.ModAPI;
using VRage.Network;
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Inventory;
using VRage.Scene;
using VRage.Session;
using VRageMath;

namespace Medieval.World
{
	public partial class MyMedievalSessionCompatHelper : MySessionCompatHelper
	{
		/// <summary>
		/// Pairs a multiblock definition with the definition of its origin block. Both fields are
		/// set only through the constructor.
		/// </summary>
		struct MyMultiblockDefIdCompat
		{
			private MyDefinitionId MultiblockDefinitionId;

			private MyDefinitionId OriginBlockDefinitionId;

			public MyMultiblockDefIdCompat(MyDefinitionId multiblockDefinitionId, MyDefinitionId originBlockDefinitionId)
			{
				MultiblockDefinitionId = multiblockDefinitionId;
				OriginBlockDefinitionId = originBlockDefinitionId;
			}
		}

#if DUPLICATE_OF_MAIN_FILE
		public static readonly Version MechanicalBlocksAndPlayerSaving = new Version(0, 6, 1, 0);

		private static readonly Version m_corpsesVersion = new Version(0, 6, 2, 0);

		private static readonly Version m_newStatSystem = new Version(0, 6, 3, 0);

		private static readonly Version m_gridRefactorAndWorldChunking = new Version(0, 7, 0, 0);

		private static readonly Version m_zeroPointSevenPointOne = new Version(0, 7, 1, 0);

#endif
		private static readonly Version m_zeroPointSixPointFour = new Version(0, 6, 4, 0);

		/// <summary>
		/// Rebuilds the map from retired item ids to their current ones. Keys and values are full
		/// definition ids, so a name only matches when its type matches too. A replacement may also
		/// change the type, as the torch entries do.
		/// </summary>
		private void InitItemReplacements()
		{
			// Clearing first lets this run more than once without keeping entries from an earlier
			// run.
			m_itemReplacement.Clear();
			m_itemReplacement[new MyDefinitionId(typeof(MyObjectBuilder_InventoryItem), "DeerSkin")] = new MyDefinitionId(typeof(MyObjectBuilder_InventoryItem), "PeltDeer");
			m_itemReplacement[new MyDefinitionId(typeof(MyObjectBuilder_InventoryItem), "FlaxStraws")] = new MyDefinitionId(typeof(MyObjectBuilder_InventoryItem), "StrawsFlax");
			m_itemReplacement[new MyDefinitionId(typeof(MyObjectBuilder_InventoryItem), "WheatStraws")] = new MyDefinitionId(typeof(MyObjectBuilder_InventoryItem), "StrawsWheat");
			m_itemReplacement[new MyDefinitionId(typeof(MyObjectBuilder_InventoryItem), "WheatFlourSack")] = new MyDefinitionId(typeof(MyObjectBuilder_InventoryItem), "FlourWheat");
			m_itemReplacement[new MyDefinitionId(typeof(MyObjectBuilder_InventoryItem), "LinenString")] = new MyDefinitionId(typeof(MyObjectBuilder_InventoryItem), "StringLinen");
			m_itemReplacement[new MyDefinitionId(typeof(MyObjectBuilder_InventoryItem), "MetalParts")] = new MyDefinitionId(typeof(MyObjectBuilder_InventoryItem), "PartsMetal");
			m_itemReplacement[new MyDefinitionId(typeof(MyObjectBuilder_InventoryItem), "WoodenSticks")] = new MyDefinitionId(typeof(MyObjectBuilder_InventoryItem), "Sticks");
			m_itemReplacement[new MyDefinitionId(typeof(MyObjectBuilder_InventoryItem), "ScrapWoodBranches")] = new MyDefinitionId(typeof(MyObjectBuilder_InventoryItem), "BranchesConiferous");
			m_itemReplacement[new MyDefinitionId(typeof(MyObjectBuilder_InventoryItem), "Log250cm")] = new MyDefinitionId(typeof(MyObjectBuilder_InventoryItem), "Log");
			// The indexer keeps the last value written for a key. The BrokenSword entry further
			// down therefore wins, and BrokenSword ends up mapped to SwordBroken.
			m_itemReplacement[new MyDefinitionId(typeof(MyObjectBuilder_HandItem), "BrokenSword")] = new MyDefinitionId(typeof(MyObjectBuilder_HandItem), "SwordRustedBroken");
			m_itemReplacement[new MyDefinitionId(typeof(MyObjectBuilder_InventoryItem), "IronIngot")] = new MyDefinitionId(typeof(MyObjectBuilder_InventoryItem), "IngotIron");
			m_itemReplacement[new MyDefinitionId(typeof(MyObjectBuilder_InventoryItem), "StoneOreSmall")] = new MyDefinitionId(typeof(MyObjectBuilder_InventoryItem), "StoneSmall");
			m_itemReplacement[new MyDefinitionId(typeof(MyObjectBuilder_InventoryItem), "LargeStone")] = new MyDefinitionId(typeof(MyObjectBuilder_InventoryItem), "StoneLarge");
			m_itemReplacement[new MyDefinitionId(typeof(MyObjectBuilder_InventoryItem), "IronOre")] = new MyDefinitionId(typeof(MyObjectBuilder_InventoryItem), "OreIron");
			// Both retired torch ids, of equipment-item type, map to the same hand-item torch.
			m_itemReplacement[new MyDefinitionId(typeof(MyObjectBuilder_EquipmentItem), "HandTorchItem")] = new MyDefinitionId(typeof(MyObjectBuilder_HandItem), "Torch");
			m_itemReplacement[new MyDefinitionId(typeof(MyObjectBuilder_EquipmentItem), "Torch")] = new MyDefinitionId(typeof(MyObjectBuilder_HandItem), "Torch");
			// SwordBroken is itself a key here. Any id that maps to SwordBroken needs a second
			// lookup to reach SwordRustedBroken.
			m_itemReplacement[new MyDefinitionId(typeof(MyObjectBuilder_HandItem), "SwordBroken")] = new MyDefinitionId(typeof(MyObjectBuilder_HandItem), "SwordRustedBroken");
			m_itemReplacement[new MyDefinitionId(typeof(MyObjectBuilder_HandItem), "StoneAxe")] = new MyDefinitionId(typeof(MyObjectBuilder_HandItem), "AxeStone");
			m_itemReplacement[new MyDefinitionId(typeof(MyObjectBuilder_HandItem), "Axe")] = new MyDefinitionId(typeof(MyObjectBuilder_HandItem), "AxeIron");
			m_itemReplacement[new MyDefinitionId(typeof(MyObjectBuilder_HandItem), "BrokenSword")] = new MyDefinitionId(typeof(MyObjectBuilder_HandItem), "SwordBroken");
			m_itemReplacement[new MyDefinitionId(typeof(MyObjectBuilder_HandItem), "Crossbow")] = new MyDefinitionId(typeof(MyObjectBuilder_HandItem), "CrossbowSteel");
			m_itemReplacement[new MyDefinitionId(typeof(MyObjectBuilder_HandItem), "WoodenMallet")] = new MyDefinitionId(typeof(MyObjectBuilder_HandItem), "HammerWood");
			m_itemReplacement[new MyDefinitionId(typeof(MyObjectBuilder_HandItem), "Hammer")] = new MyDefinitionId(typeof(MyObjectBuilder_HandItem), "HammerIron");
			m_itemReplacement[new MyDefinitionId(typeof(MyObjectBuilder_HandItem), "LandscapeStakeItem")] = new MyDefinitionId(typeof(MyObjectBuilder_HandItem), "LandscapeStake");
			m_itemReplacement[new MyDefinitionId(typeof(MyObjectBuilder_HandItem), "Club")] = new MyDefinitionId(typeof(MyObjectBuilder_HandItem), "ClubWood");
			m_itemReplacement[new MyDefinitionId(typeof(MyObjectBuilder_HandItem), "Mace")] = new MyDefinitionId(typeof(MyObjectBuilder_HandItem), "ClubStudded");
			m_itemReplacement[new MyDefinitionId(typeof(MyObjectBuilder_HandItem), "Pickaxe")] = new MyDefinitionId(typeof(MyObjectBuilder_HandItem), "PickaxeIron");
			m_itemReplacement[new MyDefinitionId(typeof(MyObjectBuilder_HandItem), "Plow")] = new MyDefinitionId(typeof(MyObjectBuilder_HandItem), "PlowIron");
			m_itemReplacement[new MyDefinitionId(typeof(MyObjectBuilder_HandItem), "WoodenShovel")] = new MyDefinitionId(typeof(MyObjectBuilder_HandItem), "ShovelWood");
			m_itemReplacement[new MyDefinitionId(typeof(MyObjectBuilder_HandItem), "IronShovel")] = new MyDefinitionId(typeof(MyObjectBuilder_HandItem), "ShovelIron");
			m_itemReplacement[new MyDefinitionId(typeof(MyObjectBuilder_HandItem), "Sword")] = new MyDefinitionId(typeof(MyObjectBuilder_HandItem), "SwordIron");
			m_itemReplacement[new MyDefinitionId(typeof(MyObjectBuilder_HandItem), "FierySword")] = new MyDefinitionId(typeof(MyObjectBuilder_HandItem), "SwordFiery");
			m_itemReplacement[new MyDefinitionId(typeof(MyObjectBuilder_ConsumableItem), "RoastMeat")] = new MyDefinitionId(typeof(MyObjectBuilder_ConsumableItem), "MeatRoasted");
			m_itemReplacement[new MyDefinitionId(typeof(MyObjectBuilder_ConsumableItem), "ShroomSteak")] = new MyDefinitionId(typeof(MyObjectBuilder_ConsumableItem), "SteakWithMushrooms");
			m_itemReplacement[new MyDefinitionId(typeof(MyObjectBuilder_ConsumableItem), "MushroomSoup")] = new MyDefinitionId(typeof(MyObjectBuilder_ConsumableItem), "SoupMushroom");
			// All four map pieces collapse into one MapPiece id, so their individual identity is
			// not kept.
			m_itemReplacement[new MyDefinitionId(typeof(MyObjectBuilder_InventoryItem), "MapPiece_1of4")] = new MyDefinitionId(typeof(MyObjectBuilder_InventoryItem), "MapPiece");
			m_itemReplacement[new MyDefinitionId(typeof(MyObjectBuilder_InventoryItem), "MapPiece_2of4")] = new MyDefinitionId(typeof(MyObjectBuilder_InventoryItem), "MapPiece");
			m_itemReplacement[new MyDefinitionId(typeof(MyObjectBuilder_InventoryItem), "MapPiece_3of4")] = new MyDefinitionId(typeof(MyObjectBuilder_InventoryItem), "MapPiece");
			m_itemReplacement[new MyDefinitionId(typeof(MyObjectBuilder_InventoryItem), "MapPiece_4of4")] = new MyDefinitionId(typeof(MyObjectBuilder_InventoryItem), "MapPiece");
			m_itemReplacement[new MyDefinitionId(typeof(MyObjectBuilder_InventoryItem), "MapPiece_4of4")] = new MyDefinitionId(typeof(MyObjectBuilder_InventoryItem), "MapPiece");
			// Three map variants share the single MapTreasure id.
			m_itemReplacement[new MyDefinitionId(typeof(MyObjectBuilder_TreasureMapItemDefinition), "JourneymansMap")] = new MyDefinitionId(typeof(MyObjectBuilder_TreasureMapItemDefinition), "MapTreasure");
			m_itemReplacement[new MyDefinitionId(typeof(MyObjectBuilder_TreasureMapItemDefinition), "ScribesMap")] = new MyDefinitionId(typeof(MyObjectBuilder_TreasureMapItemDefinition), "MapTreasure");
			m_itemReplacement[new MyDefinitionId(typeof(MyObjectBuilder_TreasureMapItemDefinition), "TradersMap")] = new MyDefinitionId(typeof(MyObjectBuilder_TreasureMapItemDefinition), "MapTreasure");
		}
	}
}
