/*
 * Builds the pieces of a context menu. A listbox controller creates a listbox from its definition,
 * fills it from a data source it looks up on the menu's context by id, and syncs the selection
 * both ways: Update pulls it from the source and CommitDataSource pushes it back. The context
 * classes run Init with the opening parameters and register data sources under string ids for
 * controllers to find, so Init must run before any controller asks for a source. Their public
 * action methods (reset, next pattern, pay upkeep, pick up) forward to those sources or to session
 * components.
 */
#region Using Directives
using global::ObjectBuilders.Definitions.GUI;
using global::ObjectBuilders.GUI;
using global::ObjectBuilders.GUI.Banner;
using Medieval.Definitions.GUI.Controllers;
using Medieval.Entities.Components;
using Medieval.Entities.Components.Mechanical;
using Medieval.Entities.Components.Planet;
using Medieval.GameSystems;
using Medieval.GUI.ContextMenu.Attributes;
using Medieval.GUI.ContextMenu.DataSources;
using Medieval.GUI.ContextMenu.Helpers;
using Medieval.ObjectBuilders.GUI.Contexts;
using Sandbox.Game;
using Sandbox.Game.Entities;
using Sandbox.Game.Entities.Character.Components;
using Sandbox.Game.GUI;
using Sandbox.Game.Players;
using Sandbox.Game.World;
using Sandbox.Graphics.GUI;
using Sandbox.Gui.Layouts;
using Sandbox.Gui.Skins;
using System;
using System.Collections.Generic;
using System.Text;
using VRage;
using VRage.Game.Entity;
using VRage.Input;
using VRage.Utils;
using VRageMath;
#endregion

namespace Medieval.GUI.ContextMenu.Controllers
{
  /// <summary>
  /// Shows a data source's items in a listbox, with an optional row of buttons below it, and can
  /// write the selection back to that source on every change or only when CommitDataSource is
  /// called.
  /// </summary>
  [MyContextMenuControllerType(typeof (MyObjectBuilder_ListboxController), true)]
  public class MyListboxController : MyContextMenuController, IMyCommitableController
  {
    /// <summary>
    /// Scratch buffers shared by every instance. Each use fills them and then clears them, so they
    /// must be empty when the next use starts.
    /// </summary>
    private static List<MyTuple<MyStringId, string>> m_tmpItems = new List<MyTuple<MyStringId, string>>();
    private static List<bool> m_tmpSelection = new List<bool>();

    private IMyListboxDataSource m_dataSource;
    private MyGuiControlListbox m_listboxControl;
    private MyContextMenuAction m_listboxAction;
    private MyContextMenuButtonsHelper m_buttons;
    /// <summary>
    /// Update sets this to false while it copies the source's selection into the control, so any
    /// commit that the refresh triggers is ignored and does not write the same selection back.
    /// </summary>
    private bool m_commitPermitted = true;

    private IMyListboxDataSource DataSource
    {
      // Looks up the source on first access using the definition's DataId and caches it. If DataId
      // is empty, or the lookup returns null, the property stays null and the lookup runs again on
      // the next access.
      get
      {
        if (this.m_dataSource == null)
        {
          MyListboxControllerDefinition definition = this.m_definition as MyListboxControllerDefinition;
          if (definition.DataId != MyStringId.NullOrEmpty)
            this.m_dataSource = this.m_menu.Context.GetDataSource<IMyListboxDataSource>(definition.DataId);
        }
        return this.m_dataSource;
      }
    }

