// Stand-in for the engine's Sandbox.Game.Screens.Helpers: toolbars keeping items in paged slots (an inventory item's activation equips a hand item on the toolbar's entity, activates another for it; the local toolbar is the controlled character's, saved with the local player and given back to its loaded character; its input context, pushed when it becomes current, selects slots by their keys), toolbar items made from builders by [MyToolbarItemDescriptor], the local toolbar and the toolbar control (as big as its slots); nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Sandbox.Graphics.GUI;
using Sandbox.Gui.Controls;
using VRage.Definitions.Inventory;
using VRage.Game;
using VRage.Game.Entity;
using VRage.Game.Input;
using VRage.ObjectBuilders;
using VRage.Utils;
using VRageMath;

namespace Sandbox.Game.Screens.Helpers
{
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class MyToolbarItemDescriptorAttribute : Attribute
    {
        public readonly Type ObjectBuilderType;

        public MyToolbarItemDescriptorAttribute(Type objectBuilderType) => ObjectBuilderType = objectBuilderType;
    }

    public abstract class MyToolbarItem
    {
        [Flags]
        public enum UpdateResult
        {
            None = 0,
            Unchanged = None,
            Refresh = 1,
            EnabledChanged = 2,
            Disabled = EnabledChanged,
            SelectionChanged = 4,
            Failed = 8,
        }

        private MyObjectBuilder_ToolbarItem m_builder;

        public MyToolbar OwningToolbar { get; private set; }
        public bool Active { get; protected set; }
        public bool Enabled { get; private set; } = true;
        public bool Selected { get; private set; }
        public string DisplayName { get; protected set; }
        public string[] Icons { get; protected set; }
        public virtual MyStringHash[] EquipmentSlots => null;

        public virtual bool Init(MyObjectBuilder_ToolbarItem data)
        {
            m_builder = data;
            return true;
        }

        // The builder it was made from, else a new one of its descriptor's type.
        public virtual MyObjectBuilder_ToolbarItem GetObjectBuilder() => m_builder ?? (MyObjectBuilder_ToolbarItem)Activator.CreateInstance(GetType().GetCustomAttribute<MyToolbarItemDescriptorAttribute>().ObjectBuilderType);

        public virtual bool Activate() => true;

        public virtual bool Deactivate() => true;

        public abstract UpdateResult Update(MyToolbar toolbar);

        public UpdateResult ChangeEnabled(bool enabled)
        {
            if (Enabled == enabled)
                return UpdateResult.None;
            Enabled = enabled;
            return UpdateResult.EnabledChanged;
        }

        public UpdateResult ChangeSelection(bool selected)
        {
            if (Selected == selected)
                return UpdateResult.None;
            Selected = selected;
            return UpdateResult.SelectionChanged;
        }

        // Takes off what the toolbar's entity has equipped, then goes on.
        protected bool RequestUnequipping(Action onUnequipped)
        {
            var equipment = OwningToolbar?.Entity?.Components.Get<Sandbox.Entities.Components.MyEntityEquipmentComponent>();
            foreach (var item in equipment?.EquippedItems.ToList() ?? new List<Sandbox.Game.Inventory.MyEquipmentItem>())
                equipment.UnequipItem(item, true);
            onUnequipped?.Invoke();
            return true;
        }

        protected virtual void OnAddedToToolbar() { }

        protected virtual void OnBeforeRemovedFromToolbar() { }

        internal void AddedTo(MyToolbar toolbar)
        {
            OwningToolbar = toolbar;
            OnAddedToToolbar();
        }

        internal void RemovedFrom()
        {
            OnBeforeRemovedFromToolbar();
            OwningToolbar = null;
        }
    }

    public abstract class MyToolbarItemDefinition : MyToolbarItem
    {
        public MyDefinitionId DefinitionId { get; protected set; }
        public MyDefinitionBase Definition { get; protected set; }

