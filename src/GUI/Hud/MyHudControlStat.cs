/*
 * Draws a horizontal HUD bar for one character stat, with an optional gain segment, notches, max
 * and critical markers, a round icon and a row of five trend arrows. Init copies the stat lookup,
 * subscribes UpdateBar to every tracked stat's OnValueChanged, builds the child controls and lays
 * the bar out once. UpdateBar sizes the bar and its layers in pixels, OnSizeChanged positions the
 * fixed parts relative to the control's centre, and each Draw refreshes the arrows from a moving
 * average of per-draw changes. Unregister detaches the handlers that Init attached.
 */
using System;
using System.Collections.Generic;
using Medieval.Definitions.GUI.Hud;
using Sandbox.Game.Entities.Entity.Stats;
using Sandbox.Graphics;
using Sandbox.Graphics.GUI;
using Sandbox.Gui.Skins;
using VRage.Utils;
using VRageMath;

namespace Medieval.GUI.Hud
{
	internal class MyHudControlStat : MyGuiControlParent
	{
		/// <summary>
		/// Read-only view of the stats keyed by stat id; the keys must include the main stat id and
		/// its clamped id, plus the gain ids when the definition has a gain stat.
		/// </summary>
		public IReadOnlyDictionary<MyStringHash, MyEntityStat> TrackedStats => m_trackedStats;

		public MyHudStatDefinition Definition { get; private set; }

		/// <summary>
		/// Replaced by a copy in Init, so later edits to the caller's dictionary do not reach this
		/// control.
		/// </summary>
		private Dictionary<MyStringHash, MyEntityStat> m_trackedStats = new Dictionary<MyStringHash, MyEntityStat>(MyStringHash.Comparer);

		private List<MyGuiControlImage> m_notches = new List<MyGuiControlImage>();

		private MyGuiControlParent m_barParent;

		private MyGuiControlPanel m_barBackground;

		private MyGuiCompositeTexture m_outline;

		private MyGuiControlImage m_barShadow;

		private MyGuiControlImage m_barForeground;

		private MyGuiControlImage m_gainLayer;

		/// <summary>
		/// Drawn over the shadow at the same position and size, with its spacing recomputed in
		/// UpdateBar.
		/// </summary>
		private MyNotchBar m_notchBar;

		private MyGuiControlImage m_mainPart;

		private MyGuiControlImage m_iconBackground;

		private MyGuiControlImage m_statIcon;

		private MyGuiControlImage m_iconOverlay;

		private MyGuiControlImage m_maxIndicator;

		private MyGuiControlImage m_criticalIndicator;

		/// <summary>
		/// Five trend arrows, laid out left to right by UpdateArrows.
		/// </summary>
		private MyGuiControlPanel[] m_effectArrow = new MyGuiControlPanel[5];

		/// <summary>
		/// Length of the shared delta history, counted in Draw calls since one sample is added per
		/// Draw.
		/// </summary>
		private const int TRACKED_FRAMES = 60;

		/// <summary>
		/// Static, so every control showing the same stat id shares one history and one last value,
		/// and each of those controls adds a sample on its own Draw.
		/// </summary>
		private static Dictionary<MyStringHash, List<float>> m_trackedDeltas = new Dictionary<MyStringHash, List<float>>();

		private static Dictionary<MyStringHash, float> m_lastValue = new Dictionary<MyStringHash, float>();

		private static MyGuiCompositeTexture m_arrowUp = new MyGuiCompositeTexture("Textures\\HUD\\StatsAndEffects\\StatBars\\Bar_MainMetalPart_Arrow_Right.png");

		private static MyGuiCompositeTexture m_arrowUpActive = new MyGuiCompositeTexture("Textures\\HUD\\StatsAndEffects\\StatBars\\Bar_MainMetalPart_Arrow_Right_Highlight.png");

		private static MyGuiCompositeTexture m_arrowDown = new MyGuiCompositeTexture("Textures\\HUD\\StatsAndEffects\\StatBars\\Bar_MainMetalPart_Arrow_Left.png");

