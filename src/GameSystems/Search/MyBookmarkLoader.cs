/*
 * XML shape for saved search bookmarks and the last search text, plus a loader type specialised
 * for it. The root element is Bookmarks. Each Bookmark element has Name and Address attributes and
 * one Icon element per icon.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Sandbox.Engine.Utils;

namespace Medieval.GameSystems.Search
{
    [Serializable]
    [XmlRoot("Bookmarks")]
    public class MyBookmarksFile
    {
        public class Bookmark
        {
            [XmlAttribute]
            public string Name;

            [XmlElement("Icon")]
            public string[] Icons;

            [XmlAttribute]
            public string Address;
        }

        [XmlElement("Bookmark")]
        public List<Bookmark> Bookmarks;

        [XmlElement]
        public string LastSearch = string.Empty;

        /// <summary>
        /// XmlSerializer needs a parameterless constructor; creating an empty list here keeps
        /// Bookmarks non-null.
        /// </summary>
        public MyBookmarksFile()
        {
            Bookmarks = new List<Bookmark>();
        }

        /// <summary>
        /// Copies the given sequence into a new list.
        /// </summary>
        public MyBookmarksFile(IEnumerable<Bookmark> bookmarks)
        {
            Bookmarks = new List<Bookmark>(bookmarks);
        }
    }

    public class MyBookmarkLoader : MySerializableFileLoader<MyBookmarksFile>
    {
    }
}
