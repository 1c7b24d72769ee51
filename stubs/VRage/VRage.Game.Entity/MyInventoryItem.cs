// Stand-in for the engine's VRage.Game.Entity: MyInventoryItem, a stack of one item definition with an amount, whose entity is made where it is put into the world (a floating object) and let go there to fall; item classes are found by [MyInventoryItemType].
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using VRage.Definitions.Inventory;
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Inventory;
using VRage.Utils;
using VRageMath;

namespace VRage.Game.Entity
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class MyInventoryItemTypeAttribute : Attribute
    {
        public readonly Type ObjectBuilderType;

        public MyInventoryItemTypeAttribute(Type objectBuilderType) => ObjectBuilderType = objectBuilderType;
    }

    [MyInventoryItemType(typeof(MyObjectBuilder_InventoryItem))]
    public class MyInventoryItem
    {
        private static readonly object s_lock = new object();
        private static readonly HashSet<Assembly> s_scanned = new HashSet<Assembly>();
        private static readonly Dictionary<Type, Type> s_itemByBuilder = new Dictionary<Type, Type>();
        private static readonly Dictionary<Type, Type> s_builderByItem = new Dictionary<Type, Type>();

        private MyInventoryItemDefinition m_definition;

        public MyDefinitionId DefinitionId { get; private set; }
        public int Amount { get; set; }
        public uint ItemId { get; set; }

        public MyInventoryItemDefinition Definition => GetDefinition();

        public int MaxStackAmount => Math.Max(1, GetDefinition()?.MaxStackAmount ?? 1);

        public virtual void Init(MyDefinitionId id, int amount)
        {
            DefinitionId = id;
            Amount = amount;
            m_definition = null;
        }

        public MyInventoryItemDefinition GetDefinition() => m_definition ??= MyInventoryItemAdapter.GetDefinition(DefinitionId);

        public static MyInventoryItemDefinition GetDefinition(MyDefinitionId id) => MyInventoryItemAdapter.GetDefinition(id);

        // An item's entity is made where it is put: an adapted item's own (a block's), else a floating object of it; let go there, it
        // falls to the ground or onto a body (out of one it is put in).
        public MyEntity SpawnEntity(MatrixD worldMatrix)
        {
            var spawned = MyInventoryItemAdapter.SpawnEntity(this, worldMatrix) ?? Sandbox.Game.Entities.MyFloatingObjects.Instance.Spawn(this, worldMatrix, null);
            (spawned?.Physics as Sandbox.Engine.Physics.MyPhysicsBody)?.Release();
            return spawned;
        }

        // Put into the world a metre before and above its owner, it falls to the ground.
        public void SpawnInWorldOrLootBag(MyEntity owner, ref MyEntity spawned)
        {
            var at = owner.WorldMatrix;
            spawned = SpawnEntity(MatrixD.CreateWorld(at.Translation + at.Forward + at.Up, at.Forward, at.Up));
        }

        public bool HasTag(MyStringHash tag) => GetDefinition()?.Tags.Contains(tag) ?? false;

        public virtual bool CanStack(MyInventoryItem other) => other != null && other.GetType() == GetType() && other.DefinitionId == DefinitionId;

        public virtual MyInventoryItem Clone(int amount)
        {
            var clone = (MyInventoryItem)Activator.CreateInstance(GetType());
            clone.Deserialize(Serialize());
            clone.Amount = amount;
            return clone;
        }

        public MyInventoryItem Clone() => Clone(Amount);

        public virtual MyObjectBuilder_InventoryItem Serialize()
        {
            Type builderType;
            lock (s_lock)
            {
                Scan();
                builderType = BuilderOf(GetType());
            }
            var builder = (MyObjectBuilder_InventoryItem)Activator.CreateInstance(builderType);
            builder.SubtypeName = DefinitionId.SubtypeName;
            builder.Amount = Amount;
            builder.ItemId = ItemId;
            return builder;
        }

        public virtual void Deserialize(MyObjectBuilder_InventoryItem builder)
        {
            Init(builder.GetId(), builder.Amount);
            ItemId = builder.ItemId;
        }

        public static MyInventoryItem Create(MyDefinitionId id, int amount = 1)
        {
            var adapted = MyInventoryItemAdapter.Adapt(id);
            if (adapted != null)
            {
                adapted.Amount = amount;
                return adapted;
            }
            MyInventoryItem item;
            lock (s_lock)
            {
                Scan();
                item = (MyInventoryItem)Activator.CreateInstance(ItemOf(id.TypeId));
            }
            item.Init(id, amount);
            return item;
        }

        public static MyInventoryItem Create(MyObjectBuilder_InventoryItem builder)
        {
            var item = Create(builder.GetId(), builder.Amount);
            item.Deserialize(builder);
            return item;
        }

        private static Type ItemOf(Type builderType)
        {
            for (var type = builderType; type != null && typeof(MyObjectBuilder_InventoryItem).IsAssignableFrom(type); type = type.BaseType)
                if (s_itemByBuilder.TryGetValue(type, out var item))
                    return item;
            return typeof(MyInventoryItem);
        }

        private static Type BuilderOf(Type itemType)
        {
            for (var type = itemType; type != null; type = type.BaseType)
                if (s_builderByItem.TryGetValue(type, out var builder))
                    return builder;
            return typeof(MyObjectBuilder_InventoryItem);
        }

        private static void Scan()
        {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (assembly.IsDynamic || !s_scanned.Add(assembly))
                    continue;
                Type[] types;
                try { types = assembly.GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                foreach (var type in types)
                {
                    if (!typeof(MyInventoryItem).IsAssignableFrom(type))
                        continue;
                    foreach (MyInventoryItemTypeAttribute attribute in type.GetCustomAttributes(typeof(MyInventoryItemTypeAttribute), false))
                    {
                        s_itemByBuilder[attribute.ObjectBuilderType] = type;
                        if (!s_builderByItem.ContainsKey(type))
                            s_builderByItem[type] = attribute.ObjectBuilderType;
                    }
                }
            }
        }

        public override string ToString() => $"{Amount}x {DefinitionId}";
    }
}
