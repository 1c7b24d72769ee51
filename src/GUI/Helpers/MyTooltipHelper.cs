/*
 * Builds rich tooltips for definitions shown in the game GUI by appending titled lines to a
 * MyTooltip passed in or created here. CreateTooltip starts a tooltip with a title, description
 * and interaction hints, and callers then add item-specific sections: consumable stat and effect
 * changes, projectile damage, or weapon, shield and timed-durability stats. Each section looks up
 * stat and effect definitions through MyDefinitionManager, turns them into localized lines via
 * MyTexts and usually opens with a blank separator line. No state is kept between calls; each
 * method only appends to the tooltip it is given.
 */
using Sandbox.Definitions;
using Sandbox.Definitions.Components.Entity.Stats;
using Sandbox.Definitions.Components.Entity.Stats.Effects;
using Sandbox.Definitions.Inventory;
using Sandbox.Engine.Utils;
using Sandbox.Graphics.GUI;
using Sandbox.Game.World;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using VRage;
using VRage.Definitions.Grid;
using VRage.Definitions.Inventory;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.Game.Entity;
using VRage.ObjectBuilder;
using VRage.Utils;
using VRageMath;
using Medieval.Definitions.Combat;
using Medieval.Definitions.Components;
using Medieval.Definitions.Inventory;
using Medieval.Definitions.Block;

namespace Medieval.GUI.Helpers
{
    /// <summary>
    /// Stateless helper; each method either returns a new tooltip or appends to the caller's, so
    /// calling order on one tooltip decides section order.
    /// </summary>
    public static class MyTooltipHelper
    {
        /// <summary>
        /// Bit flags choosing which base sections CreateTooltip writes; values combine with bitwise
        /// OR and are tested with HasFlag.
        /// </summary>
        [Flags]
        public enum MyTooltipFlags
        {
            DisplayName = 0x01,
            Description = 0x02,
            Interaction = 0x04,
            /// <summary>
            /// Equals DisplayName | Description (0x01 | 0x02), so title and description are shown
            /// without the interaction hints.
            /// </summary>
            VisualBase = 0x03,
            /// <summary>
            /// Equals all three single flags (0x01 | 0x02 | 0x04) and is the default for
            /// CreateTooltip.
            /// </summary>
            Full = 0x07
        }

        /// <summary>
        /// Returns null for a null definition, otherwise a new tooltip with the sections selected
        /// by flags and then, when enabled, debug lines for the definition's id.
        /// </summary>
        public static MyTooltip CreateTooltip(MyVisualDefinitionBase definition, MyTooltipFlags flags = MyTooltipFlags.Full)
        {
            if (definition == null)
                return null;

            MyTooltip tooltip = new MyTooltip();
            string displayName = definition.DisplayNameText;
            if (flags.HasFlag(MyTooltipFlags.DisplayName))
                tooltip.AddTitle(displayName);
            if (flags.HasFlag(MyTooltipFlags.Description))
                if (!String.IsNullOrEmpty(definition.DescriptionText))
                    tooltip.AddLine(definition.DescriptionText);
            if (flags.HasFlag(MyTooltipFlags.Interaction))
            {
                // Blank line separating the interaction hints from the description above.
                tooltip.AddLine("");
                // The inventory hints are only added in creative mode; the toolbar hint below is
                // added in every mode.
                if (MySession.Static.CreativeMode)
                {
                    // Large grid definitions are always built from their components
                    var blockDef = definition as MyBuildableBlockDefinition;
                    // Only buildable blocks have grid data, so any other definition skips the
                    // lookup and leaves gridFamilyDef null.
                    var gridFamilyDef = blockDef != null ? MyDefinitionManager.Get<MyGridFamilyDefinition>(blockDef.GridDataDefinitionId) : null;
                    // Large-grid blocks get the components hint; other blocks and inventory items
                    // get the stack hint; any other definition gets no creative hint.
                    if (gridFamilyDef != null && gridFamilyDef.SizeTag == MyGridFamilyDefinition.LargeGridTag)
                        tooltip.AddLine(MyTexts.GetString(MyMedievalTexts.ToolbarItem_Tooltip_AddBlockComponentsToInventory));
                    else if (blockDef != null || definition is MyInventoryItemDefinition)
                        tooltip.AddLine(MyTexts.GetString(MyMedievalTexts.ToolbarItem_Tooltip_AddStackToInventory));
                }
                tooltip.AddLine(MyTexts.GetString(MyMedievalTexts.ToolbarItem_Tooltip_PutOnToolbar));
            }
            // Runs whatever the flags are; AddDebugTooltipLines itself returns early unless the
            // non-public GUI setting is on.
            AddDebugTooltipLines(tooltip, definition.Id);
            return tooltip;
        }

