// Stand-in for the engine's VRage: MyEnum, the name of an enum value.
using System;

namespace VRage
{
    public static class MyEnum<T> where T : struct, Enum
    {
        public static string GetName(T value) => value.ToString();
    }
}