		private static MyGuiCompositeTexture m_arrowDownActive = new MyGuiCompositeTexture("Textures\\HUD\\StatsAndEffects\\StatBars\\Bar_MainMetalPart_Arrow_Left_Highlight.png");

		/// <summary>
		/// Must run before the control is drawn or resized meaningfully, since UpdateBar, Draw and
		/// UpdateArrows dereference the children and Definition without checks.
		/// </summary>
		public void Init(MyHudStatDefinition definition, Dictionary<MyStringHash, MyEntityStat> trackedStats, string barStyle = "StatBar_1")
		{
			Definition = definition;
			m_trackedStats = new Dictionary<MyStringHash, MyEntityStat>(trackedStats, MyStringHash.Comparer);
			if (m_trackedStats == null)
			{
				return;
			}
			foreach (KeyValuePair<MyStringHash, MyEntityStat> trackedStat in m_trackedStats)
			{
				// UpdateBar ignores which stat changed and recomputes everything, so any tracked
				// stat, main or gain, triggers a full relayout.
				trackedStat.Value.OnValueChanged += UpdateBar;
			}
			MyGuiCompositeTexture panelTexture = null;
			MyGuiCompositeTexture barTexture = null;
			// Textures that the skin lacks stay null; UpdateBar reads the cap and corner sizes of
			// the panel texture, so the SimplePanel entry is needed there.
			if (MyGuiSkinManager.Skin != null)
			{
				MyGuiSkinManager.Skin.Textures.TryGetValue(MyStringId.GetOrCompute("SimplePanel"), out panelTexture);
				MyGuiSkinManager.Skin.Textures.TryGetValue(MyStringId.GetOrCompute(barStyle), out barTexture);
				MyGuiSkinManager.Skin.Textures.TryGetValue(MyStringId.GetOrCompute("OutlineShadow"), out m_outline);
			}
			// Placeholder 12x12 pixel size; the real width is set by UpdateBar.
			Vector2 initialSize = new Vector2(12f, 12f) / MyGuiConstants.GUI_OPTIMAL_SIZE;
			m_barBackground = new MyGuiControlPanel(Vector2.Zero, initialSize, null, null, null, MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP);
			m_barBackground.BackgroundTexture = panelTexture;
			Controls.Add(m_barBackground);
			m_barShadow = new MyGuiControlImage();
			m_barShadow.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP;
			m_barShadow.SetTexture("Textures/HUD/StatsAndEffects/StatBars/Bar_InnerShadow.png");
			Controls.Add(m_barShadow);
			m_barForeground = new MyGuiControlImage();
			m_barForeground.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP;
			m_barForeground.ColorMask = Definition.MainStat.ForegroundColor;
			m_barForeground.SetTextures(new string[2] { "Textures/HUD/StatsAndEffects/StatBars/Bar_Shadow_Multiply.png", "Textures/HUD/StatsAndEffects/StatBars/Bar_Shadow_Normal.png" });
			m_barForeground.BackgroundTexture = barTexture;
			Controls.Add(m_barForeground);
			m_gainLayer = new MyGuiControlImage();
			// Right-aligned origin: UpdateBar places this layer at the bar's inner right edge, so
			// its width grows leftward from there.
			m_gainLayer.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_RIGHT_AND_VERTICAL_TOP;
			m_gainLayer.ColorMask = Color.White;
			m_gainLayer.SetTextures(new string[2] { "Textures/HUD/StatsAndEffects/StatBars/Bar_Shadow_Multiply.png", "Textures/HUD/StatsAndEffects/StatBars/Bar_Shadow_Normal.png" });
			m_gainLayer.BackgroundTexture = barTexture;
			Controls.Add(m_gainLayer);
			m_notchBar = new MyNotchBar();
			m_notchBar.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP;
			Controls.Add(m_notchBar);
			m_mainPart = new MyGuiControlImage();
			m_mainPart.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_CENTER;
			m_mainPart.SizePx = new Vector2I(87, 35);
			m_mainPart.SetTexture("Textures/HUD/StatsAndEffects/StatBars/Bar_MainMetalPart.png");
			Controls.Add(m_mainPart);
			m_iconBackground = new MyGuiControlImage();
			m_iconBackground.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER;
			m_iconBackground.SizePx = new Vector2I(29, 29);
			m_iconBackground.SetTexture("Textures/HUD/StatsAndEffects/StatBars/Bar_MainMetalPart_Sphere.png");
			m_iconBackground.ColorMask = Definition.MainStat.BackgroundColor;
			Controls.Add(m_iconBackground);
			m_statIcon = new MyGuiControlImage();
			m_statIcon.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER;
			m_statIcon.SizePx = new Vector2I(19, 19);
			m_statIcon.SetTextures(Definition.Icons);
			Controls.Add(m_statIcon);
			m_iconOverlay = new MyGuiControlImage();
			m_iconOverlay.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER;
			m_iconOverlay.SizePx = new Vector2I(29, 29);
			m_iconOverlay.SetTexture("Textures/HUD/StatsAndEffects/StatBars/Bar_MainMetalPart_Sphere_Specular.png");
			m_iconOverlay.Alpha = 0.7f;
			Controls.Add(m_iconOverlay);
			for (int i = 0; i < m_effectArrow.Length; i++)
			{
				m_effectArrow[i] = new MyGuiControlPanel(Vector2.Zero, null, null, null, null, MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER);
				m_effectArrow[i].SizePx = new Vector2I(8, 9);
				Controls.Add(m_effectArrow[i]);
			}
			m_maxIndicator = new MyGuiControlImage();
			m_maxIndicator.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER;
			m_maxIndicator.SizePx = new Vector2I(9, 29);
			m_maxIndicator.SetTexture("Textures/HUD/StatsAndEffects/StatBars/Bar_Slider.png");
			Controls.Add(m_maxIndicator);
			m_criticalIndicator = new MyGuiControlImage();
			m_criticalIndicator.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_RIGHT_AND_VERTICAL_BOTTOM;
			m_criticalIndicator.SizePx = new Vector2I(2, 14);
			m_criticalIndicator.Alpha = 0.6f;
			m_criticalIndicator.SetTexture("Textures/HUD/StatsAndEffects/StatBars/Bar_Critical_Indicator.png");
			Controls.Add(m_criticalIndicator);
			// The marker is shown only when the definition gives an absolute critical value or a
			// ratio of the main stat's max.
			m_criticalIndicator.Visible = Definition.MainStat.CriticalRatio.HasValue || Definition.MainStat.CriticalValue.HasValue;
			MyEntityStat mainStat = m_trackedStats[Definition.MainStat.StatId];
			// Initial layout; old and new values are passed only to match the handler signature.
			UpdateBar(mainStat, mainStat.Current, mainStat.Current);
		}

