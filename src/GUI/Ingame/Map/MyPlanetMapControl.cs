/*
 * Shows one planet face as a clickable grid at two zoom levels. The kingdom grid holds regions and
 * the region grid holds areas, and each is an MyMapGridView whose cells hold packed area ids.
 * SetKingdomView, SetRegionView and SetAreaView choose the level and face and refill the current
 * view. On each call, HandleInput turns the cursor into a cell and raises the click, double-click,
 * enter, leave and right-click events. Draw paints the ruler, then the current view's render
 * layers clipped to the map, then the ownership tooltip. All map geometry starts past the ruler
 * strip and padding, whose sum is MapOffset.
 */
using System;
using System.Text;
using Medieval.Entities.Components.Planet;
using Medieval.GameSystems;
using ObjectBuilders.Definitions.GUI.Map;
using Sandbox;
using Sandbox.Engine.Platform.VideoMode;
using Sandbox.Game.Entities;
using Sandbox.Game.Entities.Planet;
using Sandbox.Game.Localization;
using Sandbox.Game.World;
using Sandbox.Graphics;
using Sandbox.Graphics.GUI;
using Sandbox.Gui.Styles;
using Sandbox.Gui.Utility;
using VRage;
using VRage.Game.Definitions;
using VRage.Game.Entity;
using VRage.GameServices;
using VRage.Logging;
using VRage.Profiler;
using VRage.Utils;
using VRageMath;
using VRageRender;

namespace Medieval.GUI.Ingame.Map
{
	public class MyPlanetMapControl : MyGuiControlBase
	{
		private const int DOUBLE_CLICK_DELAY = 250;

		public readonly MyMapGridView KingdomView;

		public readonly MyMapGridView RegionView;

		/// <summary>
		/// Normalized thickness of the ruler bars: X is the width of the left bar and Y is the
		/// height of the top bar.
		/// </summary>
		private readonly Vector2 m_rulerSize = new Vector2(0.015f, 0.02f);

		private readonly float m_padding = 0.005f;

		private MyTooltip m_tooltip;

		private string m_ownershipTooltip = string.Empty;

		/// <summary>
		/// Draw clears this flag before it draws the layers and checks it afterwards. The tooltip
		/// therefore shows only if SetOwnershipTooltip is called during that same Draw, between the
		/// reset and the check.
		/// </summary>
		private bool m_ownershipTooltipSet;

		private MyPlanetMapZoomLevel m_zoomLevel;

		private MyPlanetMapRuler m_ruler;

		private int m_lastMouseClickTime;

		private MyPlanetAreasComponent m_areasProvider;

		private MyPlanet m_planet;

		private MyPlanetAreaOwnershipComponent m_planetAreaOwnershipComponent;

		private Vector2I? m_selectedCell;

		private Vector2I? m_hoveredCell;

		private Vector2I? m_lastHoveredCell;

		private Base6Directions.Direction m_currentFace;

		/// <summary>
		/// MapSize is the control size minus MapOffset, which is (0.02, 0.025). For example, a Size
		/// of (0.5, 0.5) gives a MapSize of (0.48, 0.475), and setting MapSize grows the control by
		/// that same offset.
		/// </summary>
		public Vector2 MapSize
		{
			get
			{
				return base.Size - MapOffset;
			}
			set
			{
				base.Size = value + MapOffset;
			}
		}

		public Vector2 MapOffset => new Vector2(m_rulerSize.X, m_rulerSize.Y) + new Vector2(m_padding, m_padding);

		/// <summary>
		/// The MyTooltip is rebuilt only when the text changes. Null, empty or whitespace text
		/// clears it.
		/// </summary>
		public void SetOwnershipTooltip(string tooltip)
		{
			m_ownershipTooltipSet = true;
			if (!(tooltip == m_ownershipTooltip))
			{
				m_ownershipTooltip = tooltip;
				m_tooltip = (string.IsNullOrWhiteSpace(m_ownershipTooltip) ? null : new MyTooltip(m_ownershipTooltip, (MyFontStyle)null));
			}
		}

		/// <summary>
		/// Every zoom level other than Kingdom maps to RegionView.
		/// </summary>
		public MyMapGridView CurrentView
		{
			get
			{
				switch (m_zoomLevel)
				{
				case MyPlanetMapZoomLevel.Kingdom:
					return KingdomView;
				default:
					return RegionView;
				}
			}
		}

		public Vector2I? SelectedCell => m_selectedCell;