    /// <summary>
    /// Builds the listbox and its parent container: it applies the skin style, loads the items and
    /// selection, wires the selection handlers, sizes the visible rows and lays out any buttons.
    /// </summary>
    public override MyGuiControlParent CreateControl()
    {
      MyListboxControllerDefinition definition = this.m_definition as MyListboxControllerDefinition;
      MyGuiControlParent parent = new MyGuiControlParent();
      Vector2 margin = definition.Margin;
      // The margin is used raw as layout spacing, while marginGui (the margin divided by the
      // optimal GUI size) goes into the size sums so they share the control sizes' units.
      Vector2 marginGui = margin / MyGuiConstants.GUI_OPTIMAL_SIZE;
      this.m_listboxControl = new MyGuiControlListbox();
      this.m_listboxControl.MultiSelect = definition.Listbox.MultiSelect;
      this.m_listboxControl.AdditiveSelect = definition.Listbox.AdditiveSelect;
      if (MyGuiSkinManager.Skin != null)
      {
        MyGuiControlListbox.StyleDefinition style;
        // If no style has this name, TryGetValue leaves style null and the listbox keeps its
        // default look.
        MyGuiSkinManager.Skin.ListboxStyles.TryGetValue(((MyObjectBuilder_ContextMenuControllerDefinition.ControlDefinition) definition.Listbox).StyleNameId, out style);
        if (style != null)
          this.m_listboxControl.ApplyStyle(style);
      }
      this.m_listboxControl.ClearItems();
      if (this.DataSource != null)
      {
        // Item1 is the item type id, used to pick an icon, and Item2 is the display text. Items
        // are appended in source order, so selection indices match source indices.
        this.DataSource.GetItems(MyListboxController.m_tmpItems);
        foreach (MyTuple<MyStringId, string> tmpItem in MyListboxController.m_tmpItems)
          this.AddItem(tmpItem.Item2, null, new MyStringId?(tmpItem.Item1));
        // The source returns one bool per item, in item order. Both buffers are cleared afterwards
        // to keep the shared-buffer rule.
        this.DataSource.GetItemSelection(MyListboxController.m_tmpSelection);
        this.m_listboxControl.ChangeSelection(MyListboxController.m_tmpSelection);
        MyListboxController.m_tmpSelection.Clear();
        MyListboxController.m_tmpItems.Clear();
      }
      // There are four wirings. With an action and AutoCommit, the handler commits first so the
      // action sees the stored selection. With an action only, it just runs the action. With
      // AutoCommit only, it just commits. With neither, nothing is hooked, and the selection
      // reaches the source only through an explicit CommitDataSource.
      if (definition.Listbox.ItemSelectionAction != null)
      {
        this.m_listboxAction = MyContextMenuFactory.CreateContextMenuAction(this, definition.Listbox.ItemSelectionAction);
        if (definition.Listbox.AutoCommit)
          this.m_listboxControl.ItemsSelected += (Action<MyGuiControlListbox>) (listbox =>
          {
            this.SelectionChanged();
            this.m_listboxAction.Run();
          });
        else
          this.m_listboxControl.ItemsSelected += (Action<MyGuiControlListbox>) (listbox => this.m_listboxAction.Run());
      }
      else if (definition.Listbox.AutoCommit)
        this.m_listboxControl.ItemsSelected += (Action<MyGuiControlListbox>) (listbox => this.SelectionChanged());
      // The row count is clamped to the MinSize..MaxSize range. With MinSize 3 and MaxSize 8,
      // twelve items give min(12,8)=8 and then max(3,8)=8, and one item gives min(1,8)=1 and then
      // max(3,1)=3. Max is applied last, so MinSize wins if it exceeds MaxSize.
      this.m_listboxControl.VisibleRowsCount = Math.Max(definition.Listbox.MinSize, Math.Min(this.m_listboxControl.Items.Count, definition.Listbox.MaxSize));
      if (definition.HasButtons)
      {
        this.m_buttons = new MyContextMenuButtonsHelper(this);
        // The row width is n button widths plus n-1 gaps. For example, three buttons 0.05 wide
        // with a 0.01 gap give 0.15 + 0.02 = 0.17.
        Vector2 buttonsSize = new Vector2(definition.ButtonSizeGui.X * definition.Buttons.Length + marginGui.X * (definition.Buttons.Length - 1), definition.ButtonSizeGui.Y);
        MyGuiControlParent buttonsParent = new MyGuiControlParent();
        buttonsParent.Size = buttonsSize;
        MyLayoutHorizontal horizontalLayout = new MyLayoutHorizontal(buttonsParent, margin.Y);
        for (int index = 0; index < definition.Buttons.Length; ++index)
        {
          MyGuiControlImageButton button = this.m_buttons.CreateButton(definition.Buttons[index], definition.ButtonSizeGui, Vector2.Zero, null);
          // The gap goes only between buttons, which matches the n-1 gaps counted in buttonsSize.
          if (index != 0)
            horizontalLayout.Advance(margin.X);
          horizontalLayout.Add(button, MyAlignV.Center, true);
        }
        // The parent takes the wider of the listbox and the button row. Its height is the listbox
        // plus the button row plus one vertical gap. The listbox size is read after
        // VisibleRowsCount has been set.
        Vector2 size = this.m_listboxControl.Size;
        if (buttonsSize.X > this.m_listboxControl.Size.X)
          size.X = buttonsSize.X;
        size.Y += buttonsSize.Y + marginGui.Y;
        parent.Size = size;
        MyLayoutVertical verticalLayout = new MyLayoutVertical(parent, margin.X);
        verticalLayout.Add(this.m_listboxControl, MyAlignH.Center, true);
        verticalLayout.Advance(margin.Y);
        verticalLayout.Add(buttonsParent, MyAlignH.Center, true);
      }
      else
      {
        // Without buttons, the margin is added on both sides of each axis.
        parent.Size = this.m_listboxControl.Size + marginGui * 2f;
        parent.Controls.Add(this.m_listboxControl);
      }
      return parent;
    }