        /// <summary>
        /// Appends yellow debug-font lines with the definition id, the item's tags if any, and the
        /// mod package name when the definition does not come from the main package; does nothing
        /// when the tooltip or definition is null or the id type is invalid.
        /// </summary>
        public static void AddAdvancedTooltipInfo(MyTooltip tooltip, MyVisualDefinitionBase definition)
        {
            if (tooltip == null || definition == null || definition.Id.TypeId == MyObjectBuilderType.Invalid)
                return;
            tooltip.AddLine("");
            tooltip.AddLine($"[Id: {definition.Id.ToString()}]", 0.8f, MyGuiConstants.DEBUG_FONT_ID, Color.Yellow);
            // Tags are only shown for inventory item definitions with at least one tag, joined
            // with ", ".
            if (definition is MyInventoryItemDefinition item && item.Tags != null && item.Tags.Count > 0)
                tooltip.AddLine($"[Tags: {String.Join(", ", item.Tags.Select((tag) => tag.String))}]", 0.8f, MyGuiConstants.DEBUG_FONT_ID, Color.Yellow);
            if (definition.Package != null && !definition.Package.IsMain)
                tooltip.AddLine($"[Mod: {definition.Package.Name}]", 0.8f, MyGuiConstants.DEBUG_FONT_ID, Color.Yellow);
        }

        /// <summary>
        /// Like AddAdvancedTooltipInfo but keyed by a bare id and gated by the non-public GUI
        /// setting instead of an id check; it shows no mod line.
        /// </summary>
        public static void AddDebugTooltipLines(MyTooltip tooltip, MyDefinitionId id)
        {
            if (!MyFakes.ENABLE_NON_PUBLIC_GUI_ELEMENTS || tooltip == null)
                return;
            tooltip.AddLine("");
            tooltip.AddLine($"[Id: {id.ToString()}]", 0.8f, MyGuiConstants.DEBUG_FONT_ID, Color.Yellow);
            {
                // Resolves the id to an inventory item definition so tags can be shown even when
                // the caller only has the id; a null result just skips the tags line.
                var inventoryItem = MyInventoryItemAdapter.GetDefinition(id);
                if (inventoryItem != null && inventoryItem.Tags != null && inventoryItem.Tags.Count > 0)
                    tooltip.AddLine($"[Tags: {String.Join(", ", inventoryItem.Tags.Select((tag) => tag.String))}]", 0.8f, MyGuiConstants.DEBUG_FONT_ID, Color.Yellow);
            }
        }