        public override bool Init(MyObjectBuilder_ToolbarItem data)
        {
            base.Init(data);
            if (!(data is MyObjectBuilder_ToolbarItemDefinition builder))
                return false;
            DefinitionId = builder.DefinitionId;
            Definition = MyDefinitionManager.Get<MyDefinitionBase>(DefinitionId, false);
            if (Definition == null)
                return false;
            DisplayName = Definition.DisplayNameText;
            Icons = Definition.Icons;
            return true;
        }

        public override MyObjectBuilder_ToolbarItem GetObjectBuilder()
        {
            var builder = base.GetObjectBuilder() as MyObjectBuilder_ToolbarItemDefinition;
            if (builder != null)
                builder.DefinitionId = DefinitionId;
            return builder;
        }
    }

    [MyToolbarItemDescriptor(typeof(MyObjectBuilder_ToolbarItemInventoryItem))]
    public class MyToolbarItemInventoryItem : MyToolbarItemDefinition
    {
        public uint? ItemId { get; private set; }

        public override bool Init(MyObjectBuilder_ToolbarItem data)
        {
            if (!(data is MyObjectBuilder_ToolbarItemInventoryItem builder))
                return false;
            base.Init(data);
            ItemId = builder.ItemId;
            Definition ??= MyInventoryItem.GetDefinition(DefinitionId);
            return Definition != null;
        }

        public override MyObjectBuilder_ToolbarItem GetObjectBuilder()
        {
            var builder = base.GetObjectBuilder() as MyObjectBuilder_ToolbarItemInventoryItem;
            if (builder != null)
                builder.ItemId = ItemId;
            return builder;
        }

        public override UpdateResult Update(MyToolbar toolbar) => UpdateResult.None;

        // Activating a hand item equips it on the toolbar's entity (deactivating takes it off); another item is activated for the
        // entity (a consumable eaten) and stays inactive.
        public override bool Activate()
        {
            var entity = OwningToolbar?.Entity;
            var inventory = entity?.GetInventory();
            var item = (ItemId.HasValue ? inventory?.FindItem(ItemId.Value) : null) ?? inventory?.FindItem(DefinitionId);
            if (item != null && !(item is Sandbox.Game.Inventory.MyHandItem))
            {
                Sandbox.Game.Inventory.MyItemActivateHelper.ActivateItem(entity, inventory, item);
                return false;
            }
            var equipment = entity?.Components.Get<Sandbox.Entities.Components.MyEntityEquipmentComponent>();
            if (!(item is Sandbox.Game.Inventory.MyHandItem handItem) || equipment == null || !(equipment.IsEquipped(handItem) || equipment.EquipItem(handItem)))
                return false;
            Active = true;
            return true;
        }

        public override bool Deactivate()
        {
            var equipment = OwningToolbar?.Entity?.Components.Get<Sandbox.Entities.Components.MyEntityEquipmentComponent>();
            var item = equipment?.EquippedItems.FirstOrDefault(i => ItemId.HasValue ? i.ItemId == ItemId.Value : i.DefinitionId == DefinitionId);
            if (item == null || !equipment.UnequipItem(item))
                return false;
            Active = false;
            return true;
        }
    }

    [MyToolbarItemDescriptor(typeof(MyObjectBuilder_ToolbarItemVoxelHand))]
    public class MyToolbarItemVoxelHand : MyToolbarItemDefinition
    {
        public override UpdateResult Update(MyToolbar toolbar) => UpdateResult.None;
    }

    public class MyToolbar
    {
        public struct IndexArgs
        {
            public int ItemIndex;
        }

        public const int SlotCount = 9;
        public const int PageCount = 9;

        private readonly MyToolbarItem[] m_items = new MyToolbarItem[SlotCount * PageCount];
        private int m_currentPage;

        public MyToolbar(MyEntity entity = null) => Entity = entity;

        public MyEntity Entity { get; }
        public int ItemCount => m_items.Length;
        public int? SelectedSlot { get; private set; }

        public int CurrentPage
        {
            get => m_currentPage;
            set
            {
                value = MathHelper.Clamp(value, 0, PageCount - 1);
                if (value == m_currentPage)
                    return;
                int old = m_currentPage;
                m_currentPage = value;
                OnToolbarPageChanged?.Invoke(old, value);
            }
        }

