/*
 * Shows one checkbox per user-selectable workshop blueprint category, each carrying the category
 * id as UserData. A caller seeds the selection with SetSelectedTags. On OK the checked ids replace
 * SelectedTags and Result becomes YES. Closing through the panel's top-right button keeps Result
 * at CANCEL and leaves the selection as seeded.
 */
using Medieval.GUI.MainMenu.Options;
using Sandbox;
using Sandbox.Engine.Networking;
using Sandbox.Game.GUI;
using Sandbox.Game.GUI.Controls;
using Sandbox.Graphics.GUI;
using Sandbox.Gui.Layouts;
using System.Collections.Generic;
using VRage;
using VRage.Utils;
using VRageMath;

namespace Medieval.GUI.Ingame.Blueprints
{
    public class MyBlueprintTagsSelectionScreen : MyGuiScreenBase
    {
        private MyDecoratedPanel m_panel;

        private List<MyGuiControlCheckbox> m_checkboxes = new List<MyGuiControlCheckbox>();
        private HashSet<string> m_selectedTags = new HashSet<string>();
        public IReadOnlyCollection<string> SelectedTags => m_selectedTags;

        public MyGuiScreenMessageBox.ResultEnum Result { get; private set; }

        public override string GetFriendlyName() { return "Blueprint Tags Selection"; }

        /// <summary>
        /// Result starts as CANCEL so that any close other than OK reports cancellation.
        /// </summary>
        public MyBlueprintTagsSelectionScreen() : base()
        {
            CanHideOthers = false;
            EnabledBackgroundFade = true;

            Result = MyGuiScreenMessageBox.ResultEnum.CANCEL;

            RecreateControls(true);
        }

        public override void RecreateControls(bool constructor)
        {
            base.RecreateControls(constructor);

            m_panel = new MyDecoratedPanel(MyDecoratedPanel.PanelStyle.ExpandOnDemand);
            m_panel.Size = new Vector2(450, 600) / MyGuiConstants.GUI_OPTIMAL_SIZE;
            m_panel.Title = MyTexts.GetString(MyMedievalTexts.BlueprintTags_Title);
            m_panel.OnTopRightButtonClicked += HandleCloseClicked;

            Controls.Add(m_panel);

            // Clearing avoids keeping checkboxes from an earlier build. Each new box takes its
            // state from m_selectedTags, so a rebuild keeps the selection.
            m_checkboxes.Clear();
            foreach (var category in MyWorkshop.BlueprintCategories)
            {
                if (category.NotUserSelectable)
                {
                    continue;
                }

                var checkBox = new MyGuiControlCheckbox();
                checkBox.UserData = category.Id;
                checkBox.IsChecked = m_selectedTags.Contains(category.Id);

                m_checkboxes.Add(checkBox);

                var optionsControl = new MyOptionsControl(category.LocalizableName, MyStringId.NullOrEmpty, checkBox.Size.X);
                optionsControl.Child = checkBox;

                m_panel.Controls.Insert(m_panel.DecorationLayer, optionsControl);
            }

            var ok = new MyGuiControlImageButton();
            ok.ApplyStyle(MyStringId.GetOrCompute("DecoratedPanel_Button"));
            ok.Text = MyTexts.GetString(MyCommonTexts.Ok);
            ok.ButtonClicked += HandleOkClicked;

            m_panel.Controls.Insert(m_panel.DecorationLayer, ok);



            // Spacing of 5 optimal-size pixels is divided by the optimal height to get normalized
            // units.
            m_panel.Layout = new MyVerticalLayoutBehavior(MyHorizontalAlignment.Center, m_panel.Padding, 5 / MyGuiConstants.GUI_OPTIMAL_SIZE.Y);
        }

        /// <summary>
        /// A null argument unchecks every box. Otherwise boxes whose id matches a given tag are
        /// checked, and other boxes keep their current state. The tag set is replaced in both
        /// cases.
        /// </summary>
        public void SetSelectedTags(IReadOnlyCollection<string> selectedTags)
        {
            m_selectedTags.Clear();
            if(selectedTags == null)
            {
                foreach (var checkBox in m_checkboxes)
                {
                    checkBox.IsChecked = false;
                }
                return;
            }

            foreach(var tag in selectedTags)
            {
                m_selectedTags.Add(tag);
                foreach (var checkBox in m_checkboxes)
                {
                    if(checkBox.UserData.ToString() == tag)
                    {
                        checkBox.IsChecked = true;
                    }
                }
            }
        }

        /// <summary>
        /// Tags seeded through SetSelectedTags that have no checkbox, such as non-selectable
        /// categories, are dropped here.
        /// </summary>
        private void HandleOkClicked(MyGuiControlImageButton obj)
        {
            m_selectedTags.Clear();
            foreach (var checkBox in m_checkboxes)
            {
                if(checkBox.IsChecked)
                {
                    m_selectedTags.Add(checkBox.UserData.ToString());
                }
            }
            Result = MyGuiScreenMessageBox.ResultEnum.YES;

            CloseScreen();
        }

        /// <summary>
        /// Closes without touching m_selectedTags or Result.
        /// </summary>
        private void HandleCloseClicked(MyDecoratedPanel obj)
        {
            CloseScreen();
        }
    }
}
