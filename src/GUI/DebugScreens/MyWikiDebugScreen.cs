/*
 * Debug screen that exports item tag data as a MediaWiki table. When a debugger is attached, a
 * button builds one table row per MyItemTagDefinition listing the display names of its items. It
 * copies the text to the system clipboard on a dedicated STA thread and then shows a confirmation
 * box.
 */
using System;
using System.Collections.Generic;
using Sandbox.Game.Entities;
using Sandbox.Graphics.GUI;
using VRage;
using VRage.Utils;
using VRageMath;
using Medieval.Definitions;
using Medieval.GameSystems;
using VRage.Game.Components;
using VRage.Definitions.Inventory;
using System.Linq;
using VRage.Game;
using Sandbox.Game.Gui;
using System.Diagnostics;
using Sandbox.Game.GUI;
using System.Text;
using System.Threading;

namespace Medieval.GUI.DebugScreens
{
    [MyDebugScreen("Medieval", "Wiki")]
    public class MyWikiDebugScreen : MyGuiScreenDebugBase
    {
        private MyGuiControlRotatingWheel m_wheel;

        public MyWikiDebugScreen() : base()
        {
            RecreateControls(true);
        }

        public override string GetFriendlyName()
        {
            return "Wiki Debug Screen";
        }

        public override void RecreateControls(bool constructor)
        {
            base.RecreateControls(constructor);
            m_currentPosition = -m_size.Value / 2 + new Vector2(0.02f, 0.13f);

            AddShareFocusHint();
            Spacing = 0.01f;

            _ = AddCaption("Wiki Debug Screen", Color.Yellow.ToVector4());

            // The export button is only shown while a debugger is attached.
            if (Debugger.IsAttached)
            {
                _ = AddButton("Tags mapping", new Action<MyGuiControlButton>(GeneratedItemTagsMapping));
            }
        }

        private void GeneratedItemTagsMapping(MyGuiControlButton myGuiControlButton)
        {
            var sb = new StringBuilder();
            IEnumerable<MyItemTagDefinition> definitions = MyDefinitionManager.GetOfType<MyItemTagDefinition>();

            // Opens a MediaWiki table with a header row; each tag below adds a "|-" row separator
            // and a "|"-delimited cell line.
            sb.AppendLine("{| class=\"wikitable\"");
            sb.AppendLine("|-");
            sb.AppendLine("! Tag !! Associated Items ");

            foreach (MyItemTagDefinition tagDefinition in definitions)
            {
                // Tags whose item list is null or empty get a row reading "None" instead of an
                // empty cell.
                if (tagDefinition.Items == null || tagDefinition.Items.Count == 0)
                {
                    sb.AppendLine("|-");
                    sb.AppendFormat("| {0} || {1} \n", tagDefinition.Id.SubtypeName, "None");
                }
                else
                {
                    sb.AppendLine("|-");
                    // For example, a tag with two items produces "| SubtypeName || First Item,
                    // Second Item".
                    sb.AppendFormat("| {0} || {1} \n", tagDefinition.Id.SubtypeName, string.Join(", ", tagDefinition.Items.Select(e => e.DisplayNameText)));
                }
            }

            sb.AppendLine("|}");

            // The Windows Forms clipboard needs a single-threaded apartment, so the copy runs on a
            // new thread set to STA before it starts.
            var thread = new Thread(() => System.Windows.Forms.Clipboard.SetText(sb.ToString()));

            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            // Join blocks until the copy finishes, so the message box only appears after the
            // clipboard holds the text.
            thread.Join();
            MyMessageBox.Show("The item tag mapping has been copied to your system clipboard. It has been formatted for the MediaWiki.", MyTexts.GetString(MyCommonTexts.MessageBoxCaptionInfo), MyMessageBoxButtons.OK, MyMessageBoxIcon.Information, MyMessageBoxDefaultButton.Button1, null);
        }
    }
}