        /// <summary>
        /// Appends a stats section and then added and removed effect sections for a consumable;
        /// each section, including its blank separator and header, is written only when it has at
        /// least one line.
        /// </summary>
        public static void AddConsumableItemLines(MyTooltip tooltip, MyConsumableItemDefinition item)
        {
            if (tooltip == null || item == null)
                return;
            // Lines are collected first so the header is only written when at least one public
            // stat exists.
            var statsLines = new List<String>();

            foreach (var statValue in item.Stats)
            {
                // Stats with no definition, or whose definition is not public, are left out;
                // values are formatted with one decimal, e.g. 12.345 becomes "12.3".
                var statDefinition = MyDefinitionManager.Get<MyEntityStatDefinition>(statValue.Name, false);
                if (statDefinition != null && statDefinition.Public)
                    statsLines.Add($"{statDefinition.DisplayNameText}: {statValue.Value.ToString("0.0")}");
            }

            if (statsLines.Count > 0)
            {
                tooltip.AddLine("");
                tooltip.AddLine(MyTexts.GetString(MyMedievalTexts.Inventory_ItemTooltip_AffectsStats));
                foreach (var line in statsLines)
                    tooltip.AddLine(line);
            }

            // Each operation sorts into the added or removed list: Add goes to added, Remove to
            // removed, and RemoveAdd puts the removed effect in removed and its ReplaceEffect, if
            // any, in added.
            if (item.Effects.Count > 0)
            {
                var addEffectLines = new List<String>();
                var removeEffectLines = new List<String>();
                // Shared across branches and reassigned before each use, so a failed lookup gives
                // null rather than a stale value.
                MyEntityEffectDefinition effect = null;
                foreach (var effectOperation in item.Effects)
                {
                    if (effectOperation.Operation == MyEffectOperation.Operations.Add)
                    {
                        effect = MyDefinitionManager.Get<MyEntityEffectDefinition>(effectOperation.EffectId);
                        if (effect != null && effect.Public)
                            addEffectLines.Add($"{effect.DisplayNameText}: {effect.DescriptionText}");
                    }
                    else if (effectOperation.Operation == MyEffectOperation.Operations.Remove)
                    {
                        // A removal by category adds a formatted category line in addition to any
                        // line for the specific effect id, so one operation may give two lines.
                        if (effectOperation.Category != MyStringHash.NullOrEmpty)
                            removeEffectLines.Add(String.Format(MyTexts.GetString(MyMedievalTexts.Inventory_ItemTooltip_RemovesEffects_Category), effectOperation.Category.String));
                        effect = MyDefinitionManager.Get<MyEntityEffectDefinition>(effectOperation.EffectId);
                        if (effect != null && effect.Public)
                            removeEffectLines.Add($"{effect.DisplayNameText}: {effect.DescriptionText}");
                    }
                    else if (effectOperation.Operation == MyEffectOperation.Operations.RemoveAdd)
                    {
                        // Same category and effect handling as the Remove branch; only the
                        // replacement step below is extra.
                        if (effectOperation.Category != MyStringHash.NullOrEmpty)
                            removeEffectLines.Add(String.Format(MyTexts.GetString(MyMedievalTexts.Inventory_ItemTooltip_RemovesEffects_Category), effectOperation.Category.String));
                        effect = MyDefinitionManager.Get<MyEntityEffectDefinition>(effectOperation.EffectId);
                        if (effect != null && effect.Public)
                            removeEffectLines.Add($"{effect.DisplayNameText}: {effect.DescriptionText}");
                        // The replacement effect is listed under added effects, so a RemoveAdd can
                        // show up in both sections.
                        if (effectOperation.ReplaceEffect.HasValue)
                        {
                            effect = MyDefinitionManager.Get<MyEntityEffectDefinition>(effectOperation.ReplaceEffect.Value);
                            if (effect != null && effect.Public)
                                addEffectLines.Add($"{effect.DisplayNameText}: {effect.DescriptionText}");
                        }
                    }
                }

                // Added effects are written before removed effects, each under its own header and
                // separator.
                if (addEffectLines.Count > 0)
                {
                    tooltip.AddLine("");
                    tooltip.AddLine(MyTexts.GetString(MyMedievalTexts.Inventory_ItemTooltip_AddsEffects));
                    foreach (var line in addEffectLines)
                        tooltip.AddLine(line);
                }

                if (removeEffectLines.Count > 0)
                {
                    tooltip.AddLine("");
                    tooltip.AddLine(MyTexts.GetString(MyMedievalTexts.Inventory_ItemTooltip_RemovesEffects));
                    foreach (var line in removeEffectLines)
                        tooltip.AddLine(line);
                }
            }
        }

