/*
 * Renders one required-component row with an icon, an amount badge over the icon's bottom-left,
 * the component name, where stock is available, and a missing count at the right. The constructor
 * builds and styles the children and sets a fixed 470x50 size in optimal-size units. OnSizeChanged
 * lays them out relative to the row's center. SetData rewrites the texts and toggles visibility
 * from the counts.
 */
using Sandbox.Graphics.GUI;
using Sandbox.Gui.Layouts;
using VRage;
using VRage.Utils;
using VRageMath;

namespace Medieval.GUI.Hud.BlockInfo
{
	public class MyHudControlBlockInfoRequiredComponent : MyGuiControlParent
	{
		private readonly MyGuiControlImage m_componentImage;

		private readonly MyGuiControlLabel m_amountLabel;

		private readonly MyGuiControlLabel m_nameLabel;

		private readonly MyGuiControlLabel m_availableLabel;

		private readonly MyGuiControlLabel m_missingLabel;

		public MyHudControlBlockInfoRequiredComponent()
		{
			base.LayoutStyle = MyGuiControlLayoutStyle.Stack;
			m_componentImage = new MyGuiControlImage();
			m_componentImage.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_CENTER;
			m_componentImage.AspectRatio = 1.33333337f;
			m_componentImage.LayoutStyle = MyGuiControlLayoutStyle.Fill;
			base.Controls.Add(m_componentImage);
			m_amountLabel = new MyGuiControlLabel();
			m_amountLabel.ApplyStyle("BlockInfo_Component_Amount");
			m_amountLabel.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_BOTTOM;
			m_amountLabel.Text = "";
			base.Controls.Add(m_amountLabel);
			m_nameLabel = new MyGuiControlLabel();
			m_nameLabel.ApplyStyle("BlockInfo_Component_LabelThinA");
			m_nameLabel.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP;
			m_nameLabel.Text = "";
			base.Controls.Add(m_nameLabel);
			m_availableLabel = new MyGuiControlLabel();
			m_availableLabel.ApplyStyle("BlockInfo_Component_Available");
			m_availableLabel.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_BOTTOM;
			// The initial text shows both the player and area sources with 0; SetData replaces or
			// hides it.
			m_availableLabel.Text = MyTexts.GetString(MyMedievalTexts.HudBlockInfo_Component_Available) + MyTexts.GetString(MyMedievalTexts.HudBlockInfo_Component_PlayerInventory, 0) + ", " + MyTexts.GetString(MyMedievalTexts.HudBlockInfo_Component_AreaInventory, 0);
			base.Controls.Add(m_availableLabel);
			m_missingLabel = new MyGuiControlLabel();
			m_missingLabel.ApplyStyle("BlockInfo_Component_Label");
			m_missingLabel.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_TOP;
			m_missingLabel.Text = "";
			base.Controls.Add(m_missingLabel);
			// Size is assigned last, after every child field exists, because OnSizeChanged
			// dereferences all of them.
			base.Size = new Vector2(470f, 50f) / MyGuiConstants.GUI_OPTIMAL_SIZE;
		}

		protected override void OnSizeChanged()
		{
			base.OnSizeChanged();
			m_componentImage.Size = new Vector2(0f, base.Size.Y);
			m_componentImage.Position = new Vector2(-0.5f * base.Size.X, 0f);
			// The amount badge shares the image's left edge and sits at the row's bottom,
			// overlaying the icon's corner.
			m_amountLabel.Position = new Vector2(-0.5f * base.Size.X, 0.5f * base.Size.Y);
			float textLeft = -0.5f * base.Size.X + m_componentImage.Size.X + 0.01f;
			m_nameLabel.Position = new Vector2(textLeft, -0.5f * base.Size.Y);
			m_availableLabel.Position = new Vector2(textLeft, 0.5f * base.Size.Y);
			// The missing count is centered 0.04 in from the right edge, at the top of the row.
			m_missingLabel.Position = new Vector2(0.5f * base.Size.X - 0.04f, -0.5f * base.Size.Y);
		}

		public void SetData(string[] icons, string name, int amount, int missing, int playerInventory, int areaInventory)
		{
			// Passing null icons keeps whatever textures the image already had.
			if (icons != null)
			{
				m_componentImage.SetTextures(icons);
			}
			m_amountLabel.Text = amount + "x";
			// An amount of zero or less hides the badge while its text is still set.
			m_amountLabel.Visible = amount > 0;
			m_nameLabel.Text = name ?? "Unknown component";
			// Availability is hidden when nothing is stocked anywhere or nothing is missing. With
			// player 3, area 0 and missing 2, only the player part is appended, without a comma.
			// With both counts above zero, the two parts are joined by ", ".
			if (playerInventory + areaInventory == 0 || missing == 0)
			{
				m_availableLabel.Visible = false;
			}
			else
			{
				m_availableLabel.Visible = true;
				string availableText = MyTexts.GetString(MyMedievalTexts.HudBlockInfo_Component_Available);
				if (playerInventory > 0)
				{
					availableText += MyTexts.GetString(MyMedievalTexts.HudBlockInfo_Component_PlayerInventory, playerInventory);
				}
				if (areaInventory > 0)
				{
					if (playerInventory > 0)
					{
						availableText += ", ";
					}
					availableText += MyTexts.GetString(MyMedievalTexts.HudBlockInfo_Component_AreaInventory, areaInventory);
				}
				m_availableLabel.Text = availableText;
			}
			// The text is always updated, but a count of zero or less is hidden.
			m_missingLabel.Text = missing.ToString();
			m_missingLabel.Visible = missing > 0;
		}
	}
}
