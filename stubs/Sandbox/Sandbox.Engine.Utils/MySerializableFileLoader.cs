// Stand-in for the engine's Sandbox.Engine.Utils: MySerializableFileLoader, which reads and writes an object as an XML file.
using System;
using System.IO;
using System.Xml.Serialization;

namespace Sandbox.Engine.Utils
{
    public class MySerializableFileLoader<T> where T : class
    {
        public static T Load(string path)
        {
            if (!File.Exists(path))
                return null;
            try
            {
                using (var stream = File.OpenRead(path))
                    return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static void Save(string path, T value)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            using (var stream = File.Create(path))
                new XmlSerializer(typeof(T)).Serialize(stream, value);
        }
    }
}