        public static event Action<int, int> OnToolbarPageChanged;

        public event Action<MyToolbar, IndexArgs> ItemChanged;
        public event Action<MyToolbar, IndexArgs> ItemActivated;
        public event Action<MyToolbar, IndexArgs> ItemDeactivated;

        public MyToolbarItem GetItemAtIndex(int index) => index >= 0 && index < m_items.Length ? m_items[index] : null;

        public MyToolbarItem GetSlotItem(int slot) => GetItemAtIndex(m_currentPage * SlotCount + slot);

        public int IndexOf(MyToolbarItem item) => Array.IndexOf(m_items, item);

        public IEnumerable<T> GetActiveItems<T>() where T : MyToolbarItem => m_items.OfType<T>().Where(i => i.Active);

        public void SetItemAtIndex(int index, MyToolbarItem item)
        {
            if (index < 0 || index >= m_items.Length)
                return;
            var old = m_items[index];
            if (old == item)
                return;
            if (old != null)
            {
                if (old.Active)
                    old.Deactivate();
                old.RemovedFrom();
            }
            m_items[index] = item;
            item?.AddedTo(this);
            ItemChanged?.Invoke(this, new IndexArgs { ItemIndex = index });
        }

        public void SetItemAtSlot(int slot, MyToolbarItem item) => SetItemAtIndex(m_currentPage * SlotCount + slot, item);

        public bool ActivateItemAtSlot(int slot)
        {
            var item = GetSlotItem(slot);
            if (item == null || !item.Enabled || !item.Activate())
                return false;
            SelectedSlot = slot;
            ItemActivated?.Invoke(this, new IndexArgs { ItemIndex = m_currentPage * SlotCount + slot });
            return true;
        }

        public void DeactivateItemAtSlot(int slot)
        {
            var item = GetSlotItem(slot);
            if (item == null || !item.Deactivate())
                return;
            if (SelectedSlot == slot)
                SelectedSlot = null;
            ItemDeactivated?.Invoke(this, new IndexArgs { ItemIndex = m_currentPage * SlotCount + slot });
        }

        public void RefreshItemActivation(MyToolbarItem item)
        {
            int index = IndexOf(item);
            if (index < 0)
                return;
            var args = new IndexArgs { ItemIndex = index };
            if (item.Active)
                ItemActivated?.Invoke(this, args);
            else
                ItemDeactivated?.Invoke(this, args);
        }

        public void Update()
        {
            foreach (var item in m_items)
                item?.Update(this);
        }

        // Its items by their index, as saved with the player, and put back from there.
        internal List<VRage.Game.MyObjectBuilder_Player.ToolbarSlot> GetObjectBuilder() => m_items.Select((item, index) => new VRage.Game.MyObjectBuilder_Player.ToolbarSlot { Index = index, Data = item?.GetObjectBuilder() }).Where(slot => slot.Data != null).ToList();

        internal void Init(List<VRage.Game.MyObjectBuilder_Player.ToolbarSlot> slots)
        {
            foreach (var slot in slots ?? new List<VRage.Game.MyObjectBuilder_Player.ToolbarSlot>())
                SetItemAtIndex(slot.Index, MyToolbarItemFactory.CreateToolbarItem(slot.Data));
        }
    }

    public class MyLocalToolbar
    {
        private static MyToolbar m_current;

        public static MyLocalToolbar Static { get; } = new MyLocalToolbar();

        // The local toolbar is the one of the character the local player controls.
        public static MyToolbar Current
        {
            get
            {
                var character = VRage.Session.MySession.Static?.LocalCharacter;
                if (character != null && m_current?.Entity != character)
                    Current = Create(character);
                return m_current;
            }
            set
            {
                if (m_current == value)
                    return;
                var last = m_current;
                m_current = value;
                if (value != null)
                    Static.InputContext.Push();
                CurrentToolbarChanged?.Invoke(last, value);
            }
        }

