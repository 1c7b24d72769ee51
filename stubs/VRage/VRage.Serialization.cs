// Stand-in for the engine's VRage.Serialization: markers on object builder members for the binary serialiser; the XML serialiser ignores them.
using System;

namespace VRage.Serialization
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Parameter)]
    public class NullableAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class NoSerializeAttribute : Attribute
    {
    }

    // A dictionary that XML can hold (entries as key and value pairs).
    public class SerializableDictionary<TKey, TValue>
    {
        public struct Entry
        {
            public TKey Key;
            public TValue Value;
        }

        [System.Xml.Serialization.XmlIgnore]
        public System.Collections.Generic.Dictionary<TKey, TValue> Dictionary = new System.Collections.Generic.Dictionary<TKey, TValue>();

        [System.Xml.Serialization.XmlArrayItem("Item")]
        public Entry[] Entries
        {
            get => System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select(Dictionary, p => new Entry { Key = p.Key, Value = p.Value }));
            set
            {
                Dictionary.Clear();
                if (value != null)
                    foreach (var entry in value)
                        Dictionary[entry.Key] = entry.Value;
            }
        }
    }
}
