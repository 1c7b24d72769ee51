// Stand-in for the engine's VRage.Game.Entity: item adapters found by [MyInventoryItemAdapter], which turn other definitions (e.g. blocks) into inventory items, and the block item (saved and cloned with its block's id).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using VRage.Core;
using VRage.Definitions.Inventory;
using VRage.ObjectBuilder;
using VRage.ObjectBuilders.Inventory;
using VRageMath;

namespace VRage.Game.Entity
{
    public interface IMyInventoryItemAdapter
    {
        MyInventoryItem TryAdapt(MyDefinitionId definitionId);
        MyInventoryItemDefinition TryGetDefinition(MyDefinitionId definitionId);
        MyInventoryItem TryAdapt(IMyObject entity);
        MyEntity TryMakeEntity(MyInventoryItem item, MatrixD worldMatrix);
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class MyInventoryItemAdapterAttribute : Attribute
    {
        public readonly Type ObjectBuilderType;

        public MyInventoryItemAdapterAttribute(Type objectBuilderType) => ObjectBuilderType = objectBuilderType;
    }

    public static class MyInventoryItemAdapter
    {
        private static readonly Dictionary<Type, IMyInventoryItemAdapter> s_adapters = new Dictionary<Type, IMyInventoryItemAdapter>();
        private static readonly HashSet<Assembly> s_scanned = new HashSet<Assembly>();

        private static IMyInventoryItemAdapter Find(Type builderType)
        {
            lock (s_adapters)
            {
                foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    if (assembly.IsDynamic || !s_scanned.Add(assembly))
                        continue;
                    Type[] types;
                    try { types = assembly.GetTypes(); }
                    catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                    foreach (var type in types)
                        if (!type.IsAbstract && typeof(IMyInventoryItemAdapter).IsAssignableFrom(type))
                            foreach (MyInventoryItemAdapterAttribute attribute in type.GetCustomAttributes(typeof(MyInventoryItemAdapterAttribute), false))
                                s_adapters[attribute.ObjectBuilderType] = (IMyInventoryItemAdapter)Activator.CreateInstance(type);
                }
                for (var type = builderType; type != null; type = type.BaseType)
                    if (s_adapters.TryGetValue(type, out var adapter))
                        return adapter;
                return null;
            }
        }

        public static MyInventoryItemDefinition GetDefinition(MyDefinitionId id)
            => MyDefinitionManager.Get<MyInventoryItemDefinition>(id) ?? Find(id.TypeId)?.TryGetDefinition(id);

        public static MyInventoryItem Adapt(MyDefinitionId id) => Find(id.TypeId)?.TryAdapt(id);

        public static MyEntity SpawnEntity(MyInventoryItem item, MatrixD worldMatrix) => item == null ? null : Find(item.DefinitionId.TypeId)?.TryMakeEntity(item, worldMatrix);
    }

    // Its builder keeps the block's id: the block's subtype and the name of its builder type.
    [MyInventoryItemType(typeof(MyObjectBuilder_BlockItem))]
    public class MyInventoryBlockItem : MyInventoryItem
    {
        private static readonly Dictionary<MyDefinitionId, MyBlockItemDefinition> s_definitions = new Dictionary<MyDefinitionId, MyBlockItemDefinition>();

        public void Init(MyDefinitionId blockId) => Init(blockId, 1);

        public override MyObjectBuilder_InventoryItem Serialize()
        {
            var builder = (MyObjectBuilder_BlockItem)base.Serialize();
            builder.ObjectBuilderType = DefinitionId.TypeId.ToString();
            return builder;
        }

        public override void Deserialize(MyObjectBuilder_InventoryItem builder)
        {
            base.Deserialize(builder);
            Init(new MyDefinitionId(MyObjectBuilderType.Parse(((MyObjectBuilder_BlockItem)builder).ObjectBuilderType), builder.SubtypeName), builder.Amount);
        }

        public static MyInventoryItemDefinition GetOrCreateDefinition(MyDefinitionId blockId)
        {
            lock (s_definitions)
            {
                if (!s_definitions.TryGetValue(blockId, out var definition))
                    s_definitions[blockId] = definition = new MyBlockItemDefinition { Id = blockId };
                return definition;
            }
        }
    }
}