    /// <summary>
    /// Empties only the control's selected items. The data source is not told until a commit runs.
    /// </summary>
    public void ClearAll()
    {
      this.m_listboxControl.SelectedItems.Clear();
    }

    /// <summary>
    /// With AutoCommit and a source, this copies the source's selection into the control on every
    /// update, so changes made elsewhere show in the list.
    /// </summary>
    public override void Update()
    {
      MyListboxControllerDefinition definition = this.m_definition as MyListboxControllerDefinition;
      base.Update();
      if (definition == null)
        return;
      if (!definition.Listbox.AutoCommit || this.DataSource == null)
        return;
      this.m_commitPermitted = false;
      this.DataSource.GetItemSelection(MyListboxController.m_tmpSelection);
      this.m_listboxControl.ChangeSelection(MyListboxController.m_tmpSelection);
      MyListboxController.m_tmpSelection.Clear();
      this.m_commitPermitted = true;
    }

    /// <summary>
    /// Builds one bool per listed item, in display order, by checking whether it is in
    /// SelectedItems. The list therefore always matches the item count the source supplied. The
    /// buffer is cleared even when there is no source to receive it.
    /// </summary>
    public void CommitDataSource()
    {
      if (!this.m_commitPermitted)
        return;
      foreach (MyGuiControlListbox.Item obj in this.m_listboxControl.Items)
        MyListboxController.m_tmpSelection.Add(this.m_listboxControl.SelectedItems.Contains(obj));
      if (this.DataSource != null)
        this.DataSource.SetItemSelection(MyListboxController.m_tmpSelection);
      MyListboxController.m_tmpSelection.Clear();
    }

    /// <summary>
    /// Called only from the ItemsSelected handlers that CreateControl installs when AutoCommit is
    /// on.
    /// </summary>
    private void SelectionChanged()
    {
      this.CommitDataSource();
    }

    /// <summary>
    /// Appends an item at the end of the list; the null index means no insert position. The icon
    /// comes from the definition by item type, and a null type gives no icon.
    /// </summary>
    private void AddItem(string text, string tooltipText = null, MyStringId? itemType = null)
    {
      MyListboxControllerDefinition definition = this.m_definition as MyListboxControllerDefinition;
      string icon = itemType.HasValue ? definition.GetItemIcon(itemType.Value) : null;
      MyGuiControlListbox.Item listItem = new MyGuiControlListbox.Item(new StringBuilder(text), tooltipText, icon, null, new MyStringHash?());
      this.m_listboxControl.Add(listItem, new int?());
    }
  }
}

namespace Medieval.GUI.ContextMenu.Contexts
{
  /// <summary>
  /// Takes the interacted entity as parameter 0 and exposes its signpost component's color, text,
  /// size and icons as four data sources. If the parameter is not an entity, or the entity has no
  /// signpost component, Init registers nothing and both reset methods do nothing.
  /// </summary>
  [MyContextMenuContextType(typeof (MyObjectBuilder_SignpostContext), true)]
  public class MySignpostContext : MyContextMenuContext
  {
    private MySignpostColorDataSource m_colorData;
    private MySignpostTextDataSource m_textData;
    private MySignpostSizeDataSource m_sizeData;
    private MySignpostIconDataSource m_iconData;

