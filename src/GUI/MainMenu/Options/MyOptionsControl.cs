/*
 * Builds one row of an options screen: a text label on the left and, on the right, a fixed-width
 * container that holds an optional child control with small subtext labels stacked beneath it. The
 * constructors create the label and container, add the subtexts, and size the row from the label
 * height plus the summed subtext heights. The Child setter puts the control at the front of the
 * container and grows the row to the child's height. OnSizeChanged then positions the label and
 * stacks the container's contents top to bottom.
 */
using System.Collections.Generic;

using Sandbox.Graphics.GUI;

using VRage;
using VRage.Utils;

using VRageMath;

using Sandbox.Gui.Layouts;

namespace Medieval.GUI.MainMenu.Options
{
	public class MyOptionsControl : MyGuiControlParent
	{
		#region Fields

		private MyStringId m_tooltipText;
		private MyGuiControlLabel m_label = new MyGuiControlLabel();
		private MyGuiControlParent m_controlContainer = new MyGuiControlParent();
		private MyGuiControlBase m_childControl;
		private List<MyGuiControlLabel> m_subtexts = new List<MyGuiControlLabel>();

		/// <summary>
		/// X is fixed by childWidth at construction. Y starts as the label height and is replaced
		/// by the child's height when Child is set.
		/// </summary>
		private Vector2 m_childSize = Vector2.Zero;
		/// <summary>
		/// This is the sum of the subtext label heights, reserved below the child slot.
		/// </summary>
		private float m_subtextHeight;

		#endregion

		#region Properties
		public MyGuiControlBase Child
		{
			get { return m_childControl; }
			set
			{
				// Assigning the same control returns early, so it is not removed and re-inserted.
				if (m_childControl == value)
				{
					return;
				}
				// The previous child leaves the container first, so at most one child sits among
				// the subtexts. Assigning null stops after this and leaves the sizes as they were.
				if (m_childControl != null)
				{
					m_controlContainer.Controls.Remove(m_childControl, true);
					m_childControl = null;
				}

				m_childControl = value;
				if (m_childControl != null)
				{
					m_childSize = new Vector2(m_childSize.X, m_childControl.Size.Y);
					if (m_childControl.LayoutStyle == MyGuiControlLayoutStyle.FillRectangle)
					{
						// A FillRectangle child is stretched to the whole slot: the constructor's
						// width and its own height. Other layout styles keep their own size.
						m_childControl.Size = m_childSize;
					}
					// Index 0 makes OnSizeChanged place the child first, above every subtext.
					m_controlContainer.Controls.Insert(0, m_childControl);
					m_childControl.SetToolTip(m_tooltipText);
					m_controlContainer.Size = new Vector2(m_childSize.X, m_childSize.Y + this.m_subtextHeight);
					// Only the row height follows the child; the width set by the constructor is
					// kept.
					Size = new Vector2(Size.X, m_controlContainer.Size.Y);
				}
			}
		}
		#endregion

		public MyOptionsControl(MyStringId text, MyStringId tooltip, float childWidth, string[] subtexts = null)
			: base()
		{
			LayoutStyle = MyGuiControlLayoutStyle.DynamicX;

			m_tooltipText = tooltip;

			m_label = new MyGuiControlLabel();
			m_label.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_CENTER;
			m_label.Text = MyTexts.GetString(text);
			m_label.SetToolTip(tooltip);
			Controls.Add(m_label);

			m_controlContainer = new MyGuiControlParent();
			m_controlContainer.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_RIGHT_AND_VERTICAL_TOP;
			Controls.Add(m_controlContainer);

			m_subtextHeight = 0f;
			if (subtexts != null)
			{
				foreach (string subtext in subtexts)
				{
					MyGuiControlLabel subLabel = new MyGuiControlLabel();
					subLabel.Text = subtext;
					subLabel.TextScale = 0.7225f;
					m_controlContainer.Controls.Add(subLabel);
					m_subtextHeight += subLabel.Size.Y;
				}
			}

			// Example: childWidth 0.2, label height 0.03, and two subtexts of 0.02 each give a
			// container of 0.2 by 0.07 and a row of (label width + 0.2) by 0.07.
			m_childSize = new Vector2(childWidth, m_label.Size.Y);
			m_controlContainer.Size = new Vector2(childWidth, m_childSize.Y + m_subtextHeight);
			Size = new Vector2(m_label.Size.X + m_controlContainer.Size.X, m_controlContainer.Size.Y);
		}

		public MyOptionsControl(string text, MyStringId tooltip, float childWidth, string[] subtexts = null)
			: base()
		{
			LayoutStyle = MyGuiControlLayoutStyle.DynamicX;

			m_tooltipText = tooltip;

			m_label = new MyGuiControlLabel();
			m_label.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_CENTER;
			m_label.Text = text;
			m_label.SetToolTip(tooltip);
			Controls.Add(m_label);

			m_controlContainer = new MyGuiControlParent();
			m_controlContainer.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_RIGHT_AND_VERTICAL_TOP;
			Controls.Add(m_controlContainer);

			m_subtextHeight = 0f;
			if (subtexts != null)
			{
				foreach (string subtext in subtexts)
				{
					MyGuiControlLabel subLabel = new MyGuiControlLabel();
					subLabel.Text = subtext;
					subLabel.TextScale = 0.7225f;
					m_controlContainer.Controls.Add(subLabel);
					m_subtextHeight += subLabel.Size.Y;
				}
			}

			m_childSize = new Vector2(childWidth, m_label.Size.Y);
			m_controlContainer.Size = new Vector2(childWidth, m_childSize.Y + m_subtextHeight);
			Size = new Vector2(m_label.Size.X + m_controlContainer.Size.X, m_controlContainer.Size.Y);
		}

		protected override void OnSizeChanged()
		{
			base.OnSizeChanged();

			// The label is left/center aligned, so it sits on the left edge, vertically centred on
			// the child slot rather than on the whole row.
			m_label.Position = -0.5f * Size + new Vector2(0, 0.5f * m_childSize.Y);
			// The container's right-top origin is pinned to the row's top-right corner.
			m_controlContainer.Position = new Vector2(0.5f * Size.X, -0.5f * Size.Y);

			// layout subtexts
			float controlPosition = -0.5f * m_controlContainer.Size.Y;
			// Controls are walked in container order from the container top. Each one is placed
			// directly below the previous by adding its height.
			foreach (MyGuiControlBase control in m_controlContainer.Controls)
			{
				Vector2 position = new Vector2(0, controlPosition);
				// The child is right-aligned to the container's right edge, while subtexts are
				// left-aligned to its left edge.
				if (control == m_childControl)
				{
					control.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_RIGHT_AND_VERTICAL_TOP;
					position.X = 0.5f * m_controlContainer.Size.X;
				}
				else
				{
					control.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP;
					position.X = -0.5f * m_controlContainer.Size.X;
				}
				control.Position = position;
				controlPosition += control.Size.Y;
			}
		}

	}
}
