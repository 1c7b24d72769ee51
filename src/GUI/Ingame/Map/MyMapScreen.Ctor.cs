/*
 * Constructs the planet map screen. It fixes the skin keys for its backgrounds and its button and
 * label styles, looks up the planet's action tracker and the session's upkeep and fast-travel
 * systems, and then builds the controls from the current skin.
 */
using System.Collections.Generic;
using Medieval.Entities.Components.Planet;
using Medieval.GameSystems;
using Sandbox.Game.Entities;
using Sandbox.Game.World;
using Sandbox.Graphics.GUI;
using Sandbox.Gui.Skins;
using VRage.Utils;

namespace Medieval.GUI.Ingame.Map {
	public partial class MyMapScreen {
		private readonly MyPlanet m_planet;

		public MyMapScreen(MyPlanet planet) {
			m_planet = planet;
			BackgroundId = MyStringId.GetOrCompute("MapBackground");
			ScreenBackgroundId = MyStringId.GetOrCompute("MapScreenBackground");
			TitleBackgroundId = MyStringId.GetOrCompute("MapTitleBackground");
			GlobeMapId = MyStringId.GetOrCompute("MapGlobe");
			DefaultButtonStyleId = MyStringId.GetOrCompute("MapButton");
			WindowButtonStyleId = MyStringId.GetOrCompute("MapWindowButton");
			CategoryLabelId = MyStringId.GetOrCompute("MapCategoryLabel");
			m_globeButtons = new List<MyGuiControlImageButton>();
			// A null planet leaves the action tracker null instead of failing.
			m_actionTracker = planet?.Components.Get<MyPlanetActionTrackingComponent>();
			m_areaUpkeepSystem = MySession.Static.Components.Get<MyAreaUpkeepSystem>();
			m_fastTravelSystem = MySession.Static.Components.Get<MyFastTravelSystem>();
			BuildControls(MyGuiSkinManager.Skin);
		}

		private void BuildControls(MyGuiSkinDefinition skin) {
			// A texture missing from the skin leaves its field at the default that TryGetValue
			// assigns.
			skin.Textures.TryGetValue(BackgroundId, out m_defaultBackground);
			skin.Textures.TryGetValue(TitleBackgroundId, out m_titleBackground);
			skin.Textures.TryGetValue(GlobeMapId, out m_globeMapBackground);
			if (skin.Textures.TryGetValue(ScreenBackgroundId, out MyGuiCompositeTexture screenBackground))
				BackgroundTexture = screenBackground;
			if (!skin.ButtonStyles.TryGetValue(DefaultButtonStyleId, out m_defaultButtonStyle))
				m_defaultButtonStyle = skin.DefaultButton;
			// The fallbacks chain: the window button style falls back to the map button style,
			// which may itself already be the skin's default button.
			if (!skin.ButtonStyles.TryGetValue(WindowButtonStyleId, out m_windowButtonStyle))
				m_windowButtonStyle = m_defaultButtonStyle;
			if (!skin.LabelStyles.TryGetValue(CategoryLabelId, out m_categoryLabelStyle))
				m_categoryLabelStyle = skin.DefaultLabel;
			GenerateMapControl(skin, m_planet);
			GenerateWindowControls(skin);
			GenerateNavigationPanel(skin);
			// Globe buttons are synced to the map's current face only after the map control has
			// been generated.
			if (MapControl != null)
				UpdateGlobeButtons(MapControl.CurrentFace);
		}
	}
}