    public override void Init(object[] contextParams)
    {
      MyEntity contextParam = contextParams[0] as MyEntity;
      if (contextParam == null)
        return;
      MySignpostComponent component = contextParam.Components.Get<MySignpostComponent>();
      if (component == null)
        return;
      this.m_colorData = new MySignpostColorDataSource(component);
      // These keys are the ids that controller definitions use as their DataId to find each
      // source.
      this.m_dataSources[MyStringId.GetOrCompute("FontColor")] = this.m_colorData;
      this.m_textData = new MySignpostTextDataSource(component);
      this.m_dataSources[MyStringId.GetOrCompute("Text")] = this.m_textData;
      this.m_sizeData = new MySignpostSizeDataSource(component);
      this.m_dataSources[MyStringId.GetOrCompute("FontSize")] = this.m_sizeData;
      this.m_iconData = new MySignpostIconDataSource(component);
      this.m_dataSources[MyStringId.GetOrCompute("Icons")] = this.m_iconData;
    }

    public void ResetColor()
    {
      if (this.m_colorData == null)
        return;
      this.m_colorData.ResetColor();
    }

    public void ResetSize()
    {
      if (this.m_sizeData == null)
        return;
      this.m_sizeData.ResetSize();
    }
  }

  /// <summary>
  /// Takes a banner id and a layer index, and registers the pattern and color sources that fit that
  /// layer. PreviousPattern, NextPattern and ResetColor act on whichever of those sources were
  /// created.
  /// </summary>
  [MyContextMenuContextType(typeof (MyObjectBuilder_BannerEditorLayerContext), true)]
  public class MyBannerEditorLayerContext : MyContextMenuContext
  {
    private long m_bannerId;
    private int m_layerIndex;
    private MyBannerComponent m_bannerComponent;
    private MyBannerComponent.Banner m_banner;
    private MyPatternDataSource m_patternData;
    private MyBonusPatternDataSource m_bonusPatternData;
    private MyPatternColorDataSource m_colorData;

    public override void Init(object[] contextParams)
    {
      // Checks that the parameters are a long and an int, in that order, before they are unboxed
      // below.
      this.CheckParams(contextParams, typeof (long), typeof (int));
      this.m_bannerId = (long) contextParams[0];
      this.m_layerIndex = (int) contextParams[1];
      this.m_bannerComponent = MySession.Static.Components.Get<MyBannerComponent>();
      // The layer index chooses the sources. If LAYER_NUMBER were 4, layer 2 would get Patterns
      // and ColorMask, layer 5 only BonusPatterns, layer 0 only ColorMask (it passes the <= check
      // below), and layer 6 nothing.
      if (this.m_layerIndex > 0 && this.m_layerIndex <= MyBannerComponent.LAYER_NUMBER)
      {
        this.m_patternData = new MyPatternDataSource(this.m_bannerComponent, this.m_bannerId, this.m_layerIndex);
        this.m_dataSources.Add(MyStringId.GetOrCompute("Patterns"), this.m_patternData);
      }
      else if (this.m_layerIndex == MyBannerComponent.LAYER_NUMBER + 1)
      {
        this.m_bonusPatternData = new MyBonusPatternDataSource(this.m_bannerComponent, this.m_bannerId);
        this.m_dataSources.Add(MyStringId.GetOrCompute("BonusPatterns"), this.m_bonusPatternData);
      }
      if (this.m_layerIndex > MyBannerComponent.LAYER_NUMBER)
        return;
      this.m_colorData = new MyPatternColorDataSource(this.m_bannerComponent, this.m_bannerId, this.m_layerIndex);
      this.m_dataSources.Add(MyStringId.GetOrCompute("ColorMask"), this.m_colorData);
    }

    /// <summary>
    /// At most one of the two pattern sources exists for a layer, so this steps whichever one Init
    /// created, or does nothing.
    /// </summary>
    public void PreviousPattern()
    {
      if (this.m_patternData != null)
        this.m_patternData.PreviousPattern();
      if (this.m_bonusPatternData == null)
        return;
      this.m_bonusPatternData.PreviousPattern();
    }

