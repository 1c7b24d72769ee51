// Stand-in for the engine's VRage.Game: MyDefinitionBase, the base of every definition, and the visual definition builder; keeps the id, texts and flags of its builder.
using System;
using VRage.Logging;
using VRage.ObjectBuilders;

namespace VRage.Game
{
    public class MyObjectBuilder_VisualDefinitionBase : MyObjectBuilder_DefinitionBase
    {
    }

    public abstract class MyDefinitionBase
    {
        public static readonly NamedLogger Log = new NamedLogger("Definitions");

        private Type m_builderType;

        public MyDefinitionId Id;
        public string DisplayNameText;
        public string DescriptionText;
        public string[] Icons;
        public bool Public = true;
        public bool Enabled = true;
        public MyPackage Package = MyPackage.BaseGame;

        internal void InitFromBuilder(MyObjectBuilder_DefinitionBase builder) => Init(builder);

        protected virtual void Init(MyObjectBuilder_DefinitionBase builder)
        {
            m_builderType = builder.GetType();
            Id = builder.Id;
            if (Id.TypeId.IsNull)
                Id = new MyDefinitionId(m_builderType, builder.Id.SubtypeName);
            DisplayNameText = builder.DisplayName;
            DescriptionText = builder.Description;
            Icons = builder.Icons;
            Public = builder.Public;
            Enabled = builder.Enabled;
        }

        public virtual MyObjectBuilder_DefinitionBase GetObjectBuilder()
        {
            var type = m_builderType ?? (Type)Id.TypeId;
            if (type == null || type.IsAbstract)
                return null;
            var builder = (MyObjectBuilder_DefinitionBase)Activator.CreateInstance(type);
            builder.Id = Id;
            builder.SubtypeName = Id.SubtypeName;
            builder.DisplayName = DisplayNameText;
            builder.Description = DescriptionText;
            builder.Icons = Icons;
            builder.Public = Public;
            builder.Enabled = Enabled;
            return builder;
        }

        public override string ToString() => Id.ToString();
    }
}