		public Vector2I? HoveredCell => m_hoveredCell;

		public MyPlanet Planet => m_planet;

		internal Base6Directions.Direction CurrentFace => m_currentFace;

		internal MyPlanetAreasComponent PlanetAreaComponent => m_areasProvider;

		internal MyPlanetAreaOwnershipComponent PlanetAreaOwnershipComponent => m_planetAreaOwnershipComponent;

		internal MyPlanetMapZoomLevel CurrentZoomLevel => m_zoomLevel;

		public MyPlanetMapDefinition Definition { get; private set; }

		public event Action<Vector2I> CellClick;

		public event Action<Vector2I> CellDoubleClick;

		public event Action<Vector2I> CellEnter;

		public event Action<Vector2I> CellLeft;

		public event Action RightClick;

		/// <summary>
		/// The planet must carry a MyPlanetAreasComponent, because the two view sizes read it at
		/// once: RegionCount cells per side for the kingdom grid and AreasPerRegionCount cells per
		/// side for the region grid. No cell ids are written here; a Set*View call fills them.
		/// </summary>
		public MyPlanetMapControl(MyPlanetMapDefinition definition, MyPlanet planet, Vector2? position = default(Vector2?), Vector2? size = default(Vector2?), string toolTip = null)
			: base(position, size, null, toolTip)
		{
			m_planet = planet;
			m_areasProvider = planet.Components.Get<MyPlanetAreasComponent>();
			m_planetAreaOwnershipComponent = planet.Components.Get<MyPlanetAreaOwnershipComponent>();
			Definition = definition;
			KingdomView = new MyMapGridView(new Vector2I(RegionsInKingdom()))
			{
				Zoom = MyPlanetMapZoomLevel.Kingdom
			};
			RegionView = new MyMapGridView(new Vector2I(AreasInRegion()))
			{
				Zoom = MyPlanetMapZoomLevel.Region
			};
			m_ruler = new MyPlanetMapRuler(this);
			KingdomView.Init(this, definition.KingdomView);
			RegionView.Init(this, definition.RegionView);
			SquareSize();
			m_ruler.Size = m_rulerSize;
		}

		/// <summary>
		/// Keeps the map square in pixels after every resize.
		/// </summary>
		protected override void OnSizeChanged()
		{
			base.OnSizeChanged();
			SquareSize();
		}

		/// <summary>
		/// Click handling uses the hovered cell found on the previous call, because the hover is
		/// recomputed only after the base input. A double click is any press within 250 ms of the
		/// previous press, even on another cell. The timestamp is updated on every press, so three
		/// quick presses raise one click and then two double clicks.
		/// </summary>
		public override MyGuiControlBase HandleInput()
		{
			if (m_mouseButtonPressed && !m_mouseButtonPressedPrev && m_hoveredCell.HasValue)
			{
				m_selectedCell = m_hoveredCell;
				CurrentView.SelectedCell = m_selectedCell.Value;
				if (MySandboxGame.TotalTimeInMilliseconds - m_lastMouseClickTime < 250)
				{
					OnCellDoubleClick(m_selectedCell.Value);
				}
				else
				{
					OnCellClick(m_selectedCell.Value);
				}
				m_lastMouseClickTime = MySandboxGame.TotalTimeInMilliseconds;
			}
			if (m_rightMouseButtonPressed && !m_rightMouseButtonPressedPrev)
			{
				OnRightButtonClick();
			}
			MyGuiControlBase result = base.HandleInput();
			// Holds the previous call's hover so a change of cell can be detected.
			m_lastHoveredCell = m_hoveredCell;
			Vector2 mouseCursorPosition = MyGuiManager.MouseCursorPosition;
			Vector2I size = CurrentView.Size;
			Vector2 mapTopLeft = MapOffset + GetPositionAbsoluteTopLeft();
			Vector2 cursorOffset = mouseCursorPosition - mapTopLeft;
			// When the cursor is outside the map, the leave event fires and the hover is cleared.
			// The next in-map frame then counts as a fresh enter.
			if (cursorOffset.X < 0f || cursorOffset.Y < 0f || cursorOffset.X >= MapSize.X || cursorOffset.Y >= MapSize.Y)
			{
				if (m_hoveredCell.HasValue)
				{
					OnCellLeft(m_hoveredCell.Value);
				}
				m_hoveredCell = null;
				return result;
			}
			float cellWidth = MapSize.X / (float)size.X;
			float cellHeight = MapSize.Y / (float)size.Y;
			// For example, a MapSize.X of 0.4 across 8 cells gives cells 0.05 wide, so a cursor
			// offset of 0.12 falls in column 2.
			int cellX = (int)(cursorOffset.X / cellWidth);
			int cellY = (int)(cursorOffset.Y / cellHeight);
			bool hadHoveredCell = m_lastHoveredCell.HasValue;
			bool hoveredCellChanged = hadHoveredCell && (cellX != m_lastHoveredCell.Value.X || cellY != m_lastHoveredCell.Value.Y);
			// Enter fires only on arrival or on a change of cell, and the old cell always gets its
			// leave event first.
			if (!hadHoveredCell || hoveredCellChanged)
			{
				if (hadHoveredCell)
				{
					OnCellLeft(m_lastHoveredCell.Value);
				}
				m_hoveredCell = new Vector2I(cellX, cellY);
				OnCellEnter(m_hoveredCell.Value);
			}
			return result;
		}

