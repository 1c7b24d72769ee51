// Stand-in for the engine's VRage.Serialization.Xml: the mark of a class the XML serializer handles.
using System;

namespace VRage.Serialization.Xml
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
    public class MyXmlSerializableAttribute : Attribute
    {
    }
}