        public static event Action<MyToolbar, MyToolbar> CurrentToolbarChanged;

        // A toolbar for the local player's character: the first one made in a loaded session has the items saved with the player.
        internal static MyToolbar Create(MyEntity character)
        {
            var toolbar = new MyToolbar(character);
            var player = Sandbox.Game.Players.MyPlayers.Static.LocalPlayer;
            toolbar.Init(player.SavedToolbar);
            player.SavedToolbar = null;
            return toolbar;
        }

        public MyInputContext InputContext { get; } = CreateInputContext();

        // The slot keys (actions Slot1 to Slot9) select the current toolbar's slots: a slot's item is activated (the selected one's
        // deactivated first), or deactivated if its slot is the selected one.
        private static MyInputContext CreateInputContext()
        {
            var context = new MyInputContext("Toolbar");
            for (int slot = 0; slot < MyToolbar.SlotCount; slot++)
            {
                int index = slot;
                context.RegisterAction(MyStringHash.GetOrCompute("Slot" + (slot + 1)), () =>
                {
                    var selected = Current?.SelectedSlot;
                    if (selected.HasValue)
                        Current.DeactivateItemAtSlot(selected.Value);
                    if (selected != index)
                        Current?.ActivateItemAtSlot(index);
                });
            }
            return context;
        }
    }

    public static class MyToolbarItemFactory
    {
        private static readonly Dictionary<Type, Type> m_itemByBuilder = new Dictionary<Type, Type>();
        private static readonly HashSet<Assembly> m_scanned = new HashSet<Assembly>();

        private static void Scan()
        {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (assembly.IsDynamic || !m_scanned.Add(assembly))
                    continue;
                Type[] types;
                try { types = assembly.GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                foreach (var type in types)
                    if (typeof(MyToolbarItem).IsAssignableFrom(type) && !type.IsAbstract && type.GetCustomAttribute<MyToolbarItemDescriptorAttribute>() is MyToolbarItemDescriptorAttribute descriptor)
                        m_itemByBuilder[descriptor.ObjectBuilderType] = type;
            }
        }

        public static MyToolbarItem CreateToolbarItem(MyObjectBuilder_ToolbarItem data)
        {
            if (data == null)
                return null;
            Scan();
            if (!m_itemByBuilder.TryGetValue(data.GetType(), out var itemType))
                return null;
            var item = (MyToolbarItem)Activator.CreateInstance(itemType, true);
            return item.Init(data) ? item : null;
        }

        public static MyObjectBuilder_ToolbarItemDefinition ObjectBuilderFromDefinition(MyDefinitionBase definition)
        {
            if (definition == null)
                return null;
            Scan();
            for (var type = definition.GetType(); type != null && type != typeof(object); type = type.BaseType)
            {
                string name = type.Name;
                if (name.StartsWith("My"))
                    name = name.Substring(2);
                if (name.EndsWith("Definition"))
                    name = name.Substring(0, name.Length - "Definition".Length);
                foreach (var builderType in m_itemByBuilder.Keys)
                {
                    if (builderType.Name != "MyObjectBuilder_ToolbarItem" + name && builderType.Name != "MyObjectBuilder_ToolbarItemCube" + name)
                        continue;
                    var builder = (MyObjectBuilder_ToolbarItemDefinition)Activator.CreateInstance(builderType);
                    builder.DefinitionId = definition.Id;
                    return builder;
                }
            }
            return null;
        }

        public static MyToolbarItem CreateToolbarItemFromInventoryItem(MyInventoryItem item)
        {
            if (item == null)
                return null;
            return CreateToolbarItem(new MyObjectBuilder_ToolbarItemInventoryItem { DefinitionId = item.DefinitionId, ItemId = item.ItemId });
        }
    }

    public static class MyToolbarHelper
    {
        public static MyToolbarItem CreateToolbarItem(MyInventoryItem item) => MyToolbarItemFactory.CreateToolbarItemFromInventoryItem(item);