		public void Unregister()
		{
			foreach (KeyValuePair<MyStringHash, MyEntityStat> trackedStat in m_trackedStats)
			{
				trackedStat.Value.OnValueChanged -= UpdateBar;
			}
			m_trackedStats.Clear();
		}

		/// <summary>
		/// Scale is pixels per stat unit: a value v becomes v * Scale pixels, stored as v * Scale /
		/// GUI_OPTIMAL_SIZE.X normalized units.
		/// </summary>
		private void UpdateBar(MyEntityStat stat, float oldValue, float newValue)
		{
			MyEntityStat mainStat = m_trackedStats[Definition.MainStat.StatId];
			MyEntityStat clampedMainStat = m_trackedStats[Definition.MainStat.ClampedStatId];
			// Capacity covers current values above the clamped max so the fill never overruns the
			// bar.
			float barCapacity = MathHelper.Max((float)clampedMainStat.Max, mainStat.Current);
			float totalCapacity = barCapacity;
			bool widthFollowsCapacity = true;
			// With notches that switch to relative mode, a capacity above RelativeAtValue caps the
			// bar length at that value and the fill covers the whole bar, so extra capacity is
			// shown only by denser notches.
			if (Definition.Notches != null && Definition.Notches.RelativeAtValue.HasValue && barCapacity > Definition.Notches.RelativeAtValue.Value)
			{
				barCapacity = Definition.Notches.RelativeAtValue.Value;
				widthFollowsCapacity = false;
			}
			float barWidth = barCapacity * Definition.Scale / MyGuiConstants.GUI_OPTIMAL_SIZE.X;
			float foregroundWidth = mainStat.Current * Definition.Scale / MyGuiConstants.GUI_OPTIMAL_SIZE.X;
			if (!widthFollowsCapacity)
			{
				foregroundWidth = barWidth;
			}
			float gainWidth = 0f;
			if (Definition.GainStat != null)
			{
				MyEntityStat gainStat = m_trackedStats[Definition.GainStat.StatId];
				MyEntityStat clampedGainStat = m_trackedStats[Definition.GainStat.ClampedStatId];
				// totalCapacity includes the gain stat's max and is used only for the notch
				// spacing in relative mode.
				totalCapacity += (float)gainStat.Max;
				float current = gainStat.Current;
				// Gain is trimmed so main max plus gain never exceeds the clamped gain max, then
				// reduced by any main overflow above its own max, never below zero. Example: main
				// max 100, current 110, gain 30, clamped gain max 120 gives 130 > 120, so gain 20,
				// then 20 - 10 = 10.
				if ((float)mainStat.Max + current > (float)clampedGainStat.Max)
				{
					current = (float)clampedGainStat.Max - (float)mainStat.Max;
				}
				if (mainStat.Current > (float)mainStat.Max)
				{
					current = MathHelper.Max(0f, current - (mainStat.Current - (float)mainStat.Max));
				}
				gainWidth = current * Definition.Scale / MyGuiConstants.GUI_OPTIMAL_SIZE.X;
			}
			// Widths of the left and right end caps of the panel texture, in normalized units.
			float x = m_barBackground.BackgroundTexture.LeftCenter.SizeGui.X;
			float x2 = m_barBackground.BackgroundTexture.RightCenter.SizeGui.X;
			// The control is 27 pixels wider than the panel and as tall as the 35 pixel metal
			// part.
			base.SizePx = new Vector2I(27 + (int)((x + barWidth + gainWidth + x2) * MyGuiConstants.GUI_OPTIMAL_SIZE.X), m_mainPart.SizePx.Y);
			m_barBackground.SizePx = new Vector2I((int)((x + barWidth + gainWidth + x2) * MyGuiConstants.GUI_OPTIMAL_SIZE.X), 20);
			// Inner area of the panel after removing the top-left and bottom-right corner sizes.
			Vector2I innerSize = m_barBackground.SizePx - (Vector2I)m_barBackground.BackgroundTexture.LeftTop.SizePx - (Vector2I)m_barBackground.BackgroundTexture.RightBottom.SizePx;
			m_barForeground.SizePx = new Vector2I((int)(foregroundWidth * MyGuiConstants.GUI_OPTIMAL_SIZE.X), m_barBackground.SizePx.Y - (int)m_barBackground.BackgroundTexture.CenterTop.SizePx.Y - (int)m_barBackground.BackgroundTexture.CenterBottom.SizePx.Y);
			m_barShadow.SizePx = new Vector2I(innerSize.X, m_barForeground.SizePx.Y);
			m_notchBar.Position = m_barShadow.Position;
			m_notchBar.SizePx = m_barShadow.SizePx;
			// By default one notch every 25 stat units: 25 * Scale pixels.
			m_notchBar.Interval = MyGuiManager.GetNormalizedSizeFromScreenSize(new Vector2(25f * Definition.Scale, 0f)).X;
			if (!widthFollowsCapacity)
			{
				// In relative mode the bar width is split into totalCapacity / 25 intervals
				// instead. Example: total 200 gives 8 intervals across the bar.
				m_notchBar.Interval = m_notchBar.Size.X / (totalCapacity / 25f);
			}
			m_gainLayer.Position = new Vector2(m_barBackground.Position.X + m_barBackground.Size.X - x2, m_barForeground.Position.Y);
			m_gainLayer.SizePx = new Vector2I((int)(gainWidth * MyGuiConstants.GUI_OPTIMAL_SIZE.X), m_barForeground.SizePx.Y);
			// Positioned clampedMain.Max * Scale pixels past the left cap and centred vertically,
			// from the bar's position set before this call.
			m_maxIndicator.PositionPx = m_barBackground.PositionPx + new Vector2I((int)m_barBackground.BackgroundTexture.LeftCenter.SizePx.X + (int)Math.Round((float)clampedMainStat.Max * Definition.Scale), (int)Math.Round((float)m_barBackground.SizePx.Y / 2f));
			if (m_criticalIndicator.Visible)
			{
				// An absolute CriticalValue wins over CriticalRatio; the ratio applies to the main
				// stat's max.
				float criticalValue = ((!Definition.MainStat.CriticalValue.HasValue) ? ((float)mainStat.Max * Definition.MainStat.CriticalRatio.Value) : Definition.MainStat.CriticalValue.Value);
				// With its right-bottom origin, the marker ends at the critical value's x and sits
				// on the inner bottom edge of the panel.
				m_criticalIndicator.PositionPx = m_barBackground.PositionPx + (Vector2I)m_barBackground.BackgroundTexture.LeftTop.SizePx + new Vector2I((int)Math.Round(criticalValue * Definition.Scale), m_barBackground.SizePx.Y - (int)m_barBackground.BackgroundTexture.LeftTop.SizePx.Y - (int)m_barBackground.BackgroundTexture.RightBottom.SizePx.Y);
			}
		}

