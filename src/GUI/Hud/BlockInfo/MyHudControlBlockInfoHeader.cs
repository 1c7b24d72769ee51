/*
 * Builds a block-info header with a block icon, a structural load caption and rating, a hitpoints
 * line and a build progress bar with 0% and 100% labels. The constructor creates and styles the
 * children, and OnSizeChanged places them around the control's center. DisplayBlock fills them
 * from the grid's data, structural integrity and building components. It remembers the last grid
 * and block, so the bar can be told whether the target changed. DisplayBlueprint reuses the same
 * controls for a blueprint summary and leaves the remembered block alone.
 */
using System;
using Medieval.Definitions.Block;
using Medieval.Entities.Components.Grid;
using Sandbox.Definitions;
using Sandbox.Graphics.GUI;
using Sandbox.Gui.Layouts;
using Sandbox.Gui.Skins;
using VRage;
using VRage.Components.Entity.CubeGrid;
using VRage.Entity.Block;
using VRage.Game.Definitions;
using VRage.Game.Entity;
using VRage.Utils;
using VRageMath;

namespace Medieval.GUI.Hud.BlockInfo
{
	public class MyHudControlBlockInfoHeader : MyGuiControlParent
	{
		private readonly MyGuiControlImage m_blockImage;

		private readonly MyGuiControlLabel m_structuralLoadLabel;

		private readonly MyGuiControlLabel m_structuralLoadValueLabel;

		private readonly MyGuiControlLabel m_hitpointsLabel;

		private readonly MyGuiControlLabel m_zeroLabel;

		private readonly MyGuiControlLabel m_hundredLabel;

		private readonly MyGuiControlProgressBar m_buildProgressBar;

		private MyEntity m_grid;

		private BlockId m_blockId;

		public MyHudControlBlockInfoHeader()
		{
			base.LayoutStyle = MyGuiControlLayoutStyle.Stack;
			MyGuiCompositeTexture barTexture = null;
			// When there is no skin, or the skin lacks the key, barTexture ends up null and the
			// progress bar is built without a texture.
			if (MyGuiSkinManager.Skin != null && !MyGuiSkinManager.Skin.Textures.TryGetValue(MyStringId.GetOrCompute("DecoratedPanel_Button_Normal"), out barTexture))
			{
				barTexture = null;
			}
			m_blockImage = new MyGuiControlImage();
			m_blockImage.AspectRatio = 1.33333337f;
			m_blockImage.LayoutStyle = MyGuiControlLayoutStyle.Fill;
			m_blockImage.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_CENTER;
			base.Controls.Add(m_blockImage);
			m_structuralLoadLabel = new MyGuiControlLabel();
			m_structuralLoadLabel.ApplyStyle("BlockInfo_Label");
			m_structuralLoadLabel.Text = MyTexts.GetString(MyMedievalTexts.HudBlockInfo_StructuralLoad);
			m_structuralLoadLabel.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP;
			base.Controls.Add(m_structuralLoadLabel);
			m_structuralLoadValueLabel = new MyGuiControlLabel();
			m_structuralLoadValueLabel.ApplyStyle("BlockInfo_Label");
			m_structuralLoadValueLabel.Text = MyTexts.GetString(MyMedievalTexts.HudBlockInfo_StructuralLoad_None);
			m_structuralLoadValueLabel.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP;
			base.Controls.Add(m_structuralLoadValueLabel);
			m_hitpointsLabel = new MyGuiControlLabel();
			m_hitpointsLabel.ApplyStyle("BlockInfo_Label");
			// The initial text reads 0 of 1 until DisplayBlock supplies real integrity values.
			m_hitpointsLabel.Text = MyTexts.GetString(MyMedievalTexts.HudBlockInfo_Hitpoints, 0, 1);
			m_hitpointsLabel.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP;
			base.Controls.Add(m_hitpointsLabel);
			m_zeroLabel = new MyGuiControlLabel();
			m_zeroLabel.ApplyStyle("BlockInfo_Label");
			m_zeroLabel.Text = "0%";
			m_zeroLabel.TextScale = 0.7f;
			m_zeroLabel.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_BOTTOM;
			base.Controls.Add(m_zeroLabel);
			m_hundredLabel = new MyGuiControlLabel();
			m_hundredLabel.ApplyStyle("BlockInfo_Label");
			m_hundredLabel.Text = "100%";
			m_hundredLabel.TextScale = 0.7f;
			m_hundredLabel.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_RIGHT_AND_VERTICAL_BOTTOM;
			base.Controls.Add(m_hundredLabel);
			m_buildProgressBar = new MyGuiControlProgressBar(null, null, new Color(0, 0, 0, 125), MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER, barTexture);
			m_buildProgressBar.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_BOTTOM;
			m_buildProgressBar.ColorMask = new Color(Color.SaddleBrown, 0.8f);
			base.Controls.Add(m_buildProgressBar);
		}