		internal virtual void OnCellDoubleClick(Vector2I selectedCell)
		{
			if (this.CellDoubleClick != null)
			{
				this.CellDoubleClick(selectedCell);
			}
		}

		internal virtual void OnCellClick(Vector2I selectedCell)
		{
			if (this.CellClick != null)
			{
				this.CellClick(selectedCell);
			}
		}

		/// <summary>
		/// A right click always returns to the kingdom view of the current face before RightClick
		/// is raised.
		/// </summary>
		internal virtual void OnRightButtonClick()
		{
			SetKingdomView(m_currentFace);
			if (this.RightClick != null)
			{
				this.RightClick();
			}
		}

		internal virtual void OnCellEnter(Vector2I enteredCell)
		{
			if (this.CellEnter != null)
			{
				this.CellEnter(enteredCell);
			}
		}

		internal virtual void OnCellLeft(Vector2I leftCell)
		{
			if (this.CellLeft != null)
			{
				this.CellLeft(leftCell);
			}
		}

		/// <summary>
		/// Converts MapSize to pixels, shrinks the longer side to match the shorter one and
		/// converts back. For example, 800x600 pixels becomes 600x600.
		/// </summary>
		private void SquareSize()
		{
			Vector2 screenSizeFromNormalizedSize = MyGuiManager.GetScreenSizeFromNormalizedSize(MapSize, false);
			if (screenSizeFromNormalizedSize.X > screenSizeFromNormalizedSize.Y)
			{
				screenSizeFromNormalizedSize.X = screenSizeFromNormalizedSize.Y;
				MapSize = MyGuiManager.GetNormalizedSizeFromScreenSize(screenSizeFromNormalizedSize);
			}
			else if (screenSizeFromNormalizedSize.Y > screenSizeFromNormalizedSize.X)
			{
				screenSizeFromNormalizedSize.Y = screenSizeFromNormalizedSize.X;
				MapSize = MyGuiManager.GetNormalizedSizeFromScreenSize(screenSizeFromNormalizedSize);
			}
		}

		/// <summary>
		/// Restores the selection from KingdomView.SelectedCell, which is the region last entered.
		/// Cells get PackAreaId(x, y, face) with no offset.
		/// </summary>
		public void SetKingdomView(Base6Directions.Direction face)
		{
			m_zoomLevel = MyPlanetMapZoomLevel.Kingdom;
			m_currentFace = face;
			m_selectedCell = KingdomView.SelectedCell;
			SetViewData((byte)face, Vector2I.Zero);
		}

		/// <summary>
		/// The selection is cleared. The region is kept in KingdomView.SelectedCell for the
		/// description and for returning to the kingdom view. With 4 areas per region, mapCell
		/// (2,1) fills the grid with areas x 8..11 and y 4..7.
		/// </summary>
		public void SetRegionView(Base6Directions.Direction face, Vector2I mapCell)
		{
			m_zoomLevel = MyPlanetMapZoomLevel.Region;
			m_currentFace = face;
			m_selectedCell = null;
			KingdomView.SelectedCell = mapCell;
			SetViewData((byte)face, mapCell * AreasInRegion());
		}

