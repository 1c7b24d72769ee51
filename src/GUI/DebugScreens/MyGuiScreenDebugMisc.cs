/*
 * Builds a debug screen of toggles for static debug flags, plus two buttons: one prints the
 * scheduler's fixed updates to the log, and the other exports item data to CSV. The constructor
 * calls RecreateControls at once, so the controls exist as soon as the screen is created.
 * ExportItems reads definitions from MyDefinitionManager in three passes (non-block items,
 * buildable blocks, item tags) and turns each into one or more ExportEntry rows. It then sorts the
 * rows by type and subtype and writes them to ItemExport.csv in the user data folder, with up to
 * fifteen resource columns per row.
 */
using Medieval.Definitions.Block;
using Medieval.Definitions.Crafting;
using Medieval.Entities.Components.Features;
using Medieval.Entities.Components.Shovel;
using Medieval.GameSystems.DynamicEnvironment;
using Sandbox.Game.EntityComponents;
using Sandbox.Game.Gui;
using Sandbox.Graphics.GUI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using VRage.Definitions.Inventory;
using VRage.FileSystem;
using VRage.Game;
using VRage.Session;
using VRage.Utils;
using VRageMath;


namespace Medieval.GUI.DebugScreens
{
    [MyDebugScreen("Medieval", "Miscellaneous")]
    public class MyGuiScreenDebugMisc : MyGuiScreenDebugBase
    {

        public MyGuiScreenDebugMisc()
            : base()
        {
            // Passing true tells the base class that the controls are being built during
            // construction.
            RecreateControls(true);
        }


        public override string GetFriendlyName()
        {
            return "MyGuiScreenDebugOwnership";
        }

        public override void RecreateControls(bool constructor)
        {
            base.RecreateControls(constructor);

            // Starting from minus half the screen size puts the first control at the corner,
            // offset 0.02 across and 0.13 down.
            m_currentPosition = -m_size.Value / 2.0f + new Vector2(0.02f, 0.13f);

            AddShareFocusHint();

            Spacing = 0.01f;
            AddCaption("Miscellaneous Debug Settings", Color.Yellow.ToVector4());

            // Each checkbox is bound to a static flag through a getter and a setter lambda, so it
            // reads and writes that flag directly.
            AddCheckBox("Enable Dynamic Environment", () => MyDynamicEnvironmentSystem.Enabled, (x) => MyDynamicEnvironmentSystem.Enabled = x);
            AddCheckBox("Debug Draw Landscaping System", () => MyLandscapingSystem.EnableDebugDraw, (x) => MyLandscapingSystem.EnableDebugDraw = x);
            AddCheckBox("Debug Draw Current Voxel", () => MyStepComponent.DebugDrawCurrentVoxel, x => MyStepComponent.DebugDrawCurrentVoxel = x);
            AddButton("Fixed updates to log", btn => MySession.Static.GameUpdateScheduler.PrintFixedUpdatesToLog());

            AddButton("Export Items", ExportItems);

            AddLabel("Entity Components", Color.Yellow.ToVector4());
            // This overload takes the flag's value at build time and a callback that receives the
            // checkbox, so the setter reads IsChecked.
            AddCheckBox("Draw entity states", MyEntityStateComponent.DebugDrawState, s => MyEntityStateComponent.DebugDrawState = s.IsChecked);
        }

        /// <summary>
        /// One CSV row. The comparer and IComparable members let entries.Sort() order rows by type
        /// id string first and subtype name second.
        /// </summary>
        private class ExportEntry : IComparer<ExportEntry>, IComparable, IComparer
        {
            public MyDefinitionId Id;
            /// <summary>
            /// Both default to 1, so rows built without a recipe, such as block rows without
            /// recipes and tag rows, write a stack size of 1.
            /// </summary>
            public int Stacksize = 1;
            public int CraftingOutput = 1;
            /// <summary>
            /// Null when the row has no recipe; the writer prints it as 0.
            /// </summary>
            public float? CraftingTime;
            public List<ResourceCost> Resources = new List<ResourceCost>();
            /// <summary>
            /// Holds the recipe id for recipe rows or the item id for tag rows; when null, the
            /// Secondary Source column is written empty.
            /// </summary>
            public MyDefinitionId? SecondarySource;