		protected override void OnSizeChanged()
		{
			base.OnSizeChanged();
			// Positions are relative to the control's center, so -0.5 * width is its left edge;
			// the image gets zero width and full height here.
			m_blockImage.Size = new Vector2(0f, base.Size.Y);
			m_blockImage.Position = new Vector2(-0.5f * base.Size.X, 0f);
			// For example, with Size.X 0.4 and an image width of 0, the bar is 0.39 wide and the
			// text column starts at -0.19, with 0.01 of padding after the image.
			float barWidth = base.Size.X - m_blockImage.Size.X - 0.01f;
			float contentLeft = -0.5f * base.Size.X + m_blockImage.Size.X + 0.01f;
			m_structuralLoadLabel.Position = new Vector2(contentLeft, -0.5f * base.Size.Y);
			m_structuralLoadValueLabel.Position = m_structuralLoadLabel.Position + new Vector2(m_structuralLoadLabel.Size.X, 0f);
			m_hitpointsLabel.Position = m_structuralLoadLabel.Position + new Vector2(0f, m_structuralLoadLabel.Size.Y);
			m_buildProgressBar.Position = new Vector2(contentLeft, 0.5f * base.Size.Y);
			m_buildProgressBar.Size = new Vector2(barWidth, 25f / MyGuiConstants.GUI_OPTIMAL_SIZE.Y);
			// The bar's origin is at its bottom, so subtracting its height plus 0.005 puts the
			// percent labels just above its top; the 100% label is right-aligned at the control's
			// right edge.
			m_zeroLabel.Position = m_buildProgressBar.Position - new Vector2(0f, m_buildProgressBar.Size.Y + 0.005f);
			m_hundredLabel.Position = new Vector2(0.5f * base.Size.X, m_zeroLabel.Position.Y);
		}

		public void DisplayBlock(MyEntity grid, BlockId blockId)
		{
			// Each early return leaves the previous display and the remembered grid and block
			// unchanged.
			if (grid == null)
			{
				return;
			}
			MyGridDataComponent gridData = grid.Get<MyGridDataComponent>();
			if (gridData == null)
			{
				return;
			}
			MyBlock block = gridData.GetBlock(blockId);
			if (block == null)
			{
				return;
			}
			// This is computed before m_grid and m_blockId are overwritten, so it compares against
			// the previously shown block.
			bool blockChanged = grid != m_grid || blockId.Value != m_blockId.Value;
			m_grid = grid;
			m_blockId = blockId;
			m_blockImage.SetTextures(block.Definition.Icons);
			IStructuralIntegrityComponent integrityComponent = grid.Get<IStructuralIntegrityComponent>();
			if (integrityComponent != null)
			{
				float normalizedLoadForBlock = integrityComponent.GetNormalizedLoadForBlock(blockId);
				// The load bands are: up to 0.33 Light, above that up to 0.66 Heavy, above that up
				// to 1 Critical, and above 1 Exceeded; the last two use the warning style. For
				// example, 0.5 gives Heavy.
				if (normalizedLoadForBlock <= 0.33f)
				{
					m_structuralLoadValueLabel.ApplyStyle("BlockInfo_Label");
					m_structuralLoadValueLabel.Text = MyTexts.GetString(MyMedievalTexts.HudBlockInfo_StructuralLoad_Light);
				}
				else if (normalizedLoadForBlock > 0.33f && normalizedLoadForBlock <= 0.66f)
				{
					m_structuralLoadValueLabel.ApplyStyle("BlockInfo_Label");
					m_structuralLoadValueLabel.Text = MyTexts.GetString(MyMedievalTexts.HudBlockInfo_StructuralLoad_Heavy);
				}
				else if (normalizedLoadForBlock > 0.66f && normalizedLoadForBlock <= 1f)
				{
					m_structuralLoadValueLabel.ApplyStyle("BlockInfo_Label_Warning");
					m_structuralLoadValueLabel.Text = MyTexts.GetString(MyMedievalTexts.HudBlockInfo_StructuralLoad_Critical);
				}
				else if (normalizedLoadForBlock > 1f)
				{
					m_structuralLoadValueLabel.ApplyStyle("BlockInfo_Label_Warning");
					m_structuralLoadValueLabel.Text = MyTexts.GetString(MyMedievalTexts.HudBlockInfo_StructuralLoad_Exceeded);
				}
				m_structuralLoadLabel.Visible = true;
				m_structuralLoadValueLabel.Visible = true;
			}
			else
			{
				m_structuralLoadLabel.Visible = false;
				m_structuralLoadValueLabel.Visible = false;
			}
			MyGridBuildingComponent buildingComponent = grid.Get<MyGridBuildingComponent>();
			if (buildingComponent != null)
			{
				MyBlockStructuralState blockState = buildingComponent.GetBlockState(blockId);
				if (blockState != null)
				{
					m_hitpointsLabel.Text = MyTexts.GetString(MyMedievalTexts.HudBlockInfo_Hitpoints, blockState.ActualIntegrity, blockState.MaxIntegrity);
					// Progress is the smaller of build and actual integrity over the maximum. For
					// example, build 80, actual 50 and max 100 give 0.5.
					float buildProgress = (float)Math.Min(blockState.BuildIntegrity, blockState.ActualIntegrity) / (float)blockState.MaxIntegrity;
					m_buildProgressBar.SetValue(buildProgress, blockChanged);
					// Returning here skips the definition fallback below.
					return;
				}
				// With no per-block state, only the definition's maximum is shown and the bar is
				// set full. If the definition is not buildable, the hitpoints text and bar keep
				// their old values.
				MyBuildableBlockDefinition buildableDefinition = block.Definition as MyBuildableBlockDefinition;
				if (buildableDefinition != null)
				{
					m_hitpointsLabel.Text = MyTexts.GetString(MyMedievalTexts.HudBlockInfo_Hitpoints_OnlyMax, buildableDefinition.MaxIntegrity);
					m_buildProgressBar.SetValue(1f, blockChanged);
				}
			}
		}

		public void DisplayBlueprint(int finishedBlocks, int totalBlocks, float totalProgress)
		{
			// This path sets Value directly rather than calling SetValue, and it does not update
			// m_grid or m_blockId.
			m_blockImage.SetTexture("Textures/Banners/Symbols/Castle.png");
			m_structuralLoadLabel.Visible = false;
			m_structuralLoadValueLabel.Visible = false;
			m_hitpointsLabel.Text = $"Progress: {finishedBlocks} / {totalBlocks}";
			m_buildProgressBar.Value = totalProgress;
		}
	}
}