        /// <summary>
        /// Running minimum and maximum cost of one stat across all melee hits; a reference type so
        /// the dictionary entry is updated in place.
        /// </summary>
        class StatCost
        {
            public float Min;
            public float Max;
        }

        /// <summary>
        /// Folds one hit into the running totals: widens the damage range, widens the cost range of
        /// each stat the hit uses, and adds the Add-type effects that apply to any hit region; a
        /// null hit, such as a missing attack direction, is skipped.
        /// </summary>
        private static void CollectData(MyMeleeWeaponBehaviorDefinition.Swing.Hit hit, ref int minDamage, ref int maxDamage, Dictionary<MyStringHash, StatCost> statCosts, HashSet<MyEntityEffectDefinition> appliedEffects)
        {
            if (hit == null)
                return;
            // Only MinimumDamage moves the lower bound, while the upper bound takes the larger of
            // both damage values, e.g. hits of 5–8 and 3–10 give a range of 3–10.
            minDamage = Math.Min(hit.MinimumDamage, minDamage);
            maxDamage = Math.Max(Math.Max(hit.MinimumDamage, hit.MaximumDamage), maxDamage);
            foreach (var statCost in hit.StatCosts)
            {
                StatCost cost = null;
                // A new entry starts at Min = float.MaxValue and Max = 0 so the first cost seen
                // becomes both bounds.
                if (!statCosts.TryGetValue(statCost.Stat, out cost))
                {
                    cost = new StatCost();
                    cost.Min = float.MaxValue;
                    cost.Max = 0.0f;
                }
                cost.Min = Math.Min(cost.Min, statCost.Cost);
                cost.Max = Math.Max(cost.Max, statCost.Cost);
                // Stores the entry back; needed only for new entries, since an existing one is the
                // same object.
                statCosts[statCost.Stat] = cost;
            }
            foreach (var effect in hit.AppliedEffects)
            {
                // Effects bound to a specific hit region are left out of the tooltip.
                if (effect.HitRegion == MyWeaponEffect.HitRegions.Any)
                {
                    foreach(var operation in effect.Effects)
                    {
                        if(operation.Operation == MyEffectOperation.Operations.Add)
                        {
                            var effectDefinition = MyDefinitionManager.Get<MyEntityEffectDefinition>(operation.EffectId);
                            if(effectDefinition != null)
                                appliedEffects.Add(effectDefinition);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Appends a stats section with the ammo's mass damage and then, if any resolve, a special
        /// abilities section listing the Add-type effects the projectile applies.
        /// </summary>
        public static void AddProjectileItemLines(MyTooltip tooltip, MyProjectileItemDefinition item)
        {
            if (tooltip == null || item == null)
                return;
            var ammo = item.Ammo;

            tooltip.AddLine("");
            tooltip.AddLine(MyTexts.GetString(MyMedievalTexts.WeaponTooltips_Stats_Title), 0.8f, tooltip.TitleFont.Font, Color.White);
            tooltip.AddLine(MyTexts.GetString(MyMedievalTexts.WeaponTooltips_Stats_Damage, ammo.ProjectileMassDamage));

            var applyToEntityEffectDefinitions = new List<MyEntityEffectDefinition>();
            foreach (var appliedEffect in ammo.AppliedEffects)
            {
                if(appliedEffect.Operation == MyEffectOperation.Operations.Add)
                {
                    MyEntityEffectDefinition effect = MyDefinitionManager.Get<MyEntityEffectDefinition>(appliedEffect.EffectId);
                    if (effect != null)
                        applyToEntityEffectDefinitions.Add(effect);
                }
            }

            // Each ability uses the name-with-description text when the description has any
            // non-whitespace characters, otherwise the name-only text.
            if (applyToEntityEffectDefinitions.Count > 0)
            {
                tooltip.AddLine("");
                tooltip.AddLine(MyTexts.GetString(MyMedievalTexts.WeaponTooltips_SpecialAbilities_Title), 0.8f, tooltip.TitleFont.Font, Color.White);
                foreach (MyEntityEffectDefinition effect in applyToEntityEffectDefinitions)
                {
                    if (!String.IsNullOrWhiteSpace(effect.DescriptionText))
                        tooltip.AddLine(MyTexts.GetString(MyMedievalTexts.WeaponTooltips_SpecialAbilities_Ability_Description, effect.DisplayNameText, effect.DescriptionText));
                    else
                        tooltip.AddLine(MyTexts.GetString(MyMedievalTexts.WeaponTooltips_SpecialAbilities_Ability, effect.DisplayNameText));
                }
            }
        }

        /// <summary>
        /// Checks the hand item for each behavior type in turn, so an item with several behaviors
        /// gets one stats section per behavior, in melee, ranged, shield, timed order.
        /// </summary>
        public static void AddWeaponItemLines(MyTooltip tooltip, MyHandItemDefinition item)
        {
            if (tooltip == null || item == null)
                return;

            var meleeWeapon = item.GetBehavior<MyMeleeWeaponBehaviorDefinition>();
            if (meleeWeapon != null)
                AddMeleeWeaponItemLines(tooltip, item, meleeWeapon);

            var rangedWeapon = item.GetBehavior<MyRangedWeaponBehaviorDefinition>();
            if (rangedWeapon != null)
                AddRangedWeaponItemLines(tooltip, item, rangedWeapon);

            var shield = item.GetBehavior<MyShieldBehaviorDefinition>();
            if (shield != null)
                AddShieldItemLines(tooltip, item, shield);

            var timedDurability = item.GetBehavior<MyTimedDurabilityBehaviorDefinition>();
            if (timedDurability != null)
                AddTimedBehaviorItemLines(tooltip, item, timedDurability);
        }

        /// <summary>
        /// Merges light and charged attacks of the left, right and forward swings into one damage
        /// range, one cost range per stat and one deduplicated set of effects, then writes them
        /// out.
        /// </summary>
        private static void AddMeleeWeaponItemLines(MyTooltip tooltip, MyHandItemDefinition item, MyMeleeWeaponBehaviorDefinition weapon)
        {
            // Compile different attack's stats
            int minDamage = int.MaxValue;
            // With the min starting at int.MaxValue and the max at 0, the first hit seen sets the
            // lower bound and any non-negative damage can raise the upper bound.
            int maxDamage = 0;
            Dictionary<MyStringHash, StatCost> statCosts = new Dictionary<MyStringHash, StatCost>();
            HashSet<MyEntityEffectDefinition> appliedEffects = new HashSet<MyEntityEffectDefinition>();
            // The null-conditional passes null for a missing swing direction, which CollectData
            // ignores.
            CollectData(weapon.Left?.LightAttack, ref minDamage, ref maxDamage, statCosts, appliedEffects);
            CollectData(weapon.Left?.ChargedAttack, ref minDamage, ref maxDamage, statCosts, appliedEffects);
            CollectData(weapon.Right?.LightAttack, ref minDamage, ref maxDamage, statCosts, appliedEffects);
            CollectData(weapon.Right?.ChargedAttack, ref minDamage, ref maxDamage, statCosts, appliedEffects);
            CollectData(weapon.Forward?.LightAttack, ref minDamage, ref maxDamage, statCosts, appliedEffects);
            CollectData(weapon.Forward?.ChargedAttack, ref minDamage, ref maxDamage, statCosts, appliedEffects);

            tooltip.AddLine("");
            tooltip.AddLine(MyTexts.GetString(MyMedievalTexts.WeaponTooltips_Stats_Title), 0.8f, tooltip.TitleFont.Font, Color.White);
            tooltip.AddLine(MyTexts.GetString(MyMedievalTexts.WeaponTooltips_Stats_Durability, item.MaxDurability));
            // Prints the merged range, e.g. light 4–6 and charged 9–12 across swings show as 4–12.
            tooltip.AddLine(MyTexts.GetString(MyMedievalTexts.WeaponTooltips_Stats_Damage_Range, minDamage, maxDamage));
            if (statCosts.Count > 0)
            {
                foreach (var statCost in statCosts)
                {
                    var statDefinition = MyDefinitionManager.Get<MyEntityStatDefinition>(statCost.Key, false);
                    if (statDefinition != null)
                        tooltip.AddLine(MyTexts.GetString(MyMedievalTexts.WeaponTooltips_Stats_StatCost, statDefinition.DisplayNameText, statCost.Value.Min, statCost.Value.Max));

                }
            }

            // The HashSet keeps an effect applied by several attacks from being listed more than
            // once.
            if (appliedEffects.Count > 0)
            {
                tooltip.AddLine("");
                tooltip.AddLine(MyTexts.GetString(MyMedievalTexts.WeaponTooltips_SpecialAbilities_Title), 0.8f, tooltip.TitleFont.Font, Color.White);
                foreach (MyEntityEffectDefinition effect in appliedEffects)
                {
                    if (!String.IsNullOrWhiteSpace(effect.DescriptionText))
                        tooltip.AddLine(MyTexts.GetString(MyMedievalTexts.WeaponTooltips_SpecialAbilities_Ability_Description, effect.DisplayNameText, effect.DescriptionText));
                    else
                        tooltip.AddLine(MyTexts.GetString(MyMedievalTexts.WeaponTooltips_SpecialAbilities_Ability, effect.DisplayNameText));
                }
            }
        }

        /// <summary>
        /// Writes durability, the shoot velocity formatted with no decimals as force, and a fixed
        /// cost line for each reload stat cost that has a definition.
        /// </summary>
        private static void AddRangedWeaponItemLines(MyTooltip tooltip, MyHandItemDefinition item, MyRangedWeaponBehaviorDefinition weapon)
        {
            tooltip.AddLine("");
            tooltip.AddLine(MyTexts.GetString(MyMedievalTexts.WeaponTooltips_Stats_Title), 0.8f, tooltip.TitleFont.Font, Color.White);
            tooltip.AddLine(MyTexts.GetString(MyMedievalTexts.WeaponTooltips_Stats_Durability, item.MaxDurability));
            tooltip.AddLine(MyTexts.GetString(MyMedievalTexts.WeaponTooltips_Stats_Force, weapon.ShootVelocity.ToString("0")));

            if (weapon.ReloadCost != null)
            {
                foreach(var cost in weapon.ReloadCost)
                {
                    var statDefinition = MyDefinitionManager.Get<MyEntityStatDefinition>(cost.Stat, false);
                    if (statDefinition != null)
                        tooltip.AddLine(MyTexts.GetString(MyMedievalTexts.WeaponTooltips_Stats_StatCost_Fixed, statDefinition.DisplayNameText, cost.Cost));
                }
            }
        }

        /// <summary>
        /// Shields only show durability under the stats header.
        /// </summary>
        private static void AddShieldItemLines(MyTooltip tooltip, MyHandItemDefinition item, MyShieldBehaviorDefinition shield)
        {
            tooltip.AddLine("");
            tooltip.AddLine(MyTexts.GetString(MyMedievalTexts.WeaponTooltips_Stats_Title), 0.8f, tooltip.TitleFont.Font, Color.White);
            tooltip.AddLine(MyTexts.GetString(MyMedievalTexts.WeaponTooltips_Stats_Durability, item.MaxDurability));
        }

        /// <summary>
        /// Estimates remaining lifetime in whole minutes as the number of ticks needed to use up
        /// max durability times the tick length.
        /// </summary>
        private static void AddTimedBehaviorItemLines(MyTooltip tooltip, MyHandItemDefinition item, MyTimedDurabilityBehaviorDefinition timedBehavior)
        {
            // Stays 0 when damage per tick or tick interval is not positive, so such items show a
            // duration of 0.
            double lifeTime = 0.0;
            if(timedBehavior.DamagePerTick > 0)
            {
                // Example: durability 100, 5 damage per tick, 2-minute interval gives 100 / 5 * 2
                // = 40 minutes; the int cast below truncates any fraction.
                if(timedBehavior.TickInterval.TotalMinutes > 0.0)
                    lifeTime = ((float)item.MaxDurability / (float)timedBehavior.DamagePerTick) * timedBehavior.TickInterval.TotalMinutes;
            }

            tooltip.AddLine("");
            tooltip.AddLine(MyTexts.GetString(MyMedievalTexts.WeaponTooltips_Stats_Title), 0.8f, tooltip.TitleFont.Font, Color.White);
            tooltip.AddLine(MyTexts.GetString(MyMedievalTexts.ItemTooltips_Stats_Duration, (int)lifeTime));
        }

        /// <summary>
        /// Builds a localized duration from the hours, minutes and seconds components, using
        /// singular or plural texts and comma separators, with the LastElement text inserted before
        /// the final part.
        /// </summary>
        public static String CreateTimeString(TimeSpan timeSpan)
        {
            StringBuilder buffer = new StringBuilder(100);
            // Reads the Hours component, not the total, and uses the plural text with the count
            // above one, the singular text for exactly one.
            if (timeSpan.Hours >= 1)
            {
                if (timeSpan.Hours > 1)
                    buffer.Append(MyTexts.GetString(MyMedievalTexts.CraftingScreen_RecipeTooltip_Hours_Plural, timeSpan.Hours));
                else
                    buffer.Append(MyTexts.GetString(MyMedievalTexts.CraftingScreen_RecipeTooltip_Hours_Singular));
            }

            if (timeSpan.Minutes >= 1)
            {
                // When minutes follow hours and there are no seconds, minutes are the last part,
                // so LastElement goes before them, e.g. 1h 2m 0s gives hours, ", ", LastElement,
                // minutes.
                if (buffer.Length > 0)
                {
                    buffer.Append(", ");
                    if (timeSpan.Seconds == 0)
                        buffer.Append(MyTexts.GetString(MyMedievalTexts.CraftingScreen_RecipeTooltip_LastElement));
                }
                if (timeSpan.Minutes > 1)
                    buffer.Append(MyTexts.GetString(MyMedievalTexts.CraftingScreen_RecipeTooltip_Minutes_Plural, timeSpan.Minutes));
                else
                    buffer.Append(MyTexts.GetString(MyMedievalTexts.CraftingScreen_RecipeTooltip_Minutes_Singular));
            }

            if (timeSpan.Seconds >= 1)
            {
                // Seconds are always the last part, so any earlier part is followed by ", " and
                // LastElement.
                if (buffer.Length > 0)
                {
                    buffer.Append(", ");
                    buffer.Append(MyTexts.GetString(MyMedievalTexts.CraftingScreen_RecipeTooltip_LastElement));
                }
                if (timeSpan.Seconds > 1)
                    buffer.Append(MyTexts.GetString(MyMedievalTexts.CraftingScreen_RecipeTooltip_Seconds_Plural, timeSpan.Seconds));
                else
                    buffer.Append(MyTexts.GetString(MyMedievalTexts.CraftingScreen_RecipeTooltip_Seconds_Singular));
            }

            // Fallback when hours, minutes and seconds are all zero, such as sub-second spans:
            // total seconds with one decimal, e.g. 0.4 seconds prints "0.4" in the plural seconds
            // text.
            if (buffer.Length == 0)
                buffer.Append(MyTexts.GetString(MyMedievalTexts.CraftingScreen_RecipeTooltip_Seconds_Plural, timeSpan.TotalSeconds.ToString("0.0")));

            return buffer.ToString();
        }
    }
}
