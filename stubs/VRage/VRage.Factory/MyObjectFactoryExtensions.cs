// Stand-in for the engine's VRage.Factory: CreateAndDeserialize, which makes the object a builder's type names and hands it the builder through its Deserialize method.
using System.Linq;
using VRage.Game.Common;
using VRage.ObjectBuilders;

namespace VRage.Factory
{
    public static class MyObjectFactoryExtensions
    {
        public static TCreatedObjectBase CreateAndDeserialize<TAttribute, TCreatedObjectBase>(this MyObjectFactory<TAttribute, TCreatedObjectBase> factory, MyObjectBuilder_Base builder)
            where TAttribute : MyFactoryTagAttribute
            where TCreatedObjectBase : class
        {
            var instance = factory.CreateInstance(builder.TypeId);
            if (instance == null)
                return null;
            var deserialize = instance.GetType().GetMethods()
                .FirstOrDefault(m => m.Name == "Deserialize" && m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType.IsInstanceOfType(builder));
            deserialize?.Invoke(instance, new object[] { builder });
            return instance;
        }
    }
}
