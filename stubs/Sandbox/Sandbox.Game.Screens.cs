// Stand-in for the engine's Sandbox.Game.Screens: the exception that stops a session from loading; the load-world screen, which lists the saved worlds and loads the chosen one.
using System;
using System.Text;
using Sandbox.Engine.Networking;
using Sandbox.Game.World;
using Sandbox.Graphics.GUI;

namespace Sandbox.Game.Screens
{
    public class MyLoadingException : Exception
    {
        public MyLoadingException(string message, Exception innerException = null) : base(message, innerException) { }
    }

    public class MyLoadWorldScreen : MyGuiScreenBase
    {
        private readonly MyGuiControlListbox m_saves = new MyGuiControlListbox();

        // The saves of the user data folder listed, the most recently saved first and selected, with Load under the list: Load (or a
        // double click on a save) loads the selected one.
        public MyLoadWorldScreen()
        {
            var saves = new MyLoadWorldInfoListResult();
            saves.Task.ExecuteOrWait();
            foreach (var save in saves.AvailableSaves)
                m_saves.Add(new MyGuiControlListbox.Item(new StringBuilder(save.Item2.SessionName), userData: save.Item1));
            if (m_saves.Items.Count > 0)
                m_saves.SelectSingleItem(m_saves.Items[0]);
            m_saves.Position = new VRageMath.Vector2(0f, -0.1f);
            m_saves.ItemDoubleClicked += _ => OnLoadClicked(null);
            Controls.Add(m_saves);
            Controls.Add(new MyGuiControlButton(new VRageMath.Vector2(0f, 0.15f), text: "Load", onButtonClick: OnLoadClicked));
        }

        public override string GetFriendlyName() => "MyLoadWorldScreen";

        private void OnLoadClicked(MyGuiControlButton sender)
        {
            if (m_saves.SelectedItems.Count == 0)
                return;
            CloseScreen();
            MySessionLoadingHelper.LoadSingleplayerSession((string)m_saves.SelectedItems[0].UserData);
        }
    }
}