    public void NextPattern()
    {
      if (this.m_patternData != null)
        this.m_patternData.NextPattern();
      if (this.m_bonusPatternData == null)
        return;
      this.m_bonusPatternData.NextPattern();
    }

    public void ResetColor()
    {
      if (this.m_colorData == null)
        return;
      this.m_colorData.ResetColor();
    }
  }

  [MyContextMenuContextType(typeof (MyObjectBuilder_CharacterInventoryContext), true)]
  public class MyCharacterInventoryContext : MyContextMenuContext
  {
    /// <summary>
    /// Exposes parameter 0 as an inventory source whose filter accepts every item.
    /// </summary>
    public override void Init(object[] contextParams)
    {
      MyInventory characterInventory = contextParams[0] as MyInventory;
      this.m_dataSources.Add(MyStringId.GetOrCompute("CharacterInventory"), new MyInventoryDataSource(characterInventory, (Func<MyInventoryItem, bool>) (item => true)));
    }
  }

  /// <summary>
  /// Sets up a claim block's menu: access sources for respawn permissions and for area permissions,
  /// plus sources for the area name, owner and upkeep time. When there is a local character, it
  /// also adds an inventory source used to pay upkeep.
  /// </summary>
  [MyContextMenuContextType(typeof (MyObjectBuilder_ClaimBlockInteractionContext), true)]
  public class MyClaimBlockInteractionContext : MyContextMenuContext
  {
    public long PlanetId { get; protected set; }

    public long AreaId { get; protected set; }

    public override void Init(object[] contextParams)
    {
      // Expects the respawn component, the ownership component, the planet id and the area id, in
      // that order.
      this.CheckParams(contextParams, typeof (MyClaimBlockRespawnComponent), typeof (MyPlanetAreaOwnershipComponent), typeof (long), typeof (long));
      MyClaimBlockRespawnComponent claimBlock = contextParams[0] as MyClaimBlockRespawnComponent;
      MyPlanetAreaOwnershipComponent comp = contextParams[1] as MyPlanetAreaOwnershipComponent;
      this.PlanetId = (long) contextParams[2];
      this.AreaId = (long) contextParams[3];
      // The current owner is read once here. Both individual-sharing sources and the owner list
      // use it.
      long areaOwner = comp.GetAreaOwner(this.AreaId);
      MyAccessPermissionHelper.Accessor spawnPermissions = claimBlock.SpawnPermissions;
      this.m_dataSources.Add(MyStringId.GetOrCompute("RespawnKeychains"), (IMyContextMenuDataSource) new MyKeychainAccessDataSource(spawnPermissions));
      this.m_dataSources.Add(MyStringId.GetOrCompute("RespawnIndividualSharing"), (IMyContextMenuDataSource) new MyIndividualPlayerAccessDataSource(spawnPermissions, areaOwner));
      this.m_dataSources.Add(MyStringId.GetOrCompute("RespawnFactionSharing"), (IMyContextMenuDataSource) new MyFactionPermissionDataSource(spawnPermissions));
      MyAccessPermissionHelper.Accessor areaPermissions = comp.GetAreaPermissions(this.AreaId);
      this.m_dataSources.Add(MyStringId.GetOrCompute("AreaKeychains"), (IMyContextMenuDataSource) new MyKeychainAccessDataSource(areaPermissions));
      this.m_dataSources.Add(MyStringId.GetOrCompute("AreaIndividualSharing"), (IMyContextMenuDataSource) new MyIndividualPlayerAccessDataSource(areaPermissions, areaOwner));
      this.m_dataSources.Add(MyStringId.GetOrCompute("AreaFactionSharing"), (IMyContextMenuDataSource) new MyFactionPermissionDataSource(areaPermissions));
      this.m_dataSources.Add(MyStringId.GetOrCompute("AreaName"), (IMyContextMenuDataSource) new MyClaimBlockInteractionContext.MySectorNameDataSource(comp, this.AreaId));
      this.m_dataSources.Add(MyStringId.GetOrCompute("AreaOwner"), (IMyContextMenuDataSource) new MyClaimBlockInteractionContext.MyAreaOwnerDataSource(comp, claimBlock, this.AreaId, areaOwner));
      MyAreaUpkeepSystem upkeep = MySession.Static.Components.Get<MyAreaUpkeepSystem>();
      this.m_dataSources.Add(MyStringId.GetOrCompute("AreaUpkeep"), (IMyContextMenuDataSource) new MyClaimBlockInteractionContext.MyAreaUpkeepTimeDataSource(upkeep, this.PlanetId, this.AreaId));
      // Without a local character, no CharacterInventory source is added, so PayTaxes finds no
      // source and returns early.
      if (MySession.Static.LocalCharacter == null)
        return;
      // The filter lists only items whose current amount would buy a positive amount of upkeep
      // time.
      this.m_dataSources.Add(MyStringId.GetOrCompute("CharacterInventory"), (IMyContextMenuDataSource) new MyInventoryDataSource(MySession.Static.LocalCharacter.GetInventory(0), (Func<MyInventoryItem, bool>) (item => upkeep.GetTime(item.DefinitionId, (MyFixedPoint) item.Amount) > TimeSpan.Zero)));
    }

