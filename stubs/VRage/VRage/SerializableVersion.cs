// Stand-in for the engine's VRage: SerializableVersion, a four-part version that serialises as XML attributes and converts to and from System.Version.
using System;
using System.Xml.Serialization;

namespace VRage
{
    public struct SerializableVersion
    {
        [XmlAttribute] public int Major;
        [XmlAttribute] public int Minor;
        [XmlAttribute] public int Build;
        [XmlAttribute] public int Revision;

        public SerializableVersion(int major, int minor, int build = 0, int revision = 0)
        {
            Major = major;
            Minor = minor;
            Build = build;
            Revision = revision;
        }

        public SerializableVersion(Version version)
            : this(version?.Major ?? 0, version?.Minor ?? 0, Math.Max(version?.Build ?? 0, 0), Math.Max(version?.Revision ?? 0, 0))
        {
        }

        public SerializableVersion(string version)
            : this(Version.TryParse(version, out var parsed) ? parsed : null)
        {
        }

        public static implicit operator Version(SerializableVersion v) => new Version(v.Major, v.Minor, v.Build, v.Revision);

        public static implicit operator SerializableVersion(Version v) => new SerializableVersion(v);

        public override string ToString() => ((Version)this).ToString();
    }
}