		/// <summary>
		/// Integer division finds the region. For example, area (9,5) with 4 areas per region lies
		/// in region (2,1). After SetRegionView the current view is RegionView, so the lookup
		/// searches the region grid.
		/// </summary>
		public void SetAreaView(long areaId, bool select = true)
		{
			MyPlanetAreasComponent.UnpackAreaId(areaId, out int face, out int areaX, out int areaY);
			Vector2I mapCell = new Vector2I(areaX, areaY) / AreasInRegion();
			SetRegionView((Base6Directions.Direction)face, mapCell);
			if (select && CurrentView.TryGetCellIdPosition(areaId, out var pos))
			{
				RegionView.SelectedCell = pos;
				m_selectedCell = RegionView.SelectedCell;
			}
		}

		/// <summary>
		/// Writes into CurrentView, which follows m_zoomLevel, so callers must set the zoom level
		/// first.
		/// </summary>
		private void SetViewData(int face, Vector2I offset)
		{
			CurrentView.ResetData();
			for (int i = 0; i < CurrentView.Size.Y; i++)
			{
				for (int j = 0; j < CurrentView.Size.X; j++)
				{
					CurrentView[j, i] = MyPlanetAreasComponent.PackAreaId(j + offset.X, i + offset.Y, face);
				}
			}
		}

		/// <summary>
		/// Columns are shown as letters, with 0 as A, and rows are 1-based. At kingdom level with
		/// no selection only the kingdom name is returned. At region level all three parts are
		/// always returned, with the area taken from RegionView.SelectedCell.
		/// </summary>
		public string GetCurrentViewDescription()
		{
			string kingdomFormat = MyTexts.GetString(MyMedievalTexts.MapWindow_Header_KingdomDescription);
			string regionFormat = MyTexts.GetString(MyMedievalTexts.MapWindow_Header_RegionDescription);
			string areaFormat = MyTexts.GetString(MyMedievalTexts.MapWindow_Header_AreaDescription);
			string kingdomText = string.Format(kingdomFormat, MyTexts.GetString(MyPlanetAreasComponent.KingdomNames[(uint)m_currentFace]));
			if (!m_selectedCell.HasValue && m_zoomLevel != MyPlanetMapZoomLevel.Region)
			{
				return kingdomText;
			}
			string columnText = IntToString(KingdomView.SelectedCell.X);
			string regionText = string.Format(regionFormat, columnText, KingdomView.SelectedCell.Y + 1);
			if (m_zoomLevel == MyPlanetMapZoomLevel.Kingdom)
			{
				return $"{kingdomText} / {regionText}";
			}
			columnText = IntToString(RegionView.SelectedCell.X);
			string areaText = string.Format(areaFormat, columnText, RegionView.SelectedCell.Y + 1);
			return $"{kingdomText} / {regionText} / {areaText}";
		}

		/// <summary>
		/// Only the current view's layers are notified.
		/// </summary>
		public override void OnRemoving(bool cleanUp = true)
		{
			base.OnRemoving(cleanUp);
			foreach (IMyMapRenderLayer renderLayer in CurrentView.RenderLayers)
			{
				renderLayer.OnRemoving();
			}
		}

		/// <summary>
		/// Integer division spreads the leftover pixels, so neighbouring cells share edges and the
		/// cells together cover the map exactly. For example, with 399 pixels and 8 cells, cell 0
		/// spans 0 to 49 (width 49) and cell 1 spans 49 to 99 (width 50).
		/// </summary>
		public Rectangle GetCellRectangle(Vector2I cellPos)
		{
			Vector2I size = CurrentView.Size;
			if (cellPos.X >= size.X || cellPos.Y >= size.Y || cellPos.X < 0 || cellPos.Y < 0)
			{
				throw new IndexOutOfRangeException("Cell position is out of bounds of the map.");
			}
			Vector2I topLeft = MyGuiManager.GetScreenCoordinateFromNormalizedCoordinate(GetPositionAbsoluteTopLeft() + MapOffset, false).Round();
			Vector2I mapScreenSize = MyGuiManager.GetScreenSizeFromNormalizedSize(MapSize, false).Round() - 1;
			Rectangle result = default(Rectangle);
			int cellLeft = topLeft.X + cellPos.X * mapScreenSize.X / size.X;
			int cellTop = topLeft.Y + cellPos.Y * mapScreenSize.Y / size.Y;
			result.Width = topLeft.X + (cellPos.X + 1) * mapScreenSize.X / size.X - cellLeft;
			result.Height = topLeft.Y + (cellPos.Y + 1) * mapScreenSize.Y / size.Y - cellTop;
			result.X = cellLeft;
			result.Y = cellTop;
			return result;
		}

