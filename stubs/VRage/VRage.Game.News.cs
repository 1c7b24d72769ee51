// Stand-in for the engine's VRage.Game.News: the news list and its entries, kept as set.
using System.Collections.Generic;

namespace VRage.Game.News
{
    public class MyNews
    {
        public List<MyNewsEntry> Entries = new List<MyNewsEntry>();
    }

    public class MyNewsEntry
    {
        public string Title;
        public string Date;
        public string Text;
    }
}