		/// <summary>
		/// Positions are relative to the control's centre, so leftPx and topPx are minus half the
		/// size. Example: a 200x35 control gives leftPx -100 and topPx -18.
		/// </summary>
		protected override void OnSizeChanged()
		{
			base.OnSizeChanged();
			int leftPx = (int)Math.Round(-0.5f * (float)base.SizePx.X);
			int topPx = (int)Math.Round(-0.5f * (float)base.SizePx.Y);
			// Fields are null until Init builds them, so each child is checked before use.
			if (m_barBackground != null)
			{
				m_barBackground.PositionPx = new Vector2I(leftPx + 26, topPx + 9);
			}
			if (m_barShadow != null)
			{
				// Shadow, notches and fill all start just inside the panel's top-left corner.
				m_barShadow.Position = m_barBackground.Position + MyGuiManager.GetNormalizedSizeFromScreenSize(m_barBackground.BackgroundTexture.LeftTop.SizePx);
			}
			if (m_notchBar != null)
			{
				m_notchBar.Position = m_barShadow.Position;
			}
			if (m_barForeground != null)
			{
				m_barForeground.Position = m_barShadow.Position;
			}
			if (m_mainPart != null)
			{
				// The metal part sits at the left edge; the panel starts 26 pixels to its right
				// and 9 pixels below the top.
				m_mainPart.PositionPx = new Vector2I(leftPx, 0);
			}
			if (m_iconBackground != null)
			{
				m_iconBackground.PositionPx = new Vector2I(leftPx + 17, -1);
			}
			if (m_statIcon != null)
			{
				m_statIcon.Position = m_iconBackground.Position;
			}
			if (m_iconOverlay != null)
			{
				m_iconOverlay.Position = m_iconBackground.Position;
			}
		}

