/*
 * Builds the in-game crafting screen around one MyCraftingController. The screen has a searchable
 * recipe list on the left; the selected recipe's requirements, the crafting queue and the local
 * inventory in the middle; and power-provider and extra inventory panels on the right. Four nested
 * IListDatasource classes build list rows on demand from the controller, and the screen calls
 * RefreshList on them when the controller reports queue, error or recipe changes or when the local
 * inventory's contents change. Clicks, double clicks and drag-and-drop between grids and the
 * toolbar record the shared fields m_sourceInv, m_destinationInv and m_transferItem before calling
 * Transfer, TransferAll or the drop helpers. Moving every item of one type goes through a reliable
 * server event, which answers with a client event when a transfer fails.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Text;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using Medieval.Constants;
using Medieval.Definitions;
using Medieval.Definitions.Crafting;
using Medieval.Definitions.Inventory;
using Medieval.Entities;
using Medieval.Entities.Components.Crafting;
using Medieval.Entities.Inventory;
using Medieval.GUI.Controls;
using Medieval.GUI.Helpers;
using Medieval.GUI.ItemRenderers;
using Medieval.GUI.Ingame.Inventory;
using Medieval.ObjectBuilders.Definitions;
using Medieval.ObjectBuilders.GUI;
using Sandbox;
using Sandbox.Definitions;
using Sandbox.Definitions.Inventory;
using Sandbox.Game;
using Sandbox.Game.EntityComponents.Character;
using Sandbox.Game.Entities.Inventory;
using Sandbox.Game.GUI;
using Sandbox.Game.Gui;
using Sandbox.Game.GUI.Controls;
using Sandbox.Game.GUI.Dialogs;
using Sandbox.Game.Inventory;
using Sandbox.Game.Screens.Helpers;
using Sandbox.Game.World;
using Sandbox.Graphics;
using Sandbox.Graphics.GUI;
using Sandbox.Gui.Controls;
using Sandbox.Gui.Layouts;
using Sandbox.Gui.Skins;
using Sandbox.Gui.Styles;
using VRage;
using VRage.Audio;
using VRage.Components;
using VRage.Definitions.Inventory;
using VRage.Engine;
using VRage.Game;
using VRage.Game.Components;
using VRage.Game.Definitions;
using VRage.Game.Entity;
using VRage.Game.ObjectBuilders;
using VRage.Game.ObjectBuilders.Definitions;
using VRage.Input;
using VRage.Network;
using VRage.ObjectBuilder;
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Gui;
using VRage.Profiler;
using VRage.Scene;
using VRage.Session;
using VRageMath;
using VRage.Game.Input;
using VRage.Input.Devices.Keyboard;
using VRage.Utils;

using Color = VRageMath.Color;

namespace Medieval.GUI.Ingame.Crafting
{
  [StaticEventOwner]
  public partial class MyCraftingScreen : MyGuiScreenBase
  {
    /// <summary>
    /// Feeds the recipe list. It keeps a filtered and sorted copy of the controller's recipes and
    /// builds a fresh row control for an index each time the list asks for one.
    /// </summary>
    private class RecipeListDatasource : IListDatasource
    {
      private MyCraftingController m_controller;
      
      /// <summary>
      /// Rebuilt from scratch by RefreshRecipes. Row indices map straight into this list, so it
      /// must be refreshed before MyList.RefreshList runs, or the list would read stale counts and
      /// rows.
      /// </summary>
      private List<MyCraftingRecipeDefinition> m_recipes = new List<MyCraftingRecipeDefinition>();
      /// <summary>
      /// Hover background taken from the current skin. It stays null when there is no skin or the
      /// skin lacks the texture, and then hovering a row just clears its background.
      /// </summary>
      private MyGuiCompositeTexture m_activeBackground;
      /// <summary>
      /// Reapplied on every RefreshRecipes, so the search filter survives recipe changes as well as
      /// new typing.
      /// </summary>
      private string m_lastSearchText = string.Empty;
      
      /// <summary>
      /// Research state of the entity that owns the local inventory. When this is null, every `??
      /// true` check below treats all recipes as unlocked.
      /// </summary>
      private MyResearchComponent m_researchComponent;

      public int NumberOfItems
      {
        get
        {
          return m_recipes.Count;
        }
      }

      public RecipeListDatasource(MyCraftingController controller)
      {
        m_controller = controller;
        // If the skin has no texture under this key, rows get no hover highlight rather than a
        // wrong one.
        if (MyGuiSkinManager.Skin != null && !MyGuiSkinManager.Skin.Textures.TryGetValue(MyStringId.GetOrCompute("DecoratedPanel_ListItem_Background_Active"), out m_activeBackground))
          m_activeBackground = null;
        // Requires the controller's LocalInventory and its Entity to be non-null by the time the
        // screen builds this datasource.
        m_researchComponent = m_controller.LocalInventory.Entity.Get<MyResearchComponent>();
        // Fills the list at once, so NumberOfItems is correct before the first draw.
        RefreshRecipes();
      }

      /// <summary>
      /// Builds a new row on every call. The row's UserData holds the recipe, which
      /// RecipeList_OnItemSelected and RecipeList_OnItemDoubleClicked read back to know what was
      /// chosen.
      /// </summary>
      public MyGuiControlBase GetControlForIndex(MyList list, int index)
      {
        MyCraftingRecipeDefinition recipe = m_recipes[index];
        bool isUnlocked = m_researchComponent?.CanUse(recipe.Id) ?? true;

        // The resource check is done once per row build. The red tint and the tooltip text reflect
        // the inventory only as of the last RefreshList.
        bool hasResources = m_controller.HasResources(recipe);
        
        // Create recipe list item.
        Vector2 backgroundMargin = new Vector2(5, 5) / MyGuiConstants.GUI_OPTIMAL_SIZE;
        // The row is slightly narrower than the list, and 75 reference-resolution units tall after
        // conversion to normalized GUI size.
        Vector2 listItemSize = new Vector2(list.Size.X - 0.012f, 75f / MyGuiConstants.GUI_OPTIMAL_SIZE.Y);
        MyGuiControlParent recipeItem = new MyGuiControlParent();
        recipeItem.Size = listItemSize;
        recipeItem.Border = new MyBorderStyle(true, 2, new Color(0, 0, 0, 125));
        recipeItem.IsActiveControl = true;
        // Hovering swaps the row background through OnMouseOverChanged below.
        recipeItem.OnMouseOverChanged += OnMouseOverChanged;
        recipeItem.UserData = recipe;
        // The tooltip is fixed when the row is built, with the unlock state, resource state and
        // the controller's speed multiplier at that moment.
        recipeItem.SetToolTip(MyCraftingScreen.CreateRecipeTooltip(recipe, isUnlocked, hasResources, m_controller.CraftingSpeedMultiplier));
        recipeItem.Layout = new MyHorizontalLayoutBehavior(MyVerticalAlignment.Center, new MyGuiBorderThickness(backgroundMargin.X, backgroundMargin.Y), backgroundMargin.X);
        
        //Add image of the recipe
        MyGuiControlImage recipeImage = new MyGuiControlImage();
        recipeImage.LayoutStyle = MyGuiControlLayoutStyle.Horizontal;
        recipeImage.AspectRatio = 1.3333334f;
        recipeImage.SetTextures(recipe.Icons);
        recipeItem.Controls.Add(recipeImage);

        // Add item name
        MyGuiControlLabel itemName = new MyGuiControlLabel();
        // RecipeList_OnItemSelected finds this label by the name "label" to recolor it on
        // selection, so the name must stay in step there.
        itemName.Name = "label";
        itemName.LayoutStyle = MyGuiControlLayoutStyle.Vertical;
        itemName.AutoEllipsis = true;
        itemName.ScissorContent = true;
        recipeItem.Controls.Add(itemName);
        itemName.Text = recipe.DisplayNameText;
        // Wraps to the label's own width after the text is set, so long names fit the row and the
        // rest is cut with an ellipsis.
        itemName.Wordwrap(itemName.Size.X);

        // Dim list item if it's locked.
        if (!isUnlocked)
          recipeItem.Alpha = 0.5f;
        
        // A locked recipe is dimmed to half alpha, and a recipe the controller says cannot be paid
        // for is tinted red on both the row and its icon. Both can apply to the same row.
        if (!hasResources)
        {
          recipeItem.ColorMask = Color.Red;
          recipeImage.ColorMask = Color.Red;
        }
        
        // Return
        return recipeItem;
      }
      
      /// <summary>
      /// The steps run in a fixed order: choose the source set (all recipes, or only unlocked
      /// ones), drop hidden recipes that lack resources, apply the search text, then sort. The
      /// caller must still refresh the MyList itself.
      /// </summary>
      public void RefreshRecipes()
      {
        m_recipes.Clear();
        
        // A global interface setting. When it is on, locked recipes never reach the list at all
        // instead of being shown dimmed.
        if (MyMedievalGame.InterfaceSettings.Search.ShowAvailableOnly)
          m_recipes.AddRange(m_controller.Recipes.Where(IsRecipeUnlocked));
        else
          m_recipes.AddRange(m_controller.Recipes);
        
        // Recipes flagged HiddenWithoutPrereqs vanish whenever the controller reports missing
        // resources, whether or not they are unlocked, and come back on the next refresh once
        // resources exist.
        m_recipes.RemoveAll(x => x.HiddenWithoutPrereqs && !m_controller.HasResources(x));
        
        // Case-insensitive substring match on the display name. An empty or whitespace-only search
        // filters nothing.
        if(!string.IsNullOrWhiteSpace(m_lastSearchText))
          m_recipes.RemoveAll(x => !x.DisplayNameText.Contains(m_lastSearchText, StringComparison.InvariantCultureIgnoreCase));

        m_recipes.Sort(CompareRecipes);
      }

      /// <summary>
      /// Unlocked recipes sort before locked ones, then by display name. Example: x unlocked and y
      /// locked gives false.CompareTo(true) = -1, so x comes first. Within the same lock state,
      /// "Axe" comes before "Bow" through string.CompareTo.
      /// </summary>
      private int CompareRecipes(MyCraftingRecipeDefinition x, MyCraftingRecipeDefinition y)
      {
        bool xIsUnlocked = m_researchComponent?.CanUse(x.Id) ?? true;
        bool yIsUnlocked = m_researchComponent?.CanUse(y.Id) ?? true;
        
        if(xIsUnlocked != yIsUnlocked)
          return yIsUnlocked.CompareTo(xIsUnlocked);
        
        return x.DisplayNameText.CompareTo(y.DisplayNameText); 
      }

      /// <summary>
      /// Shared by every row. It sets the skin's active background while the pointer is over the
      /// row and removes it when the pointer leaves.
      /// </summary>
      private void OnMouseOverChanged(MyGuiControlBase control, bool isOver)
      {
        control.BackgroundTexture = (isOver ? m_activeBackground : null);
      }

      /// <summary>
      /// Stores the text and rebuilds m_recipes. HandleSearchChanged then calls RefreshList so the
      /// visible rows follow.
      /// </summary>
      public void ApplyFilter(string newText)
      {
        m_lastSearchText = newText;
        RefreshRecipes();
      }

      /// <summary>
      /// Used as the Where predicate in RefreshRecipes. It applies the same null-means-unlocked
      /// rule as the row builder and the sort.
      /// </summary>
      private bool IsRecipeUnlocked(MyCraftingRecipeDefinition x)
      {
        return m_researchComponent?.CanUse(x.Id) ?? true;
      }
    }

    /// <summary>
    /// Presents a recipe's prerequisites as one list item holding a grid. It has no items when no
    /// recipe is given.
    /// </summary>
    private class RequirementsListDatasource : IListDatasource
    {
      private MyCraftingController m_controller;
      private MyCraftingRecipeDefinition m_recipe;
      
      public int NumberOfItems
      {
        get
        {
          return m_recipe == null ? 0 : 1;
        }
      }
      
      public RequirementsListDatasource(MyCraftingController controller, MyCraftingRecipeDefinition recipe)
      {
        m_controller = controller;
        m_recipe = recipe;
      }

      /// <summary>
      /// Builds a 7-column grid of prerequisite cells, each with the required amount, icon and
      /// tooltip, tinted red when the local inventory holds too little.
      /// </summary>
      public MyGuiControlBase GetControlForIndex(MyList list, int index)
      {
        Vector2 size = list.Size;
        MyDefinitionId rendererDefinition = new MyDefinitionId(typeof(MyObjectBuilder_ItemRendererMappingDefinition), MyStringHash.GetOrCompute("Requirements"));
        MyAdvancedGrid grid = new MyAdvancedGrid(itemSize: null, contentMargin: null, rendererDefinition: rendererDefinition);
        grid.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER;
        grid.ApplyStyle(MyStringId.GetOrCompute("CraftingScreen_RequirementsGrid"));
        grid.Size = size;
        grid.ColumnsCount = 7;
        // Integer division by the 7 columns. For example, 3 prerequisites give Max(7, 3) / 7 = 1
        // row, and 15 give 15 / 7 = 2 rows.
        grid.RowsCount = Math.Max(7, m_recipe.Prerequisites.Count) / grid.ColumnsCount;
        grid.SizeToFit();
        grid.SelectionEnabled = false;
      
        foreach(MyCraftingRecipeDefinition.Item prerequisite in m_recipe.Prerequisites)
        {
          // Resolves either a concrete item or an item tag. A prerequisite that resolves to
          // neither gets no cell.
          MyVisualDefinitionBase itemDefinition = MyInventoryItemDefinition.GetItemOrTagDefinition(prerequisite.Id);
          if (itemDefinition != null)
          {
            MyTooltip itemTooltip = MyCraftingScreen.CreateItemTooltip(itemDefinition);
            // Counts only the local inventory, with fuzzy matching so tags match any member item.
            // The craft button check in RefreshSelectedRecipePanel also adds the output inventory.
            bool hasEnoughIngredient = m_controller.LocalInventory.GetItemAmountFuzzy(prerequisite.Id) >= prerequisite.Amount;
            
            // A concrete item definition is tried first. If there is none, the id is looked up as
            // a tag, which uses the tag renderer item with its icon set.
            MyInventoryItemDefinition itemIngredientDefinition = MyDefinitionManager.Get<MyInventoryItemDefinition>(prerequisite.Id);
            if (itemIngredientDefinition != null)
            {
              // The cell text shows the amount, for example "3x". UserData carries the definition
              // for the item renderer.
              MyGrid.Item item = new MyGrid.Item()
              {
                Text = string.Format("{0}x", prerequisite.Amount),
                Icons = itemIngredientDefinition.Icons,
                Tooltip = itemTooltip,
                UserData = itemIngredientDefinition,
                Color = hasEnoughIngredient ? Color.White : Color.Red
              };
              grid.Add(item);
            }
            else
            {
              MyItemTagDefinition tagDefinition = MyDefinitionManager.Get<MyItemTagDefinition>(prerequisite.Id);
              if (tagDefinition != null)
              {
                MyTagItemRenderer.MyTagItem item = new MyTagItemRenderer.MyTagItem()
                {
                  Text = string.Format("{0}x", prerequisite.Amount),
                  Icons = tagDefinition.Icons,
                  IconSet = MyTagRendererExtensions.GetIconSet(tagDefinition),
                  Tooltip = itemTooltip,
                  UserData = tagDefinition,
                  Color = hasEnoughIngredient ? Color.White : Color.Red
                };
                grid.Add(item);
              }
            }
          }
        }
        
        return grid;
      }
    }

    /// <summary>
    /// Hosts the screen's single MyInventoryControl as the one item of a list. The same control
    /// instance is handed out on every request instead of being rebuilt.
    /// </summary>
    private class PlayerInventoryListDatasource : IListDatasource
    {
      private MyInventoryControl m_inventoryControl;
      public int NumberOfItems
      {
        get
        {
          return m_inventoryControl == null ? 0 : 1;
        }
      }

      public PlayerInventoryListDatasource(MyInventoryControl inventoryControl)
      {
        m_inventoryControl = inventoryControl;
      }

      public MyGuiControlBase GetControlForIndex(MyList list, int index)
      {
        // Refreshing here means every RefreshList on the hosting list makes the control read the
        // inventory's current contents again.
        m_inventoryControl.Refresh();
        return m_inventoryControl;
      }
    }

    /// <summary>
    /// Feeds the horizontal crafting queue. There is one control per queue slot reported by the
    /// controller, and none when no controller is set.
    /// </summary>
    private class QueueListDatasource : IListDatasource
    {
      private MyCraftingController m_controller;
      private MyResearchComponent m_researchComponent;

      public int NumberOfItems
      {
        get
        {
          if (m_controller == null)
            return 0;

          return m_controller.NumberOfQueueItems;
        }
      }

      public QueueListDatasource(MyCraftingController controller)
      {
        m_controller = controller;
        m_researchComponent = m_controller.LocalInventory.Entity.Get<MyResearchComponent>();
      }

      public MyGuiControlBase GetControlForIndex(MyList list, int index)
      {
        // A slot with no value produces no control for that index.
        var itemNullable = m_controller.GetItemAtIndex(index);
        if (!itemNullable.HasValue)
          return null;

        MyCraftingQueueItem queueControl = null;
        // A slot holding a finished Item becomes a take-able item control. Otherwise the slot is a
        // recipe still queued or in progress, shown with its working state, remaining time and
        // multiplier.
        if (itemNullable.Value.Item != null)
        {
          queueControl = new MyCraftingQueueItem(itemNullable.Value.Inventory, itemNullable.Value.Item);
        }
        else
        {
          bool isUnlocked = m_researchComponent?.CanUse(itemNullable.Value.Recipe.Id) ?? true;

          bool hasResources = m_controller.HasResources(itemNullable.Value.Recipe);

          queueControl = new MyCraftingQueueItem(itemNullable.Value.Recipe, itemNullable.Value.IsWorking, itemNullable.Value.RemainingTime, craftingMultiplier: itemNullable.Value.CraftingMultiplier);
          queueControl.SetToolTip(MyCraftingScreen.CreateRecipeTooltip(itemNullable.Value.Recipe, isUnlocked, hasResources, m_controller.CraftingSpeedMultiplier));
        }

        // The slot index is stored so the take and cancel handlers can tell the controller which
        // position to act on. It matches the queue only as of the last refresh.
        queueControl.UserData = index;
        // Every queue cell is 77 by 106 reference units.
        queueControl.Size = new Vector2(77, 106) / MyGuiConstants.GUI_OPTIMAL_SIZE;
        queueControl.OnTakeItemClicked += HandleTakeItemClicked;
        queueControl.OnQueueItemCancelled += OnQueueItemCancelled;
        return queueControl;
      }

      private void HandleTakeItemClicked(MyGuiControlBase queueItem, MyInventoryBase inventory, MyInventoryItem item)
      {
        // Shift-clicking any finished slot takes all finished items. A plain click takes only this
        // slot.
        if (MyInput.Static.IsAnyShiftKeyDown())
        {
          m_controller.TakeAllItems();
        }
        else
        {
          m_controller.TakeItem((int)queueItem.UserData);
        }
        MyGuiAudio.PlaySound(MyGuiSounds.HudTake);
      }
      /// <summary>
      /// Plays the click sound, then asks the controller to cancel the slot whose index was stored
      /// in UserData.
      /// </summary>
      private void OnQueueItemCancelled(MyCraftingQueueItem item)
      {
        MyGuiAudio.PlaySound(MyGuiSounds.HudClick);
        m_controller.CancelCraft((int)item.UserData);
      }
    }

    
    /// <summary>
    /// Source of recipes, queue, inventories and crafting actions. OnClosed unsubscribes its events
    /// and then sets it to null.
    /// </summary>
    private MyCraftingController m_controller;
    /// <summary>
    /// The recipe last picked in the list. RefreshSelectedRecipePanel and the craft button read it.
    /// </summary>
    private MyCraftingRecipeDefinition m_selectedRecipe;
    private Vector2 m_panelPadding;
    /// <summary>
    /// Shown when an item dropped on the toolbar cannot be turned into a toolbar item.
    /// </summary>
    protected MyHudNotification m_invalidToolbarItemNotification;
    private MyGuiControlParent m_mainPanel;
    private MyGuiControlParent m_leftPanel;
    private MyGuiControlParent m_centerPanel;
    private MyGuiControlParent m_rightPanel;
    private MyDecoratedPanel m_recipeListPanel;
    private MyList m_recipeList;
    /// <summary>
    /// The row control last highlighted, so its label can go back to the unselected color when
    /// another row is chosen.
    /// </summary>
    private MyGuiControlParent m_selectedRecipeItem;
    private MyDecoratedPanel m_selectedRecipePanel;
    private MyGuiControlLabel m_descriptionLabel;
    private MyGuiControlLabel m_craftErrorLabel;
    private MyGuiControlImageButton m_craftButton;
    private MyList m_prereqsList;
    private MyDecoratedPanel m_queuePanel;
    private MyList m_craftingQueue;
    private MyGuiControlImageButton m_takeAllButton;
    private MyDecoratedPanel m_inventoryPanel;
    private MyInventoryControl m_inventoryControl;
    private MyList m_inventoryList;
    private MyGuiControlToolbar m_toolbarControl;
    /// <summary>
    /// Recorded when a drag starts. OnItemDropped reads it when the drop lands outside any grid,
    /// and then clears it.
    /// </summary>
    private MyDragAndDropInfo m_dragAndDropInfo;
    private MyGuiControlGridDragAndDrop m_dragAndDrop;
    /// <summary>
    /// The fields m_sourceInv, m_destinationInv and m_transferItem are set by click, drop and
    /// delete handlers. The amount-dialog and confirm callbacks read them when the user confirms,
    /// not when the dialog opens.
    /// </summary>
    private MyInventoryBase m_sourceInv;
    private MyInventoryBase m_destinationInv;
    private MyInventoryItem m_transferItem;
    /// <summary>
    /// Inventories found in the right-hand panels. GetOtherInventory uses them as destinations for
    /// items clicked in the local inventory.
    /// </summary>
    private List<MyInventoryBase> m_otherInventories;
    /// <summary>
    /// Right-panel inventory controls keyed by inventory. OnItemDragged and OnItemDropped use it to
    /// set and clear their constrained highlight.
    /// </summary>
    private Dictionary<MyInventoryBase, MyInventoryControl> m_controlMapping;

    /// <summary>
    /// The datasource must rebuild its recipe copy before the list reads it. After that, the
    /// requirements panel is refreshed, since the selected recipe's state may have changed.
    /// </summary>
    private void OnRecipesChanged()
    {
      (m_recipeList.Datasource as RecipeListDatasource).RefreshRecipes();
      m_recipeList.RefreshList(false);
      RefreshSelectedRecipePanel();
    }

    /// <summary>
    /// The inventory key and the use key both close the screen, and the help action opens
    /// contextual help.
    /// </summary>
    protected override void SetupInput()
    {
      base.SetupInput();
      m_inputContext.RegisterAction(MyStringHash.GetOrCompute("InventoryScreen"), CloseWindow);
      m_inputContext.RegisterAction(MyStringHash.GetOrCompute("CharacterUse"), CloseWindow);
      m_inputContext.RegisterAction(MyInputActionConstants.HelpScreen, OpenHelpScreen);
    }

    /// <summary>
    /// Subscribes to the local inventory so recipe tints, requirement cells and the inventory grid
    /// follow item changes. OnClosed removes this subscription.
    /// </summary>
    protected override void OnShow()
    {
      base.OnShow();
      MyLocalToolbar.Static.InputContext.Pop();
      MyLocalToolbar.Static.InputContext.Push();
      m_controller.LocalInventory.ContentsChanged += OnLocalInventoryChanged;
      MyGuiAudio.PlaySound(MyGuiSounds.HudCabin);
    }

    /// <summary>
    /// Event handlers are removed before m_controller is set to null, because the unsubscription
    /// calls need the controller. The panel fields are set to null with it.
    /// </summary>
    protected override void OnClosed()
    {
      base.OnClosed();
      m_dragAndDrop.ItemDropped -= OnItemDropped;
      m_controller.LocalInventory.ContentsChanged -= OnLocalInventoryChanged;
      m_recipeListPanel = null;
      m_recipeList = null;
      m_selectedRecipePanel = null;
      m_queuePanel = null;
      m_inventoryPanel = null;
      m_controller.OnCraftingQueueUpdated -= OnCraftingQueueUpdated;
      m_controller.OnCraftError -= OncraftError;
      m_controller.OnRecipesChanged -= OnRecipesChanged;
      m_controller = null;
    }

    public override string GetFriendlyName()
    {
      return "Crafting Screen";
    }

    /// <summary>
    /// Builds three columns inside a horizontal main panel and lets the Create methods fill them.
    /// It then drops any column that stays empty, sizes the main panel to its layout and adds the
    /// toolbar and the drag-and-drop layer.
    /// </summary>
    public override void RecreateControls(bool constructor)
    {
      base.RecreateControls(constructor);

			// Main container
			var mainLayout = new MyHorizontalLayoutBehavior(MyVerticalAlignment.Center, null, 35f / MyGuiConstants.GUI_OPTIMAL_SIZE.X);
			// A 1600 by 1000 reference-unit frame, raised slightly above screen center.
			m_mainPanel = new MyGuiControlParent()
			{
				Size = new Vector2(1600, 1000) / MyGuiConstants.GUI_OPTIMAL_SIZE,
				Position = new Vector2(0f, -0.05f),
				Layout = mainLayout
			};
			Controls.Add(m_mainPanel);
			
			// Left panel (recipes list/searchbox)
			var leftPanelLayout = new MyVerticalLayoutBehavior(MyHorizontalAlignment.Center, null, 35f / MyGuiConstants.GUI_OPTIMAL_SIZE.Y);
			m_leftPanel = new MyGuiControlParent()
			{
				Size = new Vector2(470, 0) / MyGuiConstants.GUI_OPTIMAL_SIZE,
				LayoutStyle = MyGuiControlLayoutStyle.Horizontal,
				Layout = leftPanelLayout
        	};
			m_mainPanel.Controls.Add(m_leftPanel);
			
			// Center panel (queue/selected item/inventory)
			var centerPanelLayout = new MyVerticalLayoutBehavior(MyHorizontalAlignment.Center, null, 35f / MyGuiConstants.GUI_OPTIMAL_SIZE.Y);
			m_centerPanel = new MyGuiControlParent()
			{
				Size = new Vector2(730, 0) / MyGuiConstants.GUI_OPTIMAL_SIZE,
				LayoutStyle = MyGuiControlLayoutStyle.Horizontal,
				Layout = centerPanelLayout
        	};
			m_mainPanel.Controls.Add(m_centerPanel);
			
			// Right panel (Attached power providers, if any)
			var rightPanelLayout = new MyVerticalLayoutBehavior(MyHorizontalAlignment.Center, null, 35f / MyGuiConstants.GUI_OPTIMAL_SIZE.Y);
			m_rightPanel = new MyGuiControlParent()
			{
				Size = new Vector2(330, 0) / MyGuiConstants.GUI_OPTIMAL_SIZE,
				LayoutStyle = MyGuiControlLayoutStyle.Horizontal,
				Layout = rightPanelLayout
        	};
			m_mainPanel.Controls.Add(m_rightPanel);
			
      // Kept as a field for code that positions content inside the panels.
      m_panelPadding = new Vector2(35, 35) / MyGuiConstants.GUI_OPTIMAL_SIZE;

      // These are cleared so that, on a rebuild, only controls created in this pass are
      // referenced.
      m_recipeList = null;
      m_descriptionLabel = null;
      m_craftErrorLabel = null;
      m_craftButton = null;
      m_prereqsList = null;

      // The order matters. CreateSelectedRecipePanel makes the craft button and requirements list
      // used by RefreshSelectedRecipePanel, and CreateInventoryPanel makes m_inventoryControl,
      // which the drag handlers use.
      CreateRecipePanel();
      CreateSelectedRecipePanel();
      CreateCraftingQueuePanel();
      CreateInventoryPanel();
      CreateAdditionalPanels();

			// A side column that ended up with no controls is removed and its field set to null,
			// so the layout does not reserve its width.
			if (m_leftPanel.Controls.Count == 0)
			{
				m_mainPanel.Controls.Remove(m_leftPanel, true);
				m_leftPanel = null;
			}
			if (m_rightPanel.Controls.Count == 0)
			{
				m_mainPanel.Controls.Remove(m_rightPanel, true);
				m_rightPanel = null;
			}

			// The main panel takes the size its layout computed from the remaining columns.
			m_mainPanel.Size = m_mainPanel.Layout.ComputedSize;

		  //Center-Bottom oriented Toolbar
		  m_toolbarControl = new MyGuiControlToolbar();
		  // Places the toolbar at bottom center of the screen. Subtracting m_position turns that
		  // screen point into this screen's local coordinates.
		  m_toolbarControl.Position = new Vector2(0.5f, 0.99f) - m_position;
		  m_toolbarControl.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_BOTTOM;
		  m_toolbarControl.IsActiveControl = true;
		  // Dragging from the toolbar goes through the same OnItemDragged flow as dragging from
		  // inventory grids.
		  m_toolbarControl.ToolbarGrid.ItemDragged += OnItemDragged;
		  Controls.Add(m_toolbarControl);

		  // Add drag and drop layer.
		  m_dragAndDrop = new MyGuiControlGridDragAndDrop(MyGuiConstants.DRAG_AND_DROP_BACKGROUND_COLOR, MyGuiConstants.DRAG_AND_DROP_TEXT_OFFSET, true)
		  {
		    FontStyle = new MyFontStyle(MyGuiConstants.DEFAULT_FONT, 1f, Color.White), 
		    DrawBackgroundTexture = false
		  };
		  // OnClosed unsubscribes this handler again.
		  m_dragAndDrop.ItemDropped += OnItemDropped;
		  Controls.Add(m_dragAndDrop);
    }

    /// <summary>
    /// The left column holds a titled panel with the controller's title, a search box and the
    /// recipe list under it.
    /// </summary>
    private void CreateRecipePanel()
    {
      m_recipeListPanel = new MyDecoratedPanel(MyDecoratedPanel.PanelStyle.TitledDark);
      m_recipeListPanel.Title = m_controller.Title;
      m_recipeListPanel.TitleColor = Color.Orange;
      
      m_recipeListPanel.LayoutStyle = MyGuiControlLayoutStyle.Vertical;
      m_recipeListPanel.Layout = new MyVerticalLayoutBehavior(MyHorizontalAlignment.Center, m_recipeListPanel.Padding, 0.01f);
      m_leftPanel.Controls.Add(m_recipeListPanel);

			// Seach box
			var searchBox = new MySearchBox(null, new Vector2(0.1f, 0.06f), MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER);
			searchBox.ApplyStyle(MyStringId.GetOrCompute("Book"), MyStringId.GetOrCompute("BookDisabled"),
				MyStringId.GetOrCompute("SearchboxClear"));
			searchBox.LayoutStyle = MyGuiControlLayoutStyle.HorizontalCenter;
			// Every text change refilters the recipes at once.
			searchBox.OnTextChanged += HandleSearchChanged;
			m_recipeListPanel.Insert(searchBox);
			
      m_recipeList = new MyList();
      // The datasource reads the controller's recipes immediately, so the list is filled when the
      // panel first shows.
      m_recipeList.Datasource = new RecipeListDatasource(m_controller);
      m_recipeList.Padding = MyGuiManager.GetNormalizedSizeFromScreenSize(new Vector2(0.0f, 4f)).Y;
      m_recipeList.LayoutStyle = MyGuiControlLayoutStyle.Vertical;
      // A single click selects a recipe and shows its requirements. A double click queues crafts
      // directly.
      m_recipeList.OnItemSelected += RecipeList_OnItemSelected;
      m_recipeList.OnItemDoubleClicked += RecipeList_OnItemDoubleClicked;
      
      m_recipeListPanel.Insert(m_recipeList);
    }
    
    /// <summary>
    /// The datasource stores the text and rebuilds its recipe copy, then the list rebuilds its rows
    /// from it.
    /// </summary>
    private void HandleSearchChanged(string newText)
    {
      (m_recipeList.Datasource as RecipeListDatasource).ApplyFilter(newText);
      m_recipeList.RefreshList(false);
    }

    /// <summary>
    /// Builds the middle panel for the chosen recipe: the title, the required-items label, a framed
    /// requirements list, an error label and the craft button.
    /// </summary>
    private void CreateSelectedRecipePanel()
    {
      MyGuiCompositeTexture result = null;
      if (MyGuiSkinManager.Skin != null)
      {
        var textures = MyGuiSkinManager.Skin.Textures;
        // Without a skin or this texture, the requirements frame has no background.
        if (!textures.TryGetValue(MyStringId.GetOrCompute("BookElementBackground"), out (result)))
            result = null;
      }
      
      m_selectedRecipePanel = new MyDecoratedPanel(MyDecoratedPanel.PanelStyle.Titled | MyDecoratedPanel.PanelStyle.StorageButton | MyDecoratedPanel.PanelStyle.HelpButton);
      m_selectedRecipePanel.Size = new Vector2(730, 340) / MyGuiConstants.GUI_OPTIMAL_SIZE;
      m_selectedRecipePanel.Title = MyTexts.GetString(MyMedievalTexts.CraftingScreen_NoItemSelected);
      m_selectedRecipePanel.TitleColor = Color.Orange;
      // The title is limited to 70% of the panel width, leaving room for the corner buttons.
      m_selectedRecipePanel.TitleFixedWidth = m_selectedRecipePanel.Size.X * 0.7f;
      // The top-right button closes both the controller and the screen, and the top-left button
      // shows contextual help.
      m_selectedRecipePanel.OnTopRightButtonClicked += OnCloseClicked;
      m_selectedRecipePanel.OnTopLeftButtonClicked += HandleHelpClicked;
      m_selectedRecipePanel.SetTopLeftButtonTooltip(MyMedievalTexts.Inventory_ContextualHelp_Tooltip);
      m_selectedRecipePanel.Layout = new MyVerticalLayoutBehavior(MyHorizontalAlignment.Center, m_selectedRecipePanel.Padding, 0 / MyGuiConstants.GUI_OPTIMAL_SIZE.Y);
      m_centerPanel.Controls.Add(m_selectedRecipePanel);
      
      m_descriptionLabel = new MyGuiControlLabel();
      m_descriptionLabel.Name = "label";
      m_descriptionLabel.Text = MyTexts.GetString(MyMedievalTexts.ControlName_RequiredItemsLabel);
      m_selectedRecipePanel.Insert(m_descriptionLabel);
      
      //Margin content placeholder.
      MyGuiControlParent margin = new MyGuiControlParent();
      margin.LayoutStyle = MyGuiControlLayoutStyle.Vertical;
      margin.BackgroundTexture = result;
      margin.Layout = new MyVerticalLayoutBehavior(MyHorizontalAlignment.Center, new MyGuiBorderThickness(0.01f, 0.005f), 0f);
      m_selectedRecipePanel.Insert(margin);

      m_prereqsList = new MyList();
      m_prereqsList.LayoutStyle = MyGuiControlLayoutStyle.Vertical;
      // There is no datasource until a recipe is selected. RefreshSelectedRecipePanel then sets a
      // new one.
      m_prereqsList.Datasource = null;
      margin.Controls.Add(m_prereqsList);

      m_craftErrorLabel = new MyGuiControlLabel();
      m_craftErrorLabel.ApplyStyle(MyStringId.GetOrCompute("CraftingScreen_ErrorLabel"));
      m_selectedRecipePanel.Insert(m_craftErrorLabel);

      m_craftButton = new MyGuiControlImageButton();
      m_craftButton.Size = new Vector2(200 / MyGuiConstants.GUI_OPTIMAL_SIZE.X, 45f / MyGuiConstants.GUI_OPTIMAL_SIZE.Y);
      m_craftButton.ApplyStyle(MyStringId.GetOrCompute("DecoratedPanel_Button"));
      m_craftButton.Text = m_controller.CraftButtonString;
      m_craftButton.CanHaveFocus = false;
      // The button stays disabled until RefreshSelectedRecipePanel finds a selected recipe whose
      // prerequisites are all present.
      m_craftButton.Enabled = false;
      m_craftButton.ButtonClicked += OnCraftButtonClicked;
      // The button is always created, so RefreshSelectedRecipePanel can set Enabled, but it is
      // shown only for manually activated crafting.
      if (m_controller.ManualActivated)
        m_selectedRecipePanel.Controls.Add(m_craftButton);
    }

    /// <summary>
    /// For manual crafting, builds a horizontal queue list and a take-all button. For automatic
    /// crafting, it only retitles the panel, so m_craftingQueue and m_takeAllButton stay unset.
    /// </summary>
    private void CreateCraftingQueuePanel()
    {
      m_queuePanel = new MyDecoratedPanel(MyDecoratedPanel.PanelStyle.Titled);
      m_queuePanel.Size = new Vector2(730, 200) / MyGuiConstants.GUI_OPTIMAL_SIZE;
      m_queuePanel.Title = MyTexts.GetString(MyMedievalTexts.ControlName_CraftingQueue);
      m_queuePanel.TitleFixedWidth = m_queuePanel.Size.X * 0.7f;
      m_queuePanel.TitleColor = new Color(86, 201, 255);
      m_centerPanel.Controls.Add(m_queuePanel);

      if (m_controller.ManualActivated)
      {
        // A 5-pixel gap, converted to normalized width, used between queue cells and beside the
        // take-all button.
        float queueSpacing = MyGuiManager.GetNormalizedSizeFromScreenSize(new Vector2(5f, 0.0f)).X;
        // The height is the panel's inner height plus 40 reference units. The width is then
        // replaced by six gaps plus 525 reference units.
        Vector2 queueSize = m_queuePanel.Size - m_queuePanel.Padding.SizeChange + new Vector2(0f, 40f / MyGuiConstants.GUI_OPTIMAL_SIZE.Y);
        queueSize.X = 6f * queueSpacing + 525f / MyGuiConstants.GUI_OPTIMAL_SIZE.X;
        m_craftingQueue = new MyList();
        m_craftingQueue.ScissorContent = true;
        m_craftingQueue.ItemOffset = new Vector2(4f, 2f) / MyGuiConstants.GUI_OPTIMAL_SIZE;
        m_craftingQueue.IsVertical = false;
        m_craftingQueue.Datasource = new QueueListDatasource(m_controller);
        m_craftingQueue.Padding = queueSpacing;
        m_craftingQueue.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_TOP;
        m_craftingQueue.Size = queueSize;
        // Aligns the queue's top edge near the top padding of the panel.
        m_craftingQueue.Position = new Vector2(0f, -0.5f * m_queuePanel.Size.Y + 0.85f * m_queuePanel.Padding.Top);
        m_queuePanel.Insert(m_craftingQueue);

        m_takeAllButton = new MyGuiControlImageButton();
        m_takeAllButton.ApplyStyle(MyStringId.GetOrCompute("DecoratedPanel_Button_Small"));
        m_takeAllButton.Text = (MyTexts.GetString(MyMedievalTexts.CraftingScreen_All));
        m_takeAllButton.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_RIGHT_AND_VERTICAL_TOP;
        m_takeAllButton.Size = new Vector2(50 / MyGuiConstants.GUI_OPTIMAL_SIZE.X, 105 / MyGuiConstants.GUI_OPTIMAL_SIZE.Y);
        // Puts the take-all button just left of the queue's left edge, on the same top line.
        m_takeAllButton.Position = new Vector2(-0.5f * queueSize.X - queueSpacing, m_craftingQueue.Position.Y);
        m_takeAllButton.CanHaveFocus = false;
        m_takeAllButton.ButtonClicked += OnTakeAllClicked;
        m_takeAllButton.OnMouseOverChanged += OnTakeAllMouseOverChanged;
        m_queuePanel.Insert(m_takeAllButton);
        // Counts slots holding finished items. The button appears only when there are at least
        // two, since a single item can be taken directly. OnCraftingQueueUpdated repeats this
        // rule.
        int filledQueueItemCount = 0;
        for (int index = 0; index < m_controller.NumberOfQueueItems; ++index)
        {
          var itemNullable = m_controller.GetItemAtIndex(index);
          if (itemNullable.HasValue && itemNullable.Value.Item != null)
            ++filledQueueItemCount;
        }
        
        m_takeAllButton.Visible = filledQueueItemCount > 1;
      }
      else
      {
        m_queuePanel.Title = MyTexts.GetString(MyMedievalTexts.ControlName_CraftingQueue_Automatic);
      }
    }

    /// <summary>
    /// Shows a bag button in the corner only when the input or output inventory is a MyInventory
    /// marked ShownInGUI. It then builds the local inventory grid inside a one-item list.
    /// </summary>
    private void CreateInventoryPanel()
    {
      var panelStyle = MyDecoratedPanel.PanelStyle.TitledDark;
      var inputInventory = m_controller.InputInventory as MyInventory;
      if ((inputInventory != null && inputInventory.ShownInGUI) ||
          ((m_controller.OutputInventory as MyInventory)?.ShownInGUI == true))
      {
        // If we own an inventory that is shown in the GUI, let's show the button for quick access
        panelStyle |= MyDecoratedPanel.PanelStyle.StorageButton;
      }
      m_inventoryPanel = new MyDecoratedPanel(panelStyle);
      m_inventoryPanel.Size = new Vector2(730, 390) / MyGuiConstants.GUI_OPTIMAL_SIZE;
      m_inventoryPanel.Title = MyTexts.GetString(MyMedievalTexts.ControlName_Inventory);
      m_inventoryPanel.TitleFixedWidth = m_inventoryPanel.Size.X * 0.7f;
      m_inventoryPanel.TitleColor = new Color(255, 109, 107);
      m_inventoryPanel.Layout = new MyVerticalLayoutBehavior(MyHorizontalAlignment.Center, m_inventoryPanel.Padding, 0f);
      m_centerPanel.Controls.Add(m_inventoryPanel);

      if(panelStyle.HasFlag(MyDecoratedPanel.PanelStyle.StorageButton))
      {
        m_inventoryPanel.ApplyTopRightButtonStyle("DecoratedPanel_BagButton");
        m_inventoryPanel.SetTopRightButtonTooltip(MyMedievalTexts.CraftingScreen_OpenInventory);
        m_inventoryPanel.OnTopRightButtonClicked += ShowInventoryClicked;
      }

      Vector2 normalizedSize = new Vector2(630f, 120) / MyGuiConstants.GUI_OPTIMAL_SIZE;
      m_inventoryControl = new MyInventoryControl(m_controller.LocalInventory, normalizedSize.X, 7);
      m_inventoryControl.ShowLabels = false;
      // The same four grid handlers are attached to right-panel inventory grids, so all grids
      // share one transfer logic.
      m_inventoryControl.InventoryGrid.ItemDragged += OnItemDragged;
      m_inventoryControl.InventoryGrid.ItemReleased += OnItemReleased;
      m_inventoryControl.InventoryGrid.ItemClicked += OnItemClicked;
      m_inventoryControl.InventoryGrid.ItemDoubleClicked += OnItemDoubleClicked;

      m_inventoryList = new MyList();
      m_inventoryList.LayoutStyle = MyGuiControlLayoutStyle.Vertical;
      // Hosting the control in a list lets OnLocalInventoryChanged rebuild it with RefreshList.
      m_inventoryList.Datasource = new PlayerInventoryListDatasource(m_inventoryControl);
      m_inventoryPanel.Insert(m_inventoryList);
    }

    /// <summary>
    /// Swaps this screen for the inventory screen on the same controller when the controller has an
    /// input or output inventory.
    /// </summary>
    private void ShowInventoryClicked(MyDecoratedPanel obj)
    {
      if (m_controller.InputInventory != null || m_controller.OutputInventory != null)
      {
        CloseScreen();
        MyGuiSandbox.AddScreen(new MyInventoryScreen(m_controller));
      }
    }
    
    /// <summary>
    /// Fills the right column with a control for each power provider the factory can build and for
    /// each additional inventory. Non-MyInventory inventories are always shown, and MyInventory
    /// ones only when ShownInGUI.
    /// </summary>
    private void CreateAdditionalPanels()
    {
      foreach (var provider in m_controller.PowerProviders)
      {
        MyPowerProviderControl control;
        if (MyPowerProviderControlFactory.TryCreateControl(provider, out control))
        {
          m_rightPanel.Controls.Add(control);
          
          // The inventory grid is found by the control name "Inventory". When present, it gets the
          // same handlers as the local grid and is registered for transfers and drag constraints.
          MyInventoryControl inventoryControl = control.Controls.GetControlByName("Inventory") as MyInventoryControl;
          if (inventoryControl != null)
          {
            inventoryControl.InventoryGrid.ItemDragged += OnItemDragged;
            inventoryControl.InventoryGrid.ItemReleased += OnItemReleased;
            inventoryControl.InventoryGrid.ItemClicked += OnItemClicked;
            inventoryControl.InventoryGrid.ItemDoubleClicked += OnItemDoubleClicked;
            m_otherInventories.Add(inventoryControl.Inventory);
            m_controlMapping[inventoryControl.Inventory] = inventoryControl;
          }
        }
      }

      foreach (MyInventoryBase inventory in m_controller.AdditionalInventories)
      {
        MyInventory myInventory = inventory as MyInventory;
        if (myInventory == null || myInventory.ShownInGUI)
        {
          MyAdditionalInventoryControl control = new MyAdditionalInventoryControl(inventory);
          m_rightPanel.Controls.Add(control);
          MyInventoryControl inventoryControl =
            control.Controls.GetControlByName("Inventory") as MyInventoryControl;
          if (inventoryControl != null)
          {
            inventoryControl.InventoryGrid.ItemDragged += OnItemDragged;
            inventoryControl.InventoryGrid.ItemReleased += OnItemReleased;
            inventoryControl.InventoryGrid.ItemClicked += OnItemClicked;
            inventoryControl.InventoryGrid.ItemDoubleClicked += OnItemDoubleClicked;
            m_otherInventories.Add(inventoryControl.Inventory);
            m_controlMapping[inventoryControl.Inventory] = inventoryControl;
          }
        }
      }
    }

    /// <summary>
    /// Works out a click's source and target. The source is the inventory of the clicked grid's
    /// control. The target is the local inventory, or, when the source is the local inventory, the
    /// first other inventory that can accept one unit. Both fields stay null if the grid has no
    /// inventory control.
    /// </summary>
    private void GetSourceAndDestinationInventories(MyGrid grid, MyDefinitionId itemId)
    {
      m_sourceInv = null;
      m_destinationInv = null;
      MyInventoryControl inventoryControl = grid.UserData as MyInventoryControl;
      if (inventoryControl == null)
        return;

      m_sourceInv = inventoryControl.Inventory;
      if (m_sourceInv == null)
        return;

      var inventory = m_controller.LocalInventory;
      if (inventory == null)
        return;

      m_destinationInv = inventory != m_sourceInv ? inventory : GetOtherInventory(itemId);
    }

    /// <summary>
    /// Scans m_otherInventories in insertion order and returns the first that accepts at least one
    /// unit of the item. It returns null when none does.
    /// </summary>
    private MyInventoryBase GetOtherInventory(MyDefinitionId itemId)
    {
      foreach (var kv in m_otherInventories)
      {
        if (kv.CanAddItems(itemId, 1))
          return kv;
      }
      return null;
    }
    
    /// <summary>
    /// Opens the crafting help message box and, when it is a medieval message box, lets the help
    /// key close it again.
    /// </summary>
    private void ShowHelp()
    {
      MyMedievalMessageBox medievalMessageBox = MyMessageBox.Show(MyMedievalTexts.Crafting_ContextualHelp, MyCommonTexts.ControlName_Help,
                                                                  MyMessageBoxButtons.OK, MyMessageBoxIcon.Warning,
                                                                  MyMessageBoxDefaultButton.Button1, null) as MyMedievalMessageBox;
      medievalMessageBox?.SetupCloseOnHelp();
    }

    private void HandleHelpClicked(MyDecoratedPanel obj)
    {
      ShowHelp();
    }

    #region Input handling
    private void OpenHelpScreen(ref MyInputContext.ActionEvent action)
    {
      ShowHelp();
    }

    /// <summary>
    /// If the controller has neither input nor output inventory, the key only closes the screen,
    /// and only when m_closeOnEsc is set. Otherwise it replaces this screen with the inventory
    /// screen.
    /// </summary>
    private void HandleInventoryKey(ref MyInputContext.ActionEvent action)
    {
      // Handle as a toggle for this screen.
      if (m_controller.InputInventory == null && m_controller.OutputInventory == null)
      {
        if (m_closeOnEsc)
          Canceling();
      }
      else
      {
        Canceling();
        MyGuiSandbox.AddScreen(new MyInventoryScreen(m_controller));
      }
    }

    #endregion

    #region Event handlers
    /// <summary>
    /// Rebuilds the queue cells, recounts finished items for the take-all button and matches that
    /// button's height to the first queue cell, minus 0.001. It then refreshes recipes and
    /// requirements, since crafting consumes ingredients. m_craftingQueue is null in automatic
    /// mode, hence the null-conditional call.
    /// </summary>
    private void OnCraftingQueueUpdated()
    {
      m_craftingQueue?.RefreshList(false);

      ProfilerShort.Begin("OnCraftingQueueUpdated");
      
      if (m_controller.ManualActivated)
      {
        int numberOfValidItem = 0;

        for (int index = 0; index < m_controller.NumberOfQueueItems; ++index)
        {
          var itemNullable = m_controller.GetItemAtIndex(index);
          if (itemNullable.HasValue && itemNullable.Value.Item != null)
            ++numberOfValidItem;
        }

        m_takeAllButton.Visible = numberOfValidItem > 1;
        if (m_takeAllButton.Visible && m_craftingQueue != null && m_craftingQueue.Items.Count > 0)
        {
          m_takeAllButton.Size = new Vector2(m_takeAllButton.Size.X, m_craftingQueue.Items[0].Size.Y - 0.001f);
        }
      }
      
      ProfilerShort.End();
      m_recipeList.RefreshList(false);
      RefreshSelectedRecipePanel();
    }

    /// <summary>
    /// Shows the controller's error text. The pending clear is removed before a new one is
    /// scheduled, so a fresh error restarts the 3000 delay instead of being cleared early by an
    /// older callback.
    /// </summary>
    private void OncraftError(string text)
    {
      if (m_craftErrorLabel != null)
      {
        m_craftErrorLabel.Text = text;
        MySession.Static.SystemUpdateScheduler.RemoveScheduledUpdate(ClearError);
        MySession.Static.SystemUpdateScheduler.AddScheduledCallback(ClearError, 3000);
      }
      m_recipeList.RefreshList(false);
      RefreshSelectedRecipePanel();
      
      // An empty or whitespace error, used to reset the label, stays silent.
      if(!String.IsNullOrWhiteSpace(text))
        MyGuiAudio.PlaySound(new MyCueId("HudErrorCrafting"));
    }

    /// <summary>
    /// The scheduler calls this once the error delay passes. It only blanks the label if the panel
    /// still exists.
    /// </summary>
    private void ClearError(long deltaFrames)
    {
      if (m_craftErrorLabel != null)
        m_craftErrorLabel.Text = string.Empty;
    }

    /// <summary>
    /// Refreshes recipe rows and requirements for the new contents. It then detaches the shared
    /// inventory control from its current parent, so the list rebuild can insert the same instance
    /// again.
    /// </summary>
    private void OnLocalInventoryChanged(MyInventoryBase obj)
    {
      m_recipeList.RefreshList(false);
      RefreshSelectedRecipePanel();

      ProfilerShort.Begin("OnLocalInventoryChanged");
      (m_inventoryControl.Owner as MyGuiControlParent).Controls.Remove(m_inventoryControl, false);
      m_inventoryList.RefreshList(true);
      ProfilerShort.End();
    }

    /// <summary>
    /// Moves the highlight: the previously selected row's label goes back to the unselected brown
    /// and the new row's label turns white. The recipe is read from the row's UserData.
    /// </summary>
    private void RecipeList_OnItemSelected(MyList list, int index, MyGuiControlBase item)
    {
      MyGuiAudio.PlaySound(MyGuiSounds.HudClick);
      if (m_selectedRecipeItem != null)
      {
        MyGuiControlLabel previousNameLabel = m_selectedRecipeItem.Controls.GetControlByName("label") as MyGuiControlLabel;
        if (previousNameLabel != null)
          previousNameLabel.ColorMask = new Color(60, 32, 0);
      }

      // Rows come from RecipeListDatasource, so the item is expected to be a MyGuiControlParent.
      MyGuiControlParent parent = item as MyGuiControlParent;
      MyGuiControlLabel nameLabel = parent.Controls.GetControlByName("label") as MyGuiControlLabel;
      if (nameLabel != null)
        nameLabel.ColorMask = Color.White;
      m_selectedRecipeItem = parent;
      m_selectedRecipe = item.UserData as MyCraftingRecipeDefinition;
      RefreshSelectedRecipePanel();
    }

    /// <summary>
    /// Enables crafting only if, for every prerequisite, the local inventory plus the output
    /// inventory hold enough. For example, needing 4 planks with 3 local and 1 in the output
    /// passes, since 3 + 1 &gt;= 4. It stops at the first shortage and rebuilds the requirements
    /// grid with a new datasource.
    /// </summary>
    private void RefreshSelectedRecipePanel()
    {
      ProfilerShort.Begin("RefreshSelectedRecipePanel");
      if (m_selectedRecipe != null)
      {
        m_selectedRecipePanel.Title = m_selectedRecipe.DisplayNameText;
        bool canCraft = true;
        foreach (MyCraftingRecipeDefinition.Item prerequisite in m_selectedRecipe.Prerequisites)
        {
          if (m_controller.LocalInventory.GetItemAmountFuzzy(prerequisite.Id) + (m_controller.OutputInventory?.GetItemAmountFuzzy(prerequisite.Id) ?? 0) < prerequisite.Amount)
          {
            canCraft = false;
            break;
          }
        }
        m_craftButton.Enabled = canCraft;
        m_prereqsList.Datasource = new RequirementsListDatasource(m_controller, m_selectedRecipe);
      }
      else
        m_craftButton.Enabled = false;
      
      ProfilerShort.End();
    }

    /// <summary>
    /// Clears any old error, then queues crafts from the double-clicked row. Ctrl+Shift queues 15,
    /// Shift 10, Ctrl 5, and no modifier 1, each as a separate Craft call.
    /// </summary>
    private void RecipeList_OnItemDoubleClicked(MyList list, int index, MyGuiControlBase item)
    {
      MyGuiAudio.PlaySound(MyGuiSounds.HudClick);
      if (m_craftErrorLabel != null)
        m_craftErrorLabel.Text = string.Empty;
      MyCraftingRecipeDefinition userData = item.UserData as MyCraftingRecipeDefinition;
      int craftCount = 1;
      if (MyInput.Static.IsAnyShiftKeyDown() && MyInput.Static.IsAnyCtrlKeyDown())
        craftCount = 15;
      else if (MyInput.Static.IsAnyShiftKeyDown())
        craftCount = 10;
      else if (MyInput.Static.IsAnyCtrlKeyDown())
        craftCount = 5;

      for (int repeat = 0; repeat < craftCount; ++repeat)
        m_controller.Craft(userData);
    }

    /// <summary>
    /// Closes the controller as well as the screen, unlike the input-action close.
    /// </summary>
    private void OnCloseClicked(MyDecoratedPanel obj)
    {
      m_controller.Close();
      CloseScreen();
    }

    /// <summary>
    /// Same modifier counts as the double click (15, 10, 5 or 1), applied to the selected recipe.
    /// The button is enabled only when a recipe is selected.
    /// </summary>
    private void OnCraftButtonClicked(MyGuiControlImageButton obj)
    {
      int craftAmount = 1;
      if (MyInput.Static.IsAnyShiftKeyDown() && MyInput.Static.IsAnyCtrlKeyDown())
        craftAmount = 15;
      else if (MyInput.Static.IsAnyShiftKeyDown())
        craftAmount = 10;
      else if (MyInput.Static.IsAnyCtrlKeyDown())
        craftAmount = 5;

      for (int index = 0; index < craftAmount; ++index)
        m_controller.Craft(m_selectedRecipe);
    }

    /// <summary>
    /// A plain double click moves the whole stack, since 0 makes Transfer use the item's full
    /// amount. With any modifier held it does nothing, leaving modifier clicks to OnItemClicked.
    /// </summary>
    private void OnItemDoubleClicked(MyGrid grid, MyGrid.EventArgs args)
    {
      if (MyInput.Static.IsAnyShiftKeyDown() || MyInput.Static.IsAnyCtrlKeyDown() || MyInput.Static.IsAnyAltKeyDown())
        return;

      MyGrid.Item itemAt = grid.TryGetItemAt(args.ItemIndex);
      if (itemAt == null)
        return;
      MyInventoryItem userData = itemAt.UserData as MyInventoryItem;
      if (userData == null)
        return;

      GetSourceAndDestinationInventories(grid, userData.DefinitionId);
      if (m_sourceInv == null || m_destinationInv == null || m_sourceInv == m_destinationInv)
        return;

      Transfer(m_sourceInv, m_destinationInv, userData, 0);
    }

    /// <summary>
    /// Handles primary clicks with modifiers: Shift sends every item of that type through the
    /// server, Ctrl moves half rounded up, and Alt moves one. A plain click moves nothing.
    /// </summary>
    private void OnItemClicked(MyGrid grid, MyGrid.EventArgs args)
    {
      if (args.Action != MyGuiConstants.ACTION_PRIMARY_CLICK)
        return;

      MyGrid.Item itemAt = grid.TryGetItemAt(args.ItemIndex);
      if (itemAt == null)
        return;
      MyInventoryItem userData = itemAt.UserData as MyInventoryItem;
      if (userData == null)
        return;

      GetSourceAndDestinationInventories(grid, userData.DefinitionId);
      if (m_sourceInv == null || m_destinationInv == null)
        return;

      if (m_destinationInv == m_sourceInv)
        return;

      if (MyInput.Static.IsAnyShiftKeyDown())
        TransferAll(m_sourceInv, m_destinationInv, userData.DefinitionId);
      else if (MyInput.Static.IsAnyCtrlKeyDown())
      {
        // Rounds up, so a stack of 5 sends 3 and a stack of 1 still sends 1.
        int amount = (int) Math.Ceiling(userData.Amount * 0.5f);
        Transfer(m_sourceInv, m_destinationInv, userData, amount);
      }
      else
      {
        if (!MyInput.Static.IsAnyAltKeyDown())
          return;
        Transfer(m_sourceInv, m_destinationInv, userData, 1);
      }
    }

    /// <summary>
    /// On secondary release, consumables are activated for the local character and other items go
    /// to the current toolbar. The index is checked against the inventory's item count first.
    /// </summary>
    private void OnItemReleased(MyGrid grid, MyGrid.EventArgs args)
    {
      if (args.Action != MyGuiConstants.ACTION_SECONDARY_CLICK)
        return;

      MyInventoryControl userData = grid.UserData as MyInventoryControl;
      if (userData == null)
        return;

      m_sourceInv = userData.Inventory;
      if (m_sourceInv == null || m_sourceInv.Items.Count <= args.ItemIndex)
        return;

      MyInventoryItem inventoryItem = m_sourceInv.Items[args.ItemIndex];
      if (inventoryItem == null)
        return;

      // Handle consumable activation
      if (inventoryItem is MyInventoryConsumableItem)
      {
        MyItemActivateHelper.ActivateItem(MySession.Static.LocalCharacter, m_sourceInv, inventoryItem, true);
      }
      else
      {
        MyToolbarHelper.AddItemToToolbar(MyLocalToolbar.Current, inventoryItem, true);
      }
    }

    /// <summary>
    /// Handlers are detached while the controller takes all items, so events raised during that are
    /// ignored. They are then reattached and called once by hand to refresh the queue, recipes and
    /// inventory grid in one pass.
    /// </summary>
    private void OnTakeAllClicked(MyGuiControlImageButton obj)
    {
      m_controller.OnCraftingQueueUpdated -= OnCraftingQueueUpdated;
      m_controller.LocalInventory.ContentsChanged -= OnLocalInventoryChanged;
      m_inventoryControl.UnbindEvents();
      m_controller.TakeAllItems();
      m_takeAllButton.Visible = false;
      MyGuiAudio.PlaySound(MyGuiSounds.HudTake);
      m_controller.OnCraftingQueueUpdated += OnCraftingQueueUpdated;
      m_controller.LocalInventory.ContentsChanged += OnLocalInventoryChanged;
      OnCraftingQueueUpdated();
      OnLocalInventoryChanged(m_controller.LocalInventory);
      m_inventoryControl.BindEvents();
      m_inventoryControl.Refresh();
    }

    /// <summary>
    /// Highlights every queue cell while the pointer is over the take-all button, to show what it
    /// will take.
    /// </summary>
    private void OnTakeAllMouseOverChanged(MyGuiControlBase control, bool isOver)
    {
      foreach(MyGuiControlBase craftingQueueItem in m_craftingQueue.Items)
      {
        var queueItem = craftingQueueItem as MyCraftingQueueItem;
        queueItem?.SetHighlight(isOver);
      }
    }

    /// <summary>
    /// Starts a drag from any grid. For inventory items, it marks every other inventory grid that
    /// cannot accept one unit as constrained, sets the drag label and disables the toolbar when the
    /// item cannot be activated.
    /// </summary>
    private void OnItemDragged(MyGrid gridControl, MyGrid.EventArgs args)
    {
      m_dragAndDropInfo = new MyDragAndDropInfo()
      {
        Grid = gridControl,
        ItemIndex = args.ItemIndex
      };

      MyGrid.Item item = m_dragAndDropInfo.Grid.GetItemAt(m_dragAndDropInfo.ItemIndex.Value);
      m_dragAndDrop.StartDragging(MyDropHandleType.MouseRelease, args.Action, item, m_dragAndDropInfo);

      if (!(item.UserData is MyInventoryItem))
        return;

      MyInventoryItem inventoryItem = (MyInventoryItem) item.UserData;

      // The local grid is marked only when the drag comes from another grid and the local
      // inventory rejects the item.
      if (m_inventoryControl.InventoryGrid != gridControl && !m_inventoryControl.Inventory.CanAddItems(inventoryItem.DefinitionId, 1))
      {
        m_inventoryControl.SetInventoryConstrained(true);
      }
      
      foreach (KeyValuePair<MyInventoryBase, MyInventoryControl> control in m_controlMapping)
      {
        if (control.Value.InventoryGrid != gridControl &&
            !control.Value.Inventory.CanAddItems(inventoryItem.DefinitionId, 1))
          control.Value.SetInventoryConstrained(true);
      }

      // Default text
      m_dragAndDrop.Text = string.Format("{0}x", inventoryItem.Amount);

      // Show split amount text.
      if (args.Action == MyGuiConstants.ACTION_SECONDARY_CLICK)
      {
        if (MyInput.Static.IsAnyCtrlKeyDown())
        {
          m_dragAndDrop.Text = "?x";
        }
        else
        {
          var amount = (int)Math.Ceiling(inventoryItem.Amount * 0.5f);
          m_dragAndDrop.Text = string.Format("{0}x", amount);
        }
      }

      if (!MyItemActivateHelper.CanActivateItem(MySession.Static.LocalCharacter, inventoryItem))
      {
        m_toolbarControl.Enabled = false;
      }
    }

    /// <summary>
    /// Clears the constraint marks, then takes one of three paths: a drop on the toolbar, a drop on
    /// another inventory grid, or a drop outside any grid, which offers to drop the item into the
    /// world. The toolbar always gets the event afterwards, and the drag state is reset.
    /// </summary>
    private void OnItemDropped(object sender, MyDragAndDropEventArgs eventArgs)
    {
      if (eventArgs.Item.UserData is MyInventoryItem)
      {
        if (m_inventoryControl != null)
          m_inventoryControl.SetInventoryConstrained(false);
        foreach (KeyValuePair<MyInventoryBase, MyInventoryControl> control in m_controlMapping)
        {
          control.Value.SetInventoryConstrained(false);
        }
      }

      if (eventArgs.DropTo.Grid != null)
      {
        MyGuiAudio.PlaySound(MyGuiSounds.HudPickItem);

        MyInventoryItem itemToDrop = eventArgs.Item.UserData as MyInventoryItem;
        if (itemToDrop != null && eventArgs.DropTo.ItemIndex != null)
        {
          MyGrid dragFromGrid = eventArgs.DragFrom.Grid;
          MyGrid dropToGrid = eventArgs.DropTo.Grid;

          MyInventoryControl dragFromOwner = dragFromGrid.Owner as MyInventoryControl;
          // A toolbar slot can only point at the character's own items. So an item dragged from a
          // foreign inventory is first moved into the character's main inventory, half on a
          // secondary drag, and the toolbar entry is added only if that move succeeds.
          if (dropToGrid.Owner == m_toolbarControl)
          {
            // Giving the item to the local character's toolbar
            MyToolbarItem toolbarItem = MyToolbarHelper.CreateToolbarItem(itemToDrop);
            if (toolbarItem != null)
            {
              bool dropItem = true;
              if (dragFromOwner != null && dragFromOwner.Inventory != null &&
                  dragFromOwner.InventoryOwner != MySession.Static.LocalCharacter)
              {
                // The inventory being dragged from is another inventory than the local player's
                MyInventoryBase characterInventory = MySession.Static.LocalCharacter.GetInventory(MyCharacterConstants.MainInventory);
                m_sourceInv = dragFromOwner.Inventory;
                m_destinationInv = characterInventory;
                m_transferItem = itemToDrop;
                int transferAmount = m_transferItem.Amount;
                if (eventArgs.DragAction == MyGuiConstants.ACTION_SECONDARY_CLICK)
                {
                  transferAmount = (int) Math.Ceiling(transferAmount * 0.5f);
                }

                // Passing the current item count as the index places the moved stack after the
                // character's existing items.
                dropItem = Transfer(m_sourceInv, m_destinationInv, m_transferItem, transferAmount,
                  characterInventory.ItemCount);

                // Replace the main object builder by one that has no reference to an inventory item
                MyObjectBuilder_ToolbarItemInventoryItem ob =
                  toolbarItem.GetObjectBuilder() as MyObjectBuilder_ToolbarItemInventoryItem;
                if (ob != null)
                {
                  ob.ItemId = null;
                  toolbarItem.Init(ob);
                }
              }

              if (dropItem)
              {
                MyToolbarHelper.DropItemToToolbar(toolbarItem, eventArgs.DropTo.ItemIndex.Value);
              }
            }
            else
              MyHud.Notifications.Add(m_invalidToolbarItemNotification);
          }
          else
          {
            // We are dropping the item on another inventory or custom grid
            MyInventoryControl dropToOwner = dropToGrid.Owner as MyInventoryControl;
            if (dragFromOwner != null && dropToOwner != null)
            {
              MyInventoryBase fromInventory = dragFromOwner.Inventory;
              MyInventoryBase toInventory = dropToOwner.Inventory;
              // The transfer goes ahead unless both grids lack an inventory. A move between
              // different inventories and a rearrangement within one inventory take separate
              // paths.
              if (!(fromInventory == null && toInventory == null))
              {
                m_sourceInv = fromInventory;
                m_destinationInv = toInventory;
                m_transferItem = itemToDrop;
                if (fromInventory != toInventory)
                {
                  // We are moving the item from one inventory to another
                  ItemDroppedDifferentInventories(eventArgs);
                }
                else
                {
                  // We are moving the item within the same inventory
                  ItemDroppedSameInventory(eventArgs);
                }
              }
            }
          }
        }
      }
      else
      {
        // Dropped outside any grid: the item recorded when the drag began is offered for dropping
        // into the world, if it came from an inventory grid.
        MyInventoryControl dragFromOwner = m_dragAndDropInfo.Grid.UserData as MyInventoryControl;
        if (dragFromOwner != null)
        {
          MyGrid.Item itemAt = m_dragAndDropInfo.Grid.TryGetItemAt(m_dragAndDropInfo.ItemIndex.Value);
          if (itemAt != null)
          {
            MyInventoryItem item = itemAt.UserData as MyInventoryItem;
            if (item != null)
              DropItem(dragFromOwner, item);
          }
        }
      }
      m_toolbarControl.HandleDragAndDrop(sender, eventArgs);
      m_dragAndDropInfo = null;
      m_toolbarControl.Enabled = true;
    }

    /// <summary>
    /// With Ctrl, asks for an amount from 0 up to the stack size before moving. Otherwise it moves
    /// the whole stack, or half rounded up on a secondary drag, into the slot it was dropped on.
    /// </summary>
    private void ItemDroppedDifferentInventories(MyDragAndDropEventArgs eventArgs)
    {
      if (MyInput.Static.IsAnyCtrlKeyDown())
      {
        ShowAmountTransferDialog(MyCommonTexts.DialogAmount_AddAmountCaption, m_transferItem.Amount,
            delegate (int manualInput) { Transfer(m_sourceInv, m_destinationInv, m_transferItem, manualInput, eventArgs.DropTo.ItemIndex.Value); });
      }
      else
      {
        var amountToTransfer = m_transferItem.Amount;
        if (eventArgs.DragAction == MyGuiConstants.ACTION_SECONDARY_CLICK)
        {
          amountToTransfer = (int) Math.Ceiling(amountToTransfer * 0.5f);
        }
        Transfer(m_sourceInv, m_destinationInv, m_transferItem, amountToTransfer, eventArgs.DropTo.ItemIndex.Value);
      }
    }
    /// <summary>
    /// Moves or splits within one inventory. Without Ctrl, a drop back onto the slot it came from
    /// on the same grid is ignored, so the stack doesn't move onto itself.
    /// </summary>
    private void ItemDroppedSameInventory(MyDragAndDropEventArgs eventArgs)
    {
      var index = eventArgs.DropTo.ItemIndex.Value;
      if (MyInput.Static.IsAnyCtrlKeyDown())
      {
        ShowAmountTransferDialog(MyCommonTexts.DialogAmount_AddAmountCaption, m_transferItem.Amount,
            delegate (int manualInput) { Transfer(m_sourceInv, m_destinationInv, m_transferItem, manualInput, index); });
      }
      else
      {
        var amountToTransfer = m_transferItem.Amount;
        if (eventArgs.DragAction == MyGuiConstants.ACTION_SECONDARY_CLICK)
        {
          amountToTransfer = (int) Math.Ceiling(amountToTransfer * 0.5f);
        }

        if (index >= 0 && m_sourceInv != null &&
            !(eventArgs.DragFrom.Grid == eventArgs.DropTo.Grid && eventArgs.DragFrom.ItemIndex == index))
        {
          Transfer(m_sourceInv, m_destinationInv, m_transferItem, amountToTransfer, index);
        }
      }
    }

    /// <summary>
    /// Moves part of m_transferItem to another slot of the same inventory. Zero or negative amounts
    /// do nothing.
    /// </summary>
    private void SplitAmount(int amount, int dropIndex)
    {
      if (amount <= 0)
        return;

      Transfer(m_sourceInv, m_sourceInv, m_transferItem, amount, dropIndex);
    }

    /// <summary>
    /// Picks a label for an inventory. Area inventories use their id. Otherwise it tries the owning
    /// entity's DisplayName, then DisplayNameText, then Name, and falls back to the inventory id
    /// when there is no container entity.
    /// </summary>
    public static MyStringHash GetInventoryGuiName(MyInventoryBase inventory)
    {
      if (inventory is MyAreaInventory)
        return inventory.InventoryId;
      
      if (inventory.Container != null && inventory.Container.Entity != null)
      {
        if (inventory.Container.Entity.DisplayName != null)
          return MyStringHash.GetOrCompute(inventory.Container.Entity.DisplayName);
        else
        {
          MyEntity entity = inventory.Container.Entity;
          if (entity.DisplayNameText != null)
            return MyStringHash.GetOrCompute(entity.DisplayNameText);
          else
          {
            return MyStringHash.GetOrCompute(inventory.Container.Entity.Name);
          }
        }
      }

      return inventory.InventoryId;
    }

    /// <summary>
    /// Distance from the local character to the inventory's entity, truncated to two decimals, for
    /// example 3.14159 becomes 314 / 100 = 3.14. It returns null for area inventories, the
    /// character's own inventory, a missing character or a missing container.
    /// </summary>
    public static float? GetDistanceToInventory(MyInventoryBase inventory)
    {
      float? result = null;
      if (inventory != null && MySession.Static.LocalCharacter != null && !(inventory is MyAreaInventory) &&
          inventory.Entity != MySession.Static.LocalCharacter && inventory.Container != null)
      {
        result = (float) (inventory.Container.Entity.GetPosition() -
                          MySession.Static.LocalCharacter.PositionComp.GetPosition())
        .Length();
        result = (int) (result * 100) / 100f;
      }

      return result;
    }

    /// <summary>
    /// Runs on the client that asked for a transfer-all, to report why it stopped. If the item,
    /// entity or inventory can't be resolved, a generic full or constraint notice is shown.
    /// Otherwise the notice names the item and the target, as "entity name - inventory name" when
    /// the inventory has its own display name.
    /// </summary>
    [Event]
    [Reliable]
    [Client]
    private static void TransferAll_Notify(MyInventoryTransferResult result, SerializableDefinitionId itemDefitionId,
                                           long targetEntityId, MyStringHash targetInventoryId)
    {
      MyHudNotification notification = null;
      MyDefinitionManager.TryGet<MyInventoryItemDefinition>(itemDefitionId, out var definition);
      MySession.Static.Scene.TryGetEntity((EntityId)targetEntityId, out MyEntity entity);
      MyInventoryBase targetInventory = null;
      if (entity != null)
      {
        targetInventory = entity.GetInventory(targetInventoryId);
      }
      
      if (definition == null || entity == null || targetInventory == null)
      {
        if (result == MyInventoryTransferResult.Full)
        {
          MyHud.Notifications.Add(MyNotificationSingletons.InventoryFull);
        }
        else if (result == MyInventoryTransferResult.ConstraintFailed)
        {
          MyHud.Notifications.Add(MyNotificationSingletons.InventoryConstraint);
        }
        return;
      }
      
      string inventoryCustomName = entity.DisplayNameText;
      if (targetInventory.DisplayName != MyStringId.NullOrEmpty)
      {
        inventoryCustomName += " - " + MyTexts.GetString(targetInventory.DisplayName);
      }
      
      if (result == MyInventoryTransferResult.Full)
      {
        notification = new MyHudNotification(MyCommonTexts.NotificationInventoryFullParam, 2500, MyGuiConstants.DEFAULT_FONT,
          MyGuiConstants.NOTIFICATION_COLOR_ERROR, MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER, 2);
        notification.SetTextFormatArguments(definition.DisplayNameText, inventoryCustomName);
      }
      else if (result == MyInventoryTransferResult.ConstraintFailed)
      {
        notification = new MyHudNotification(MyCommonTexts.NotificationInventoryConstraintParam, 2500, MyGuiConstants.DEFAULT_FONT,
          MyGuiConstants.NOTIFICATION_COLOR_ERROR, MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER, 2);
        notification.SetTextFormatArguments(definition.DisplayNameText, inventoryCustomName);
      }
      
      if (notification != null)
        MyHud.Notifications.Add(notification);
    }
    
    /// <summary>
    /// Server side of TransferAll. Both entities must exist and the sender must be allowed to use
    /// both, or the event is rejected as failed validation. It then moves each stack of the
    /// requested type and stops at the first stack that cannot move, sending the reason back.
    /// </summary>
    [Event]
    [Reliable]
    [Server]
    private static void TransferAll_Request(long srcEntity, MyStringHash srcInventory, long dstEntity,
                                            MyStringHash dstInventory, SerializableDefinitionId defId)
    {
      if (!MySession.Static.Scene.TryGetEntity((EntityId)srcEntity, out MyEntity srcObj))
        return;
      
      if (!MySession.Static.Scene.TryGetEntity((EntityId)dstEntity, out MyEntity dstObj))
        return;

      if (!MyGroundInventory.IsSenderAllowed(srcObj) || !MyGroundInventory.IsSenderAllowed(dstObj))
      {
        MyEventContext.ValidationFailed();
        return;
      }

      MyInventory sourceInventory = srcObj.GetInventory(srcInventory) as MyInventory;
      MyInventory targetInventory = dstObj.GetInventory(dstInventory) as MyInventory;
      
      if (sourceInventory == null || targetInventory == null)
        return;
      
      MyDefinitionId definitionId = defId;
      // Walking from the end keeps indices not yet visited valid when a transfer removes a stack
      // from the source list.
      for (int index = sourceInventory.ItemCount - 1; index >= 0; index--)
      {
        var item = sourceInventory.Items[index];
        if (item.DefinitionId != definitionId)
          continue;

        bool canAddItems = targetInventory.CheckConstraint(item.DefinitionId);
        
        if (canAddItems && MyInventory.Transfer(sourceInventory, targetInventory, item))
        {
          continue;
        }

        // A stack that passed the constraint check but still failed to move means the target is
        // full. Otherwise the constraint rejected it.
        MyInventoryTransferResult event_result = (canAddItems ? MyInventoryTransferResult.Full : MyInventoryTransferResult.ConstraintFailed);
        
        // When the request was raised on this machine, the notify handler is called directly.
        // Otherwise it is sent only to the requesting client.
        if (MyEventContext.Current.IsLocallyInvoked)
        {
          TransferAll_Notify(event_result, item.DefinitionId, targetInventory.Entity.EntityId, targetInventory.InventoryId);
        }
        else
        {
          MyMultiplayer.RaiseStaticEvent(s => TransferAll_Notify, event_result, (SerializableDefinitionId)item.DefinitionId,
            targetInventory.Entity.EntityId, targetInventory.InventoryId, MyEventContext.Current.Sender);  
        }
        return;
      }
    }

    //Transfer an inventory completely in another inventory
    private void TransferAll(MyInventoryBase inventory, MyInventoryBase otherInventory, MyDefinitionId defId)
    {
      MyInventory sourceInventory = inventory as MyInventory;
      MyInventory targetInventory = otherInventory as MyInventory;
      if (sourceInventory == null || targetInventory == null)
        return;

      MyMultiplayer.RaiseStaticEvent(s => TransferAll_Request,
        sourceInventory.Entity.EntityId, sourceInventory.InventoryId, targetInventory.Entity.EntityId, targetInventory.InventoryId, (SerializableDefinitionId)defId);
    }

    //Transfer one item from one inventory to another
    private bool Transfer(MyInventoryBase inventory, MyInventoryBase otherInventory, MyInventoryItem item, int setAmount, int index = -1)
    {
      int amount = setAmount == 0 ? item.Amount : setAmount;
      int transferLimit = amount;
      if (otherInventory is MyInventory && otherInventory != inventory)
      {
        bool space = otherInventory.CanAddItems(item.DefinitionId, item.Amount);
        if (space)
          transferLimit = item.Amount;
      }
      
      // Calculate the maximum amount that can be transferred
      int amountToTransfer = Math.Min(transferLimit, amount);
      // Nothing would move. The full-inventory notice is shown only when the local character owns
      // one side.
      if (amountToTransfer == 0)
      {
        // Generate proper notification
        if (MySession.Static.LocalCharacter == inventory.Entity || MySession.Static.LocalCharacter == otherInventory.Entity)
          MyHud.Notifications.Add(MyNotificationSingletons.InventoryFull);

        return false;
      }
      
      MyInventory sourceInventory = inventory as MyInventory;
      MyInventory targetInventory = otherInventory as MyInventory;
      return sourceInventory != null && targetInventory != null &&
             MyInventory.Transfer(sourceInventory, targetInventory, item.ItemId, index, amountToTransfer);
    }

    //Drop item from inventory
    private void DropItem(MyInventoryControl inventory, MyInventoryItem item)
    {
      m_sourceInv = inventory.Inventory;
      m_transferItem = item;
      if (MyInput.Static.IsKeyDown(MyKeys.Shift))
      {
        ShowAmountTransferDialog(MyMedievalTexts.InventoryScreen_ConfirmDrop_Amount, item.Amount, delegate (int amount)
        {
          if (amount > 0)
            DropItem(amount);
        });
      }
      else
      {
        MyInventoryItemDefinition itemDefinition = item.GetDefinition();
        ShowConfirmBox(MyTexts.Get(MyMedievalTexts.InventoryScreen_ConfirmDrop,
          itemDefinition != null ? itemDefinition.DisplayNameText : null, item.Amount), delegate { DropItem(item.Amount); });
      }
    }

    /// <summary>
    /// In creative mode the item is deleted at once. Otherwise a Yes/No box must be confirmed
    /// first.
    /// </summary>
    private void TryDeleteItem(MyInventoryControl inventory, MyInventoryItem item)
    {
      if (MySession.Static.CreativeMode)
      {
        DeleteItem(inventory, item);
        return;
      }
      string deleteMsg = MyTexts.GetString(MyMedievalTexts.CraftingScreen_DeleteConfirmationMessage);
      string yesNoTxt = MyTexts.GetString(MyCommonTexts.MessageBoxCaptionWarning);
      MyMessageBox.Show(deleteMsg, yesNoTxt, MyMessageBoxButtons.YesNo, MyMessageBoxIcon.Question, MyMessageBoxDefaultButton.Button1,
          delegate (MyDialogResult result)
          {
            if (result == MyDialogResult.Yes)
            {
              DeleteItem(inventory, item);
            }
          });
    }

    /// <summary>
    /// Removes the whole stack from the control's inventory. Non-MyInventory inventories are left
    /// untouched.
    /// </summary>
    private void DeleteItem(MyInventoryControl inventory, MyInventoryItem item)
    {
      m_sourceInv = inventory.Inventory;
      m_transferItem = item;
      MyInventory myInventory = m_sourceInv as MyInventory;
      if (myInventory == null)
        return;
      myInventory.Remove(item, item.Amount);
    }

    /// <summary>
    /// True only for a non-area inventory whose container entity is the entity the local player
    /// currently controls.
    /// </summary>
    public bool IsControlledCharacterOwned(MyInventoryBase inventory)
    {
      if (inventory != null)
      {
        MyEntityComponentContainer container = inventory.Container;
        if (container != null && container.Entity == MySession.Static.ControlledEntity)
        {
          return !(inventory is MyAreaInventory);
        }
      }

      return false;
    }

    /// <summary>
    /// Spawns the chosen amount of m_transferItem out of m_sourceInv. The sound plays even when the
    /// amount is zero and nothing spawns.
    /// </summary>
    private void DropItem(int amount)
    {
      MyGuiAudio.PlaySound(MyGuiSounds.HudItem);
      if(amount > 0)
        m_sourceInv.SpawnItem(m_transferItem.ItemId, amount);
    }

    /// <summary>
    /// The dialog accepts values from 0 to maxAmount and starts at 0. The callback gets the entered
    /// number when confirmed.
    /// </summary>
    public static void ShowAmountTransferDialog(MyStringId text, int maxAmount, Action<int> onConfirmed)
    {
      MyIntInputDialog myIntInputDialog = new MyIntInputDialog(MyTexts.GetString(text), 0, maxAmount, 0);
      myIntInputDialog.ResultCallback += onConfirmed;
      MyGuiSandbox.AddScreen(myIntInputDialog);
    }

    /// <summary>
    /// The callback runs only on Yes. Any other answer closes the box without effect.
    /// </summary>
    private MyMessageBox ShowConfirmBox(StringBuilder text, Action callback)
    {
      return MyMessageBox.Show(text.ToString(), MyTexts.GetString(MyCommonTexts.MessageBoxCaptionPleaseConfirm),
        MyMessageBoxButtons.YesNo, MyMessageBoxIcon.Question, MyMessageBoxDefaultButton.Button1, delegate(MyDialogResult result)
        {
          if (result == MyDialogResult.Yes)
            callback();
        });
    }
    #endregion
    
    /// <summary>
    /// Builds an item or tag tooltip with recalculation off while lines are added, then sizes it
    /// once. Tags also list their member items, and definitions from a non-main package get a
    /// yellow mod line.
    /// </summary>
    private static MyTooltip CreateItemTooltip(MyVisualDefinitionBase definition)
    {
      MyTooltip tooltip = new MyTooltip();
      tooltip.RecalculateOnChange = false;
      tooltip.AddTitle(definition.DisplayNameText);
      if (!string.IsNullOrEmpty(definition.DescriptionText))
        tooltip.AddLine(definition.DescriptionText);

      if (definition is MyItemTagDefinition tagDefinition)
      {
        tooltip.AddLine(string.Empty);
        tooltip.AddLine(MyTexts.GetString(MyMedievalTexts.ItemTagTooltip_Equivalents));
        foreach (MyInventoryItemDefinition itemDefinition in tagDefinition.Items)
        {
          tooltip.AddLine(string.Format("- {0}", itemDefinition.DisplayNameText));
        }
      }

      MyTooltipHelper.AddDebugTooltipLines(tooltip, definition.Id);
      if (definition.Package != null && !definition.Package.IsMain)
        tooltip.AddLine(string.Format("[Mod: {0}]", definition.Package.Name), 0.8f, MyGuiConstants.DEBUG_FONT_ID, Color.Yellow);
      
      tooltip.RecalculateOnChange = true;
      tooltip.RecalculateSize();
      return tooltip;
    }
    
    /// <summary>
    /// Builds one of two tooltip layouts: a recipe-centric one listing the recipe's results, or,
    /// when ShowFirstOutputAsDescription is set, one describing the first output item with its
    /// consumable, weapon and projectile details. Both layouts end with the craft time scaled by
    /// the speed multiplier.
    /// </summary>
    private static MyTooltip CreateRecipeTooltip(MyCraftingRecipeDefinition recipe, bool isUnlocked, bool hasResources, float craftingSpeedMultiplier)
    {
      MyInventoryItemDefinition firstItem = null;
      // With no results, firstItem stays null and the recipe-centric layout is used even if the
      // first-output flag is set.
      if (recipe.Results.Count > 0)
      {
        firstItem = MyDefinitionManager.Get<MyInventoryItemDefinition>(recipe.Results[0].Id);
      }

      MyTooltip tooltip = new MyTooltip();
      tooltip.RecalculateOnChange = false;
      if (!recipe.ShowFirstOutputAsDescription || firstItem == null)
      {
        tooltip.AddTitle(recipe.DisplayNameText);
        if (!isUnlocked)
        {
          tooltip.AddLine(MyTexts.GetString(MyMedievalTexts.CraftingScreen_RecipeTooltip_NotResearched), 0.8f, MyStringHash.GetOrCompute("VollkornMedium"), Color.Red);
          // Lists each research that unlocks this recipe, looked up by the recipe id here and by
          // the item id in the other layout.
          var lockedBy = MyResearchDefinition.IsLockedBy(recipe.Id);
          if (lockedBy != null)
          {
            foreach (var researchDef in lockedBy)
            {
              tooltip.AddLine(MyTexts.GetString(MyMedievalTexts.CraftingScreen_RecipeTooltip_NotResearched_Researches, researchDef.DisplayNameText), 0.8f, MyStringHash.GetOrCompute("VollkornMedium"), Color.Red);
            }
          }
        }
        if (!hasResources)
        {
          tooltip.AddLine(MyTexts.GetString(MyMedievalTexts.CraftingScreen_RecipeTooltip_NoResources), 0.8f, MyStringHash.GetOrCompute("VollkornMedium"), Color.Red);
        }
        if(!string.IsNullOrEmpty(recipe.DescriptionText))
          tooltip.AddLine(recipe.DescriptionText);
        
        tooltip.AddLine(string.Empty);
        tooltip.AddLine(MyTexts.GetString(MyMedievalTexts.CraftingTooltip_Results));
        foreach (MyCraftingRecipeDefinition.Item item in recipe.Results)
        {
          // Results whose item definition can't be found are left out of the list.
          MyInventoryItemDefinition itemDefinition = MyInventoryItemAdapter.GetDefinition(item.Id);
          if (itemDefinition != null)
          {
            tooltip.AddLine(string.Format(MyTexts.GetString(MyMedievalTexts.CraftingTooltip_ResultsItemFormat), item.Amount, itemDefinition.DisplayNameText));
          }
        }
      }
      else
      {
        tooltip.AddTitle(firstItem.DisplayNameText);
        if (!isUnlocked)
        {
          tooltip.AddLine(MyTexts.GetString(MyMedievalTexts.CraftingScreen_RecipeTooltip_NotResearched), 0.8f, MyStringHash.GetOrCompute("VollkornMedium"), Color.Red);
          var lockedBy = MyResearchDefinition.IsLockedBy(firstItem.Id);
          if (lockedBy != null)
          {
            foreach (var researchDef in lockedBy)
            {
              tooltip.AddLine(MyTexts.GetString(MyMedievalTexts.CraftingScreen_RecipeTooltip_NotResearched_Researches, researchDef.DisplayNameText), 0.8f, MyStringHash.GetOrCompute("VollkornMedium"), Color.Red);
            }
          }
        }
        if (!hasResources)
        {
          tooltip.AddLine(MyTexts.GetString(MyMedievalTexts.CraftingScreen_RecipeTooltip_NoResources), 0.8f, MyStringHash.GetOrCompute("VollkornMedium"), Color.Red);
        }
        if(!string.IsNullOrEmpty(firstItem.DescriptionText))
          tooltip.AddLine(firstItem.DescriptionText);

        MyTooltipHelper.AddConsumableItemLines(tooltip, firstItem as MyConsumableItemDefinition);
        MyTooltipHelper.AddWeaponItemLines(tooltip, firstItem as MyHandItemDefinition);
        MyTooltipHelper.AddProjectileItemLines(tooltip, firstItem as MyProjectileItemDefinition);
      }
      
      tooltip.AddLine(string.Empty);
      // The craft duration comes from the recipe for the given multiplier and is formatted as a
      // time string.
      tooltip.AddLine(MyTexts.GetString(MyMedievalTexts.CraftingScreen_RecipeTooltip_CraftingTime, MyTooltipHelper.CreateTimeString(recipe.CraftDuration(craftingSpeedMultiplier))));
      
      MyTooltipHelper.AddDebugTooltipLines(tooltip, recipe.Id);
      if (recipe.Package != null && !recipe.Package.IsMain)
        tooltip.AddLine(string.Format("[Mod: {0}]", recipe.Package.Name), 0.8f, MyGuiConstants.DEBUG_FONT_ID, Color.Yellow);
      
      tooltip.RecalculateOnChange = true;
      tooltip.RecalculateSize();
      return tooltip;
    }
  }
}