		/// <summary>
		/// Logs an out-of-range cell instead of throwing and goes on computing. Each cell is inset
		/// by one pixel at its left and top to leave the grid line, so cell 1 from the example
		/// above gets X 50 and width 49.
		/// </summary>
		public Rectangle GetCellRectangleWithoutGrid(Vector2I cellPos)
		{
			Vector2I size = CurrentView.Size;
			if (cellPos.X >= size.X || cellPos.Y >= size.Y || cellPos.X < 0 || cellPos.Y < 0)
			{
				MySandboxGame.Log.Error("Cell position {0} is out of bounds of the map. Current map size: {1}", new object[2] { cellPos, size });
			}
			Vector2I topLeft = MyGuiManager.GetScreenCoordinateFromNormalizedCoordinate(GetPositionAbsoluteTopLeft() + MapOffset, false).Round();
			Vector2I mapScreenSize = MyGuiManager.GetScreenSizeFromNormalizedSize(MapSize, false).Round() - 1;
			Rectangle result = default(Rectangle);
			int cellLeft = topLeft.X + cellPos.X * mapScreenSize.X / size.X;
			int cellTop = topLeft.Y + cellPos.Y * mapScreenSize.Y / size.Y;
			result.Width = topLeft.X + (cellPos.X + 1) * mapScreenSize.X / size.X - cellLeft - 1;
			result.Height = topLeft.Y + (cellPos.Y + 1) * mapScreenSize.Y / size.Y - cellTop - 1;
			result.X = cellLeft + 1;
			result.Y = cellTop + 1;
			return result;
		}

		/// <summary>
		/// The point relative to the planet centre is projected onto cube-face coordinates in [-1,
		/// 1] and remapped to [0, 1]. The face that the projection returns is discarded.
		/// </summary>
		public Vector2 GetMapPosition(Vector3D worldPos)
		{
			Vector2 mapTopLeft = GetPositionAbsoluteTopLeft() + MapOffset;
			Vector3D localPos = worldPos - Planet.GetPosition();
			Vector2D cubePos = default(Vector2D);
			MyEnvironmentCubemapHelper.ProjectToCube(ref localPos, out var _, out cubePos);
			Vector2 normalizedPos = ((Vector2)cubePos + new Vector2(1f, 1f)) * 0.5f;
			if (CurrentZoomLevel == MyPlanetMapZoomLevel.Region)
			{
				// Scales to region units and keeps only the fraction, giving the position inside
				// its region. For example, 0.6 with AreaCount 16 and 4 areas per region gives 2.4,
				// so 0.4.
				normalizedPos *= (float)PlanetAreaComponent.AreaCount / (float)PlanetAreaComponent.AreasPerRegionCount;
				Vector2I regionCell = (Vector2I)normalizedPos;
				normalizedPos -= (Vector2)regionCell;
			}
			return mapTopLeft + normalizedPos * MapSize;
		}

		private string IntToString(int number)
		{
			// 0 gives "A" and 25 gives "Z"; larger numbers give characters that follow "Z".
			return ((char)(65 + number)).ToString();
		}

		public override void Draw(float transitionAlpha, float backgroundTransitionAlpha)
		{
			base.Draw(transitionAlpha, backgroundTransitionAlpha);
			m_ownershipTooltipSet = false;
			m_ruler.Draw(CurrentView.Size.Y, transitionAlpha);
			// The ruler is always drawn. Without a local character or a
			// MyPlanetReachabilityComponent, the layers and the tooltip are skipped.
			if (MySession.Static.LocalCharacter == null || Planet.Components.Get<MyPlanetReachabilityComponent>() == null)
			{
				return;
			}
			RectangleF mapRectangle = new RectangleF(GetPositionAbsoluteTopLeft() + MapOffset, MapSize);
			using (MyGuiManager.UsingScissorRectangle(ref mapRectangle))
			{
				foreach (IMyMapRenderLayer renderLayer in CurrentView.RenderLayers)
				{
					// The profiler block wraps every layer, including hidden ones.
					ProfilerShort.Begin(renderLayer.GetType().Name);
					if (renderLayer.Visible)
					{
						renderLayer.Draw(transitionAlpha);
					}
					ProfilerShort.End();
				}
			}
			if (m_ownershipTooltipSet && m_tooltip != null)
			{
				m_tooltip.Draw(MyGuiManager.MouseCursorPosition);
			}
		}

		private int AreasInRegion()
		{
			return m_areasProvider.AreasPerRegionCount;
		}

		private int RegionsInKingdom()
		{
			return m_areasProvider.RegionCount;
		}
	}
}
