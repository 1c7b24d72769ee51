// Stand-in for the engine's VRage.ObjectBuilders.Definitions (SerializableRange): a min/max pair read from XML attributes.
using System.Xml.Serialization;

namespace VRage.ObjectBuilders.Definitions
{
    public struct SerializableRange
    {
        [XmlAttribute]
        public float Min;
        [XmlAttribute]
        public float Max;

        public SerializableRange(float min, float max)
        {
            Min = min;
            Max = max;
        }

        public bool ValueBetween(float value) => value >= Min && value <= Max;

        public override string ToString() => $"[{Min}, {Max}]";
    }
}
