// Stand-in for the engine's VRage.Game.Common: the tag that links a factory-made class to its object builder type.
using System;

namespace VRage.Game.Common
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public class MyFactoryTagAttribute : Attribute
    {
        public readonly Type ObjectBuilderType;
        public readonly bool IsMain;
        public Type ProducedType;

        public MyFactoryTagAttribute(Type objectBuilderType, bool mainBuilder = true)
        {
            ObjectBuilderType = objectBuilderType;
            IsMain = mainBuilder;
        }
    }
}
