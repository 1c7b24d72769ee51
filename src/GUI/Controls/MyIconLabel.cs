using VRageMath;
using VRage.Utils;
using Sandbox.Graphics.GUI;
using Sandbox.Gui.Layouts;

namespace Medieval.GUI.Controls
{
    /// <summary>
    /// Shows one or more icons followed by a label, laid out horizontally and centered vertically.
    /// </summary>
    public class MyIconLabel : MyGuiControlParent
    {
        private MyGuiControlImage m_icons;
        private MyGuiControlLabel m_label;

        /// <summary>
        /// Constructs a new instance of <see cref="MyIconLabel"/>
        /// </summary>
        /// <param name="icon">The path of the texture, relative to the Content path.</param>
        /// <param name="label">The text of the label.</param>
        /// <param name="labelStyle">The style of the label.</param>
        public MyIconLabel(string icon, string label, MyStringId labelStyle)
        {
            CreateControls(labelStyle);
            m_icons.SetTexture(icon);
            m_label.Text = label;
        }

        /// <summary>
        /// Constructs a new instance of <see cref="MyIconLabel"/>
        /// </summary>
        /// <param name="icons">The paths of the textures, relative to the Content path.</param>
        /// <param name="label">The text of the label.</param>
        /// <param name="labelStyle">The style of the label.</param>
        public MyIconLabel(string[] icons, string label, MyStringId labelStyle)
        {
            CreateControls(labelStyle);
            m_icons.SetTextures(icons);
            m_label.Text = label;
        }

        /// <summary>
        /// Must run before the textures and text are set, since both constructors use the controls
        /// it creates.
        /// </summary>
        private void CreateControls(MyStringId labelStyle)
        {
            m_icons = new MyGuiControlImage();
            Controls.Add(m_icons);

            m_label = new MyGuiControlLabel();
            m_label.LayoutStyle = MyGuiControlLayoutStyle.Percentual;
            m_label.ApplyStyle(labelStyle);
            Controls.Add(m_label);

            Layout = new MyHorizontalLayoutBehavior(MyVerticalAlignment.Center);
        }

        protected override void OnSizeChanged()
        {
            // Width is the height divided by 1.3333334, so a height of 0.04 gives a width of 0.03;
            // this keeps the icon square on a 4:3 normalized screen.
            m_icons.Size = new Vector2(Size.Y / 1.3333334f, Size.Y); // This is ugly, but we need some way to make the square icon actually square.
            // Icon size is set before the base call so the layout that follows uses the new width.
            base.OnSizeChanged();
        }
    }
}