        public static bool AddItemToToolbar(MyToolbar toolbar, MyInventoryItem item, bool activate = false, bool onlyIfMissing = false)
        {
            if (toolbar == null || item == null)
                return false;
            if (onlyIfMissing)
            {
                for (int i = 0; i < toolbar.ItemCount; i++)
                    if (toolbar.GetItemAtIndex(i) is MyToolbarItemDefinition existing && existing.DefinitionId == item.DefinitionId)
                        return !activate || ActivateAt(toolbar, i);
            }
            return AddItemToToolbar(toolbar, CreateToolbarItem(item), activate);
        }

        public static bool AddItemToToolbar(MyToolbar toolbar, MyToolbarItem item, bool activate = false)
        {
            if (toolbar == null || item == null)
                return false;
            for (int slot = 0; slot < MyToolbar.SlotCount; slot++)
            {
                if (toolbar.GetSlotItem(slot) != null)
                    continue;
                toolbar.SetItemAtSlot(slot, item);
                if (activate)
                    toolbar.ActivateItemAtSlot(slot);
                return true;
            }
            return false;
        }

        /// <summary>
        /// This stub ignores playSound and only sets the slot, while the engine plays a sound for
        /// the drop when it is true.
        /// </summary>
        public static void DropItemToToolbar(MyToolbarItem item, int slot, bool playSound = true) => MyLocalToolbar.Current?.SetItemAtSlot(slot, item);

        private static bool ActivateAt(MyToolbar toolbar, int index)
        {
            toolbar.CurrentPage = index / MyToolbar.SlotCount;
            return toolbar.ActivateItemAtSlot(index % MyToolbar.SlotCount);
        }
    }

    public class MyGuiControlToolbar : MyGuiControlParent
    {
        public MyGuiControlToolbar()
        {
            ToolbarGrid = new MyGrid { ColumnsCount = MyToolbar.SlotCount, RowsCount = 1, Size = new Sandbox.Gui.Styles.MyGridStyle().ItemSize * new Vector2(MyToolbar.SlotCount, 1) };
            Size = ToolbarGrid.Size;
            Controls.Add(ToolbarGrid);
        }

        public MyGrid ToolbarGrid { get; }
        public MyToolbar ShownToolbar { get; private set; }

        public void RecreateControls(bool constructor)
        {
            if (!Controls.Contains(ToolbarGrid))
                Controls.Add(ToolbarGrid);
            ShowToolbar(ShownToolbar);
        }

        public void ShowToolbar(MyToolbar toolbar)
        {
            ShownToolbar = toolbar;
            ToolbarGrid.SetItemsToDefault();
            if (toolbar == null)
                return;
            for (int slot = 0; slot < MyToolbar.SlotCount; slot++)
            {
                var item = toolbar.GetSlotItem(slot);
                ToolbarGrid.Add(item == null ? null : new MyGrid.Item { Icons = item.Icons, UserData = item, Enabled = item.Enabled, Text = item.DisplayName });
            }
        }

        public bool IsToolbarGrid(MyGrid grid) => grid != null && grid == ToolbarGrid;

        public void HandleDragAndDrop(object sender, MyDragAndDropEventArgs eventArgs)
        {
            if (ShownToolbar == null || eventArgs?.DragFrom == null || !IsToolbarGrid(eventArgs.DragFrom.Grid) || !eventArgs.DragFrom.ItemIndex.HasValue)
                return;
            int from = eventArgs.DragFrom.ItemIndex.Value;
            var item = ShownToolbar.GetSlotItem(from);
            if (eventArgs.DropTo != null && IsToolbarGrid(eventArgs.DropTo.Grid) && eventArgs.DropTo.ItemIndex.HasValue)
            {
                int to = eventArgs.DropTo.ItemIndex.Value;
                var other = ShownToolbar.GetSlotItem(to);
                ShownToolbar.SetItemAtSlot(from, null);
                ShownToolbar.SetItemAtSlot(to, item);
                ShownToolbar.SetItemAtSlot(from, other);
            }
            else
            {
                ShownToolbar.SetItemAtSlot(from, null);
            }
            ShowToolbar(ShownToolbar);
        }
    }
}