    /// <summary>
    /// Pays upkeep with the selected inventory item. Holding Shift opens a dialog to choose an
    /// amount, and the chosen count is paid. Otherwise a confirmation dialog offers the whole
    /// stack.
    /// </summary>
    public void PayTaxes()
    {
      IMyContextMenuDataSource source = (IMyContextMenuDataSource) null;
      if (!this.m_dataSources.TryGetValue(MyStringId.GetOrCompute("CharacterInventory"), out source))
        return;
      MyInventoryDataSource inventory = source as MyInventoryDataSource;
      if (inventory == null || !inventory.SelectedIndex.HasValue)
        return;
      MyAreaUpkeepSystem upkeep = MySession.Static.Components.Get<MyAreaUpkeepSystem>();
      if (upkeep == null)
        return;
      MyInventoryItem data = inventory.GetData(inventory.SelectedIndex.Value);
      if (data == null)
        return;
      if (MyInput.Static.IsAnyShiftKeyDown())
        MyAreaUpkeepSystem.ShowUpkeepAmountSelectionDialog(data, data.Amount, (Action<int>) (confirmed => upkeep.PayUpkeep(this.PlanetId, MySession.Static.LocalIdentityId, this.AreaId, data.DefinitionId, confirmed)));
      else
        MyAreaUpkeepSystem.ShowUpkeepPaymentDialog(data, (MyFixedPoint)data.Amount, (Action<bool>) (confirmed =>
        {
          if (confirmed)
            upkeep.PayUpkeep(this.PlanetId, MySession.Static.LocalIdentityId, this.AreaId, data.DefinitionId, data.Amount);
          // This runs whether or not the payment was confirmed. Once the filtered inventory is
          // empty, the selection is cleared so no stale index remains.
          if (inventory.Length != 0)
            return;
          inventory.SelectedIndex = new int?();
        }));
    }

    /// <summary>
    /// A read-only text source showing the time left until the area's upkeep expires. SetData
    /// ignores its input.
    /// </summary>
    private class MyAreaUpkeepTimeDataSource : IMySingleValueDataSource<string>, IMyContextMenuDataSource
    {
      private MyAreaUpkeepSystem m_upkeepSystem;
      private long m_planetId;
      private long m_areaId;

      public MyAreaUpkeepTimeDataSource(MyAreaUpkeepSystem system, long planetId, long areaId)
      {
        this.m_upkeepSystem = system;
        this.m_planetId = planetId;
        this.m_areaId = areaId;
      }

      public string GetData()
      {
        long expirationTime = this.m_upkeepSystem.GetExpirationTime(this.m_planetId, this.m_areaId);
        // An expiration time of zero is shown as the expired text instead of a countdown.
        if (expirationTime == 0L)
          return MyTexts.GetString(MyMedievalTexts.ClaimBlockInteraction_TimeExpired);
        // Game time ticks are 100 ns, so dividing by 10000 gives milliseconds, the unit the
        // expiration time is compared in here. For example, 90,000,000 ms minus 86,400,000 ms
        // elapsed leaves 3,600,000 ms, which is one hour.
        return this.FormatTime(TimeSpan.FromMilliseconds((double) (expirationTime - MySession.Static.ElapsedGameTime.Ticks / 10000L)));
      }

