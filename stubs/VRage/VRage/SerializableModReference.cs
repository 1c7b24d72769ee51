// Stand-in for the engine's VRage: a saved reference to a mod (name, published file id and friendly name).
namespace VRage
{
    public struct SerializableModReference
    {
        public string Name;
        public ulong PublishedFileId;
        public string FriendlyName;

        public SerializableModReference(ulong publishedFileId) : this(null, publishedFileId) { }

        public SerializableModReference(string name, ulong publishedFileId)
        {
            Name = name;
            PublishedFileId = publishedFileId;
            FriendlyName = null;
        }

        public SerializableModReference(string name, ulong publishedFileId, string friendlyName) : this(name, publishedFileId) => FriendlyName = friendlyName;
    }
}