		public override void Draw(float transitionAlpha, float backgroundTransitionAlpha)
		{
			// Drawn before the children with a 4 pixel margin on each side, so the outline frames
			// the panel and the children draw over it.
			if (m_outline != null)
			{
				Vector2 positionAbsoluteTopLeft = m_barBackground.GetPositionAbsoluteTopLeft();
				Vector2 outlineMargin = new Vector2(4f, 4f) / MyGuiConstants.GUI_OPTIMAL_SIZE;
				m_outline.Draw(positionAbsoluteTopLeft - outlineMargin, m_barBackground.Size + 2f * outlineMargin, Color.White, 1f);
			}
			if (Definition.Arrows != null)
			{
				// Arrows are refreshed on every Draw, so one sample is added per frame drawn, not
				// per stat change.
				UpdateArrows(Definition.Arrows.Scale);
			}
			base.Draw(transitionAlpha, backgroundTransitionAlpha);
		}

		private void UpdateArrows(float scale)
		{
			if (!m_lastValue.TryGetValue(Definition.MainStat.StatId, out var previousValue))
			{
				previousValue = 0f;
			}
			List<float> deltaHistory = null;
			if (!m_trackedDeltas.TryGetValue(Definition.MainStat.StatId, out deltaHistory))
			{
				deltaHistory = (m_trackedDeltas[Definition.MainStat.StatId] = new List<float>());
			}
			MyEntityStat mainStat = m_trackedStats[Definition.MainStat.StatId];
			// Change of the main stat since the last sample for this stat id; the first sample
			// compares against zero.
			float frameDelta = mainStat - previousValue;
			m_lastValue[Definition.MainStat.StatId] = mainStat;
			deltaHistory.Add(frameDelta);
			// Keeps at most TRACKED_FRAMES samples by dropping the oldest.
			if (deltaHistory.Count > TRACKED_FRAMES)
			{
				deltaHistory.RemoveAt(0);
			}
			float averageDelta = 0f;
			if (deltaHistory.Count > 0)
			{
				foreach (float item in deltaHistory)
				{
					averageDelta += item;
				}
				averageDelta /= (float)deltaHistory.Count;
			}
			int litArrowCount = 0;
			if (averageDelta != 0f)
			{
				// One arrow lights for any non-zero trend, plus one per whole multiple of scale.
				// Example: average 0.25 with scale 0.1 lights 1 + 2 = 3; counts above five light
				// all arrows.
				litArrowCount = 1 + (int)(Math.Abs(averageDelta) / scale);
			}
			int leftPx = (int)Math.Round(-0.5f * (float)base.SizePx.X);
			int topPx = (int)Math.Round(-0.5f * (float)base.SizePx.Y);
			// litArrowCount is never negative here. The direction comes only from the sign of averageDelta.
			litArrowCount = Math.Abs(litArrowCount);
			for (int i = 0; i < m_effectArrow.Length; i++)
			{
				// Each arrow is 8 pixels wide with a 1 pixel gap, starting 33 pixels from the left
				// edge and 2 pixels from the top, offset by half its size for the centred origin.
				m_effectArrow[i].PositionPx = new Vector2I(leftPx + 33 + (int)((float)m_effectArrow[i].SizePx.X / 2f) + i * (m_effectArrow[i].SizePx.X + 1), topPx + 2 + (int)((float)m_effectArrow[i].SizePx.Y / 2f));
				// A zero average uses the right-pointing textures with none lit; only a negative
				// average switches to the left-pointing set.
				if (averageDelta >= 0f)
				{
					if (i < litArrowCount)
					{
						m_effectArrow[i].BackgroundTexture = m_arrowUpActive;
					}
					else
					{
						m_effectArrow[i].BackgroundTexture = m_arrowUp;
					}
				}
				else if (i < litArrowCount)
				{
					m_effectArrow[i].BackgroundTexture = m_arrowDownActive;
				}
				else
				{
					m_effectArrow[i].BackgroundTexture = m_arrowDown;
				}
			}
		}
	}
}