      private string FormatTime(TimeSpan time)
      {
        // The format string receives, in order, the days, hours, minutes and seconds parts of the
        // remaining time.
        return string.Format(MyTexts.GetString(MyMedievalTexts.ContextMenu_TaxPaymentTimeFormat), time.Days, time.Hours, time.Minutes, time.Seconds);
      }

      public void SetData(string value)
      {
      }

      public void Close()
      {
      }
    }

    /// <summary>
    /// Reads the area's name, or the unclaimed text when the area has no info, and renames the area
    /// on SetData.
    /// </summary>
    private class MySectorNameDataSource : IMySingleValueDataSource<string>, IMyContextMenuDataSource
    {
      private MyPlanetAreaOwnershipComponent m_ownershipComp;
      private long m_areaId;

      public MySectorNameDataSource(MyPlanetAreaOwnershipComponent comp, long areaId)
      {
        this.m_ownershipComp = comp;
        this.m_areaId = areaId;
      }

      public string GetData()
      {
        MyPlanetAreaOwnershipComponent.AreaInfo areaInfo = this.m_ownershipComp.GetAreaInfo(this.m_areaId);
        if (areaInfo == null)
          return MyTexts.GetString(MyMedievalTexts.AreaOwnership_Unclaimed);
        return areaInfo.Name;
      }

      public void SetData(string value)
      {
        this.m_ownershipComp.ChangeAreaName(this.m_areaId, value);
      }

      public void Close()
      {
      }
    }

    /// <summary>
    /// Lists players from the base class and marks only the current owner as selected. Committing a
    /// different selection asks for confirmation before ownership changes.
    /// </summary>
    private class MyAreaOwnerDataSource : MyPlayerListDataSourceBase, IMyListboxDataSource, IMyContextMenuDataSource
    {
      private MyPlanetAreaOwnershipComponent m_ownershipComp;
      private MyClaimBlockRespawnComponent m_claimBlockComponent;
      private long m_areaId;

      public MyAreaOwnerDataSource(MyPlanetAreaOwnershipComponent comp, MyClaimBlockRespawnComponent claimBlock, long areaId, long ownerId)
        : base(ownerId)
      {
        this.m_ownershipComp = comp;
        this.m_claimBlockComponent = claimBlock;
        this.m_areaId = areaId;
      }

      public void GetItemSelection(List<bool> output)
      {
        // Each bool in the output lines up with the player at the same position in m_players.
        foreach (long player in this.m_players)
          output.Add(player == this.m_ownerIdentityId);
      }

      /// <summary>
      /// Walks input in parallel with m_players and acts on the first true entry only. A missing
      /// identity stops the walk with no prompt, and the owner changes only if the player answers
      /// Yes.
      /// </summary>
      public void SetItemSelection(List<bool> input)
      {
        int index = 0;
        foreach (long identityId in this.m_players)
        {
          if (input[index])
          {
            MyIdentity identity = MyIdentities.Static.GetIdentity(identityId);
            if (identity == null)
              break;
            // The fallback text is used when the identity has no display name.
            string newOwnerName = identity.DisplayName ?? MyTexts.GetString(MyMedievalTexts.ClaimBlockInteraction_UnknownOwner);
            MyMessageBox.Show(MyTexts.GetString(MyMedievalTexts.ContextMenu_ChangeOwnerMessageBox_Text, newOwnerName), MyTexts.GetString(MyMedievalTexts.ContextMenu_ChangeOwnerMessageBox_Caption), MyMessageBoxButtons.YesNo, MyMessageBoxIcon.Question, MyMessageBoxDefaultButton.Button1, (ResultDelegate) (result =>
            {
              if (result != MyDialogResult.Yes)
                return;
              this.m_ownershipComp.ChangeAreaOwner(this.m_areaId, identityId);
            }));
            break;
          }
          ++index;
        }
      }

      public void Close()
      {
      }
    }
  }

