// Stand-in for the engine's Sandbox.Game.Entities: MyEntityTypeAttribute, which names the object builder an entity class is made from.
using System;

namespace Sandbox.Game.Entities
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class MyEntityTypeAttribute : Attribute
    {
        public readonly Type ObjectBuilderType;
        public readonly bool MainBuilder;

        public MyEntityTypeAttribute(Type objectBuilderType, bool mainBuilder = true)
        {
            ObjectBuilderType = objectBuilderType;
            MainBuilder = mainBuilder;
        }
    }
}
