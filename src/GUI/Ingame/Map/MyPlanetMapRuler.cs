/*
 * Draws the coordinate ruler of a MyPlanetMapControl: dark bars along the top and left edges,
 * numbered rows down the left and lettered columns across the top, matching the names in
 * GetCurrentViewDescription. Geometry is recomputed from the parent's position on every Draw, so
 * the ruler follows moves and resizes. Size is the bar thickness, set by the control.
 */
using System.Text;
using Sandbox.Game.Gui;
using Sandbox.Graphics;
using Sandbox.Graphics.GUI;
using Sandbox.Gui.Utility;
using VRage.Utils;
using VRageMath;

namespace Medieval.GUI.Ingame.Map
{
	public class MyPlanetMapRuler
	{
		public Vector2 Size;

		private readonly MyPlanetMapControl m_parent;

		private Vector2I m_sizeI;

		private Vector2I m_parentSize;

		private Vector2I m_topLeft;

		private Vector2 m_leftRulerTop;

		private Vector2 m_leftRulerBottom;

		private Vector2 m_topRulerLeft;

		private Vector2 m_topRulerRight;

		public MyPlanetMapRuler(MyPlanetMapControl parent)
		{
			m_parent = parent;
		}

		/// <summary>
		/// Converts the bars to pixel rectangles. The label lines run along the middle of each bar,
		/// starting past the corner square and ending half a bar short of the parent's far edge.
		/// </summary>
		private void ComputeRanges(Vector2 size)
		{
			Vector2 positionAbsoluteTopLeft = m_parent.GetPositionAbsoluteTopLeft();
			Vector2 positionAbsoluteBottomRight = m_parent.GetPositionAbsoluteBottomRight();
			m_sizeI = MyGuiManager.GetScreenSizeFromNormalizedSize(size, false).Round();
			m_parentSize = MyGuiManager.GetScreenSizeFromNormalizedSize(m_parent.Size, false).Round();
			m_topLeft = MyGuiManager.GetScreenCoordinateFromNormalizedCoordinate(positionAbsoluteTopLeft, false).Round();
			m_leftRulerTop = positionAbsoluteTopLeft + new Vector2(size.X * 0.5f, size.Y);
			m_leftRulerBottom = m_leftRulerTop;
			m_leftRulerBottom.Y = positionAbsoluteBottomRight.Y - size.Y * 0.5f;
			m_topRulerLeft = positionAbsoluteTopLeft + new Vector2(size.X, size.Y * 0.5f);
			m_topRulerRight = m_topRulerLeft;
			m_topRulerRight.X = positionAbsoluteBottomRight.X - size.X * 0.5f;
		}

		/// <summary>
		/// The same subdivisions value serves rows and columns, which relies on the grid being
		/// square.
		/// </summary>
		public void Draw(int subdivisions, float transitionAlpha)
		{
			ComputeRanges(Size);
			Rectangle topBar = new Rectangle(m_topLeft.X, m_topLeft.Y, m_parentSize.X, m_sizeI.Y);
			Rectangle leftBar = new Rectangle(m_topLeft.X, m_topLeft.Y + m_sizeI.Y, m_sizeI.X, m_parentSize.Y - m_sizeI.Y);
			Vector4 backgroundColor = MyGuiConstants.SCREEN_BACKGROUND_FADE_BLANK_DARK;
			backgroundColor.W *= transitionAlpha;
			MyGuiManager.DrawSprite("Textures\\GUI\\Blank.dds", topBar, (Color)backgroundColor, true);
			MyGuiManager.DrawSprite("Textures\\GUI\\Blank.dds", leftBar, (Color)backgroundColor, true);
			StringBuilder labelText = new StringBuilder("0");
			Vector2 leftStep = (m_leftRulerBottom - m_leftRulerTop) / (float)subdivisions;
			Vector2 topStep = (m_topRulerRight - m_topRulerLeft) / (float)subdivisions;
			// Each label is centred half a step into its slot and then shifted by half a bar.
			Vector2 leftLabelPos = m_leftRulerTop + leftStep / 2f;
			leftLabelPos.Y += Size.Y / 2f;
			Vector2 topLabelPos = m_topRulerLeft + topStep / 2f;
			topLabelPos.X += Size.X / 2f;
			Color textColor = MyGuiConstants.LABEL_TEXT_COLOR;
			textColor = textColor.MultiplyAlpha(transitionAlpha);
			for (int i = 0; i < subdivisions; i++)
			{
				labelText.Clear();
				labelText.Append(i + 1);
				MyFontHelper.DrawString(MyGuiConstants.DEFAULT_FONT, labelText, leftLabelPos, 0.8f, new Color?(textColor), MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER, false);
				labelText.Clear();
				labelText.Append((char)(65 + i));
				MyFontHelper.DrawString(MyGuiConstants.DEFAULT_FONT, labelText, topLabelPos, 0.8f, new Color?(textColor), MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER, false);
				leftLabelPos += leftStep;
				topLabelPos += topStep;
			}
		}
	}
}
