// Stand-in for the engine's VRage.ObjectBuilders.Definitions: TimeDefinition, a span of time in data files, written as attributes (<CraftingTime Seconds="5"/>).
using System;
using System.Xml.Serialization;

namespace VRage.ObjectBuilders.Definitions
{
    public struct TimeDefinition
    {
        [XmlAttribute]
        public double Days;
        [XmlAttribute]
        public double Hours;
        [XmlAttribute]
        public double Minutes;
        [XmlAttribute]
        public double Seconds;

        public int Milliseconds => ((TimeSpan)this).Milliseconds;

        public static implicit operator TimeSpan(TimeDefinition time)
            => TimeSpan.FromSeconds(((time.Days * 24 + time.Hours) * 60 + time.Minutes) * 60 + time.Seconds);

        public static implicit operator TimeDefinition(TimeSpan time) => new TimeDefinition { Seconds = time.TotalSeconds };
    }
}