  /// <summary>
  /// Takes the user and the interacted rope-release block as parameters 0 and 1, and exposes the
  /// release settings as one array source.
  /// </summary>
  [MyContextMenuContextType(typeof (MyObjectBuilder_RopeReleaseContext), true)]
  public class MyRopeReleaseContext : MyContextMenuContext
  {
    private MyEntity m_user;
    private MyEntity m_interactedBlock;
    private MyRopeReleaseContext.MyRopeReleaseDataSource m_ropeRelease;

    public override void Init(object[] contextParams)
    {
      this.m_user = contextParams[0] as MyEntity;
      this.m_interactedBlock = contextParams[1] as MyEntity;
      this.m_ropeRelease = new MyRopeReleaseContext.MyRopeReleaseDataSource(this.m_interactedBlock);
      this.m_dataSources[MyStringId.GetOrCompute("RopeRelease")] = this.m_ropeRelease;
    }

    public void Pickup()
    {
      // Does nothing if the user has no pickup component.
      this.m_user.Components.Get<MyCharacterPickupComponent>()?.QuickPickUp(this.m_interactedBlock);
    }

    public void ResetConfiguration()
    {
      if (this.m_ropeRelease == null)
        return;
      this.m_ropeRelease.ResetConfiguration();
    }

    /// <summary>
    /// Exposes three values: index 0 is the release direction X, 1 is direction Y and 2 is the
    /// release angle. They are shown in degrees and stored in radians. The constructor records the
    /// starting values for ResetConfiguration and turns on cone drawing, and Close turns it off
    /// again.
    /// </summary>
    public class MyRopeReleaseDataSource : IMyArrayDataSource<float>, IMyContextMenuDataSource
    {
      private readonly MyRopeReleaseComponent m_ropeRelease;
      private readonly Vector2 m_originalOrientation;
      private readonly float m_originalReleaseAngle;

      public int Length { get; private set; }

      public MyRopeReleaseDataSource(MyEntity ropeRelease)
      {
        // Length is set to 3 before the component lookup, so it is 3 even when the entity has no
        // rope-release component.
        this.Length = 3;
        this.m_ropeRelease = ropeRelease.Components.Get<MyRopeReleaseComponent>();
        if (this.m_ropeRelease == null)
          return;
        this.m_originalOrientation = this.m_ropeRelease.ReleaseDirection;
        this.m_originalReleaseAngle = this.m_ropeRelease.ReleaseAngle;
        this.m_ropeRelease.DrawCone = true;
      }

      public float GetData(int index)
      {
        switch (index)
        {
          case 0:
            // For example, a stored X of π/2 radians is shown as 90.
            return MathHelper.ToDegrees(this.m_ropeRelease.ReleaseDirection.X);
          case 1:
            return MathHelper.ToDegrees(this.m_ropeRelease.ReleaseDirection.Y);
          case 2:
            return MathHelper.ToDegrees(this.m_ropeRelease.ReleaseAngle);
          default:
            // Indices outside 0..2 read as zero. SetData ignores them.
            return 0.0f;
        }
      }

      public void SetData(int index, float value)
      {
        Vector2 releaseDirection;
        switch (index)
        {
          case 0:
            // Vector2 is a struct returned by a property, so the code copies it, changes one field
            // and assigns the whole value back. Setting the field on the property directly would
            // not compile.
            releaseDirection = this.m_ropeRelease.ReleaseDirection;
            releaseDirection.X = MathHelper.ToRadians(value);
            this.m_ropeRelease.ReleaseDirection = releaseDirection;
            break;
          case 1:
            releaseDirection = this.m_ropeRelease.ReleaseDirection;
            releaseDirection.Y = MathHelper.ToRadians(value);
            this.m_ropeRelease.ReleaseDirection = releaseDirection;
            break;
          case 2:
            this.m_ropeRelease.ReleaseAngle = MathHelper.ToRadians(value);
            break;
        }
      }

      /// <summary>
      /// Restores the values recorded when this source was created, not any definition defaults.
      /// </summary>
      public void ResetConfiguration()
      {
        this.m_ropeRelease.ReleaseDirection = this.m_originalOrientation;
        this.m_ropeRelease.ReleaseAngle = this.m_originalReleaseAngle;
      }

      public void Close()
      {
        if (this.m_ropeRelease == null)
          return;
        this.m_ropeRelease.DrawCone = false;
      }
    }
  }
}
