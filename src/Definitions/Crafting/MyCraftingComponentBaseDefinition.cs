/*
 * Turns crafting component object builders into runtime definitions. The base class hashes the
 * inventory and text names and fills unset options with defaults: speed 1, no inventory
 * constraint, prerequisites returned on cancel, and no power. It logs an error, without failing,
 * when the input or output inventory is missing or both share a name. The autonomous subclass
 * splits its accepted toolhead entries into concrete definition ids and item tag subtypes. The
 * queued subclass resolves its category ids through the definition manager. Each subclass calls
 * base Init first, so the shared fields are set before its own checks run.
 */
using System;
using System.Collections.Generic;
using Medieval.ObjectBuilders.Definitions.Crafting;
using VRage.Components;
using VRage.Definitions;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Definitions.Inventory;
using VRage.Serialization;
using VRage.Utils;

namespace Medieval.Definitions.Crafting
{
    /// <summary>
    /// Definition used by MyCraftingComponentAutonomous
    /// </summary>
    [MyDefinitionType(typeof(MyObjectBuilder_CraftingComponentAutonomousDefinition))]
    public class MyCraftingComponentAutonomousDefinition : MyCraftingComponentBaseDefinition
    {
        /// <summary>
        /// Holds concrete toolhead definition ids, taken from entries whose type is anything other
        /// than the item tag definition type.
        /// </summary>
        public HashSet<MyDefinitionId> AcceptedToolheads = new HashSet<MyDefinitionId>();
        /// <summary>
        /// Holds the subtype hashes of item tags; any item carrying one of these tags is accepted
        /// as a toolhead.
        /// </summary>
        public HashSet<MyStringHash> AcceptedToolheadTags = new HashSet<MyStringHash>();
        public MyStringHash ToolheadInventory;

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);

            var objBuilder = (MyObjectBuilder_CraftingComponentAutonomousDefinition)builder;

            // A null or empty list aborts loading, so a loaded autonomous definition always has at
            // least one accepted entry.
            if (objBuilder.AcceptedToolheads == null || objBuilder.AcceptedToolheads.Count == 0)
            {
                throw new MyDefinitionException($"Crafting component autonomous definition {Id} has no acceptable toolheads defined!");
            }

            foreach (DefinitionTagId acceptedDefnitionId in objBuilder.AcceptedToolheads)
            {
                if (acceptedDefnitionId.IsValid())
                {
                    // can't use 'is' here because 'is' doesn't work for conversion operators
                    MyDefinitionId definitionOrTagId = acceptedDefnitionId;
                    // Example: an entry whose TypeId is the item tag type with subtype "Axe" adds
                    // the hash of "Axe" to AcceptedToolheadTags. Any other type adds the full id
                    // to AcceptedToolheads.
                    if (definitionOrTagId.TypeId == typeof(MyObjectBuilder_ItemTagDefinition))
                    {
                        AcceptedToolheadTags.Add(definitionOrTagId.SubtypeId);
                    }
                    else
                    {
                        AcceptedToolheads.Add(definitionOrTagId);
                    }
                }
                else
                {
                    // Throws on the first invalid entry; the entries before it are already in the
                    // sets.
                    throw new MyDefinitionException("Definition id or tag is invalid for one of the toolheads.");
                }
            }
            // A null name is replaced before hashing, so the hash call never receives null.
            ToolheadInventory = MyStringHash.GetOrCompute(objBuilder.ToolheadInventory ?? string.Empty);
        }
    }
    
    /// <summary>
    /// Definition used by MyCraftingComponentQueued
    /// </summary>
    [MyDefinitionType(typeof(MyObjectBuilder_CraftingComponentQueuedDefinition))]
    [MyDependency(typeof(MyCraftingCategoryDefinition))] //Creating a category dependency to make sure it is loaded before we run
    public class MyCraftingComponentQueuedDefinition : MyCraftingComponentBaseDefinition
    {
        /// <summary>
        /// Capacity of the production queue; it becomes 4 when the builder leaves it unset.
        /// </summary>
        public int ProductionQueueSize;
        /// <summary>
        /// Holds resolved category definitions rather than ids; the MyDependency attribute makes
        /// category definitions load first so the lookups below can find them.
        /// </summary>
        public readonly HashSet<MyCraftingCategoryDefinition> CraftingCategories = new HashSet<MyCraftingCategoryDefinition>();

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);

            var objBuilder = (MyObjectBuilder_CraftingComponentQueuedDefinition)builder;

            ProductionQueueSize = objBuilder.ProductionQueueSize ?? 4;

            // The check counts listed ids, not resolved ones, so it runs before any lookup.
            if (objBuilder.CraftingCategories == null || objBuilder.CraftingCategories.Count == 0)
            {
                throw new MyDefinitionException($"Crafting component definition {Id} has no crafting categories defined!");
            }

            foreach (var category in objBuilder.CraftingCategories)
            {
                var categoryDefinition = MyDefinitionManager.Get<MyCraftingCategoryDefinition>(category);
                // Ids that do not resolve are dropped without a log, so the set can end up empty
                // even though the builder listed categories.
                if (categoryDefinition != null) 
                    CraftingCategories.Add(categoryDefinition);
            }
        }
    }

    /// <summary>
    /// Shared settings for crafting components: where items are crafted, taken from and put into,
    /// plus speed, power and cancel behaviour.
    /// </summary>
    [MyDefinitionType(typeof(MyObjectBuilder_CraftingComponentBaseDefinition))]
    public class MyCraftingComponentBaseDefinition : MyEntityComponentDefinition
    {
        public MyStringId CraftString { get; private set; }
        public MyStringId CraftingString { get; private set; }

        /// <summary>
        /// Names of the entity inventories, stored as hashes so they compare quickly against
        /// inventory ids.
        /// </summary>
        public MyStringHash CraftingInventory;
        public MyStringHash InputInventory;
        public MyStringHash OutputInventory;

        public float CraftingSpeedMultiplier;
        public bool ConstrainInventory;
        public bool ReturnPrerequisitesOnCancel;

        public MyObjectBuilder_CraftingComponentBaseDefinition.MyPowerProviderRequired PowerRequired;

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);

            var objBuilder = (MyObjectBuilder_CraftingComponentBaseDefinition)builder;

            CraftingSpeedMultiplier = objBuilder.CraftingSpeedMultiplier ?? 1.0f;
            CraftingInventory = MyStringHash.GetOrCompute(objBuilder.CraftingInventory);
            InputInventory = MyStringHash.GetOrCompute(objBuilder.InputInventory);
            OutputInventory = MyStringHash.GetOrCompute(objBuilder.OutputInventory);
            ConstrainInventory = objBuilder.ConstrainInventory ?? false;
            // Defaults to true when unset, unlike ConstrainInventory, which defaults to false.
            ReturnPrerequisitesOnCancel = objBuilder.ReturnPrerequisitesOnCancel ?? true;
            PowerRequired = objBuilder.PowerRequired ?? MyObjectBuilder_CraftingComponentBaseDefinition.MyPowerProviderRequired.None;
            CraftString = MyStringId.GetOrCompute(objBuilder.CraftString);
            CraftingString = MyStringId.GetOrCompute(objBuilder.CraftingString);

            // The check compares the inventory strings, so identical input and output names are
            // reported too. It only logs, so the definition still loads.
            if (InputInventory == MyStringHash.NullOrEmpty || OutputInventory == MyStringHash.NullOrEmpty || InputInventory.String == OutputInventory.String)
            {
                MyDefinitionBase.Log.Error($"Missing input inventory, output inventory or both on crafting component {objBuilder.Id}");
            }
        }
    }
}
