// Stand-in for the engine's Sandbox.Game.GUI: the workshop tag picker keeps its tag type, categories and chosen tags and answers through its callback.
using System;
using System.Collections.Generic;
using Sandbox.Engine.Networking;
using Sandbox.Graphics.GUI;

namespace Sandbox.Game.GUI
{
    public class MyWorkshopTagsScreen : MyGuiScreenBase
    {
        private readonly string m_typeTag;
        private readonly MyWorkshop.Category[] m_categories;
        private readonly List<string> m_selectedTags;
        private readonly Action<MyGuiScreenMessageBox.ResultEnum, string[]> m_callback;

        public MyWorkshopTagsScreen(string typeTag, MyWorkshop.Category[] categories, List<string> selectedTags, Action<MyGuiScreenMessageBox.ResultEnum, string[]> callback)
        {
            m_typeTag = typeTag;
            m_categories = categories;
            m_selectedTags = selectedTags ?? new List<string>();
            m_callback = callback;
        }

        public override string GetFriendlyName() => "MyWorkshopTagsScreen";
    }
}
