// Stand-in for the engine's VRage.Game.Components: the older session component base with its descriptor and update order, run by the session (Init gets a fresh builder of its own type when nothing was saved).
using System;
using VRage.Game.Components.Session;
using VRage.ObjectBuilders;
using VRage.Session;

namespace VRage.Game.Components
{
    /// <summary>
    /// Maps the newer session component hooks onto older-style virtuals: the constructor takes
    /// UpdateOrder from the type's descriptor attribute (NoUpdate without one); load passes the
    /// saved builder, or the base one, to Init and then calls LoadData; session ready calls
    /// BeforeStart; unload calls UnloadData before the base unload.
    /// </summary>
    [Flags]
    public enum MyUpdateOrder
    {
        NoUpdate = 0,
        BeforeSimulation = 1,
        Simulation = 2,
        AfterSimulation = 4,
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class MySessionComponentDescriptorAttribute : Attribute
    {
        public readonly MyUpdateOrder UpdateOrder;
        public readonly int Priority;
        public readonly Type ObjectBuilderType;
        public readonly Type ComponentType;
        public readonly bool ServerOnly;
        public Type Override;
        public bool AlwaysOn;

        public MySessionComponentDescriptorAttribute(MyUpdateOrder updateOrder, int priority = 1000, Type obType = null, Type type = null, bool serverOnly = false)
        {
            UpdateOrder = updateOrder;
            Priority = priority;
            ObjectBuilderType = obType;
            ComponentType = type;
            ServerOnly = serverOnly;
        }
    }

    public abstract class MySessionComponentBase : MySessionComponent
    {
        private MyObjectBuilder_SessionComponent m_builder;

        public MyUpdateOrder UpdateOrder { get; protected set; }

        protected MySessionComponentBase()
        {
            var descriptor = (MySessionComponentDescriptorAttribute)Attribute.GetCustomAttribute(GetType(), typeof(MySessionComponentDescriptorAttribute), true);
            UpdateOrder = descriptor?.UpdateOrder ?? MyUpdateOrder.NoUpdate;
        }

        protected override bool IsSerialized => ObjectBuilderType != null;

        protected override void LoadDefinition(MySessionComponentDefinition definition)
        {
            base.LoadDefinition(definition);
            InitFromDefinition(definition);
        }

        protected override void Deserialize(MyObjectBuilder_SessionComponent objectBuilder) => m_builder = objectBuilder;

        protected override MyObjectBuilder_SessionComponent Serialize() => GetObjectBuilder();

        protected override void OnLoad()
        {
            base.OnLoad();
            Init(m_builder ?? base.Serialize());
            LoadData();
        }

        protected override void OnSessionReady()
        {
            base.OnSessionReady();
            BeforeStart();
        }

        protected override void OnUnload()
        {
            UnloadData();
            base.OnUnload();
        }

        protected void SetUpdateOrder(MyUpdateOrder order) => UpdateOrder = order;

        public virtual void InitFromDefinition(MySessionComponentDefinition definition) { }

        public virtual void Init(MyObjectBuilder_SessionComponent sessionComponent) { }

        public virtual MyObjectBuilder_SessionComponent GetObjectBuilder() => base.Serialize();

        public virtual void LoadData() { }

        protected virtual void UnloadData() { }

        public virtual void BeforeStart() { }

        public virtual void UpdateBeforeSimulation() { }

        public virtual void UpdateAfterSimulation() { }

        public virtual void Draw() { }
    }
}
