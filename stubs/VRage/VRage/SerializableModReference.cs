// Stand-in for the engine's VRage: a saved reference to a mod (name and published file id).
namespace VRage
{
    public struct SerializableModReference
    {
        public string Name;
        public ulong PublishedFileId;

        public SerializableModReference(ulong publishedFileId) : this(null, publishedFileId) { }

        public SerializableModReference(string name, ulong publishedFileId)
        {
            Name = name;
            PublishedFileId = publishedFileId;
        }
    }
}