            public int Compare(ExportEntry x, ExportEntry y)
            {
                int result;
                // String CompareTo is culture-sensitive, so ties on the type string fall through
                // to the subtype comparison.
                if ((result = x.Id.TypeId.ToString().CompareTo(y.Id.TypeId.ToString())) != 0)
                    return result;
                return x.Id.SubtypeName.CompareTo(y.Id.SubtypeName);

            }

            public override string ToString()
            {
                return Id.ToString();
            }

            public int CompareTo(object obj)
            {
                // The cast throws for an object that is not an ExportEntry, and a null argument
                // fails inside Compare when its Id is read.
                ExportEntry other = (ExportEntry)obj;
                return Compare(this, other);
            }

            public int Compare(object x, object y)
            {
                return Compare((ExportEntry)x, (ExportEntry)y);
            }
        }
        private struct ResourceCost
        {
            public MyDefinitionId Id;
            public int Amount;
        }

        /// <summary>
        /// Collects rows in a fixed order (items, then blocks, then tags) and sorts them before
        /// writing, so the file order depends only on the ids.
        /// </summary>
        private void ExportItems(MyGuiControlButton obj)
        {
            var itemDefinitions = MyDefinitionManager.GetOfType<MyInventoryItemDefinition>();
            var blocks = MyDefinitionManager.GetOfType<MyBuildableBlockDefinition>();


            var tagDefinitions = MyDefinitionManager.GetOfType<MyItemTagDefinition>();




            // Get all recipes.
            var recipes = MyDefinitionManager.GetOfType<MyCraftingRecipeDefinition>();

            List<ExportEntry> entries = new List<ExportEntry>();

            foreach (var item in itemDefinitions)
            {
                // Block items are skipped here because the block pass looks up each block's item
                // definition by the same id.
                if (item is MyBlockItemDefinition)
                    continue;
                else
                {
                    // Each recipe whose Results contain this item id yields its own row; an item
                    // made by two recipes gives two rows with the same Id.
                    var affectedRecipes = recipes.Where(x => x.Results.FindIndex(y => y.Id == item.Id) != -1).ToList();
                    if (affectedRecipes == null || affectedRecipes.Count == 0)
                    {
                        // With no recipe, the row keeps only the id and stack size, and its
                        // crafting time stays null.
                        ExportEntry export = new ExportEntry()
                        {
                            Id = item.Id,
                            Stacksize = item.MaxStackAmount,
                        };
                        entries.Add(export);
                    }
                    else
                    {
                        foreach (var recipe in affectedRecipes)
                        {
                            ExportEntry export = new ExportEntry()
                            {
                                Id = item.Id,
                                Stacksize = item.MaxStackAmount,
                                CraftingTime = (float)recipe.CraftingTime.TotalSeconds,
                                CraftingOutput = recipe.Results.FirstOrDefault(x => x.Id == item.Id).Amount,
                                SecondarySource = recipe.Id,
                            };

                            // Prerequisites are copied in recipe order; only the first fifteen
                            // reach the file.
                            foreach (var res in recipe.Prerequisites)
                            {
                                ResourceCost cost = new ResourceCost()
                                {
                                    Id = res.Id,
                                    Amount = res.Amount
                                };
                                export.Resources.Add(cost);
                            }
                            entries.Add(export);
                        }
                    }
                    
                }
            }

            // Get all blocks as items
            foreach (var block in blocks)
            {
                // When no item definition shares the block's id, recipes are not searched and the
                // block falls to the component branch.
                MyBlockItemDefinition blockDef = MyDefinitionManager.Get<MyBlockItemDefinition>(block.Id);
                List<MyCraftingRecipeDefinition> affectedRecipes = null;

                if (blockDef != null)
                    affectedRecipes = recipes.Where(x => x.Results.FindIndex(y => y.Id == block.Id) != -1).ToList();


                if (affectedRecipes == null || affectedRecipes.Count == 0)
                {
                    // Rows without a recipe list the block's construction components, keep the
                    // default stack size and output, and have no secondary source.
                    ExportEntry export = new ExportEntry()
                    {
                        Id = block.Id,
                    };
                    foreach(var component in block.Components)
                    {
                        ResourceCost cost = new ResourceCost()
                        {
                            Id = component.Id,
                            Amount = component.Count
                        };
                        export.Resources.Add(cost);
                    }


                    entries.Add(export);
                }
                else
                {
                    foreach (var recipe in affectedRecipes)
                    {
                        ExportEntry export = new ExportEntry()
                        {
                            Id = block.Id,
                            Stacksize = blockDef.MaxStackAmount,
                            CraftingTime = (float)recipe.CraftingTime.TotalSeconds,
                            CraftingOutput = recipe.Results.FirstOrDefault(x => x.Id == block.Id).Amount,
                            SecondarySource = recipe.Id,
                        };

                        foreach (var res in recipe.Prerequisites)
                        {
                            ResourceCost cost = new ResourceCost()
                            {
                                Id = res.Id,
                                Amount = res.Amount
                            };
                            export.Resources.Add(cost);
                        }
                        entries.Add(export);
                    }
                }
            }


            foreach (var tag in tagDefinitions)
            {
                // Matches items whose Tags contain the tag's subtype id; a tag with no matching
                // items still gets one bare row.
                var items = itemDefinitions.Where(x => x.Tags != null && x.Tags.Contains(tag.Id.SubtypeId)).ToList();
                if (items == null || items.Count == 0)
                {
                    ExportEntry export = new ExportEntry()
                    {
                        Id = tag.Id,
                    };
                    entries.Add(export);
                }
                else
                {
                    foreach (var item in items)
                    {
                        // Each matching item gives one row that names it both as the single
                        // resource, with amount 1, and as the secondary source.
                        ExportEntry export = new ExportEntry()
                        {
                            Id = tag.Id,
                            CraftingOutput = 1,
                            SecondarySource = item.Id,
                        };

                        var res = new ResourceCost()
                        {
                            Id = item.Id,
                            Amount = 1,
                        };

                        export.Resources.Add(res);

                        entries.Add(export);

                    }
                }
            }

            // List.Sort is not stable, so rows that share an id, such as one item from several
            // recipes, may come out in any relative order.
            entries.Sort();

            // This StreamWriter constructor replaces any existing file at the path.
            using (StreamWriter wr = new StreamWriter(Path.Combine(MyFileSystem.UserDataPath, "ItemExport.csv")))
            {
                // The header has four leading columns, fifteen resource/amount pairs, then Source
                // and Secondary Source.
                wr.WriteLine("Definition Id,\"Stack size [slot]\",\"Base CraftingStation / Gathering Time Cost [s]\",Amount,Resource01,Amount,Resource02,Amount,Resource03,Amount,Resource04,Amount,Resource05,Amount,Resource06,Amount,Resource07,Amount,Resource08,Amount,Resource09,Amount,Resource10,Amount,Resource11,Amount,Resource12,Amount,Resource13,Amount,Resource14,Amount,Resource15,Amount,Source,\"Secondary Source\"");
                foreach (var entry in entries)
                {
                    // A missing crafting time is written as 0. The float is formatted with the
                    // invariant culture.
                    string line = string.Format("\"{0}\",{1},{2},{3}", entry.Id, entry.Stacksize, (entry.CraftingTime.HasValue ? entry.CraftingTime.Value.ToString(CultureInfo.InvariantCulture) : "0"), entry.CraftingOutput);

                    // Missing pairs are padded with ",," so Source stays aligned; for example, two
                    // resources give two filled pairs plus thirteen empty ones.
                    for (int i = 0; i < 15; i++)
                    {
                        if (i < entry.Resources.Count)
                            line += ",\"" + entry.Resources[i].Id + "\"," + entry.Resources[i].Amount;
                        else
                            line += ",,";
                    }

                    // Replace all MyObjectBuilder_ occurances with empty string
                    line = line.Replace("MyObjectBuilder_", "");

                    // Source is appended after the Replace call, so the prefix removal does not
                    // apply to this column; it also starts with a comma and a space.
                    line += string.Format(", \"{0}\"", entry.Id.ToString());

                    if (entry.SecondarySource != null)
                        line += string.Format(", \"{0}\"", entry.SecondarySource.Value.ToString());
                    else
                        line += ",";


                    wr.WriteLine(line);
                }
            }
        }
    }
}
