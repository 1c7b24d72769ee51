/*
 * Builds and runs a planet map window with several parts: a titled frame around a planet map
 * control, a navigation panel with six globe face buttons, buttons that step through areas with
 * tracked actions or upkeep coming due, a fast travel toggle, and a kingdom info panel. After each
 * view change, click and button handlers copy the map control's view description into the frame
 * title. Fast travel is a mode: turning it on adds a second cell-click handler and shows the
 * "FastTravel" layers, and a confirmed trip schedules the screen to hide. Update refreshes the
 * button counters and the fast travel cooldown every frame, so the Generate methods must have
 * built those controls before it runs.
 */
using Medieval.Constants;
using Medieval.Entities.Components.Planet;
using Medieval.GameSystems;
using Medieval.GameSystems.Factions;
using Medieval.ObjectBuilders;
using Sandbox;
using Sandbox.Game;
using Sandbox.Game.Entities;
using Sandbox.Game.Entities.Entity.Stats;
using Sandbox.Game.Entities.Planet;
using Sandbox.Game.GUI;
using Sandbox.Game.Localization;
using Sandbox.Game.Multiplayer;
using Sandbox.Game.Players;
using Sandbox.Game.Screens;
using Sandbox.Game.World;
using Sandbox.Graphics;
using Sandbox.Graphics.GUI;
using Sandbox.Gui.Layouts;
using Sandbox.Gui.Skins;
using Sandbox.Gui.Styles;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using VRage;
using VRage.Collections;
using VRage.Engine;
using VRage.Game;
using VRage.Game.Entity;
using VRage.Game.Input;
using VRage.Logging;
using VRage.Utils;
using VRageMath;

namespace Medieval.GUI.Ingame.Map {
	public partial class MyMapScreen : MyGuiScreenBase {
		/// <summary>
		/// Background texture set on the navigation, fast travel and kingdom info panels and the
		/// kingdom info rows.
		/// </summary>
		private MyGuiCompositeTexture m_defaultBackground;

		/// <summary>
		/// Title bar texture given to every titled group this screen builds.
		/// </summary>
		private MyGuiCompositeTexture m_titleBackground;

		/// <summary>
		/// Image drawn over the six stacked globe face buttons.
		/// </summary>
		private MyGuiCompositeTexture m_globeMapBackground;

		/// <summary>
		/// Style AddButton uses when the caller passes none.
		/// </summary>
		private MyGuiControlImageButton.StyleDefinition m_defaultButtonStyle;

		/// <summary>
		/// Style for the close and help buttons in the map frame's corner.
		/// </summary>
		private MyGuiControlImageButton.StyleDefinition m_windowButtonStyle;

		/// <summary>
		/// Label style applied to the title of each group.
		/// </summary>
		private MyGuiControlLabel.StyleDefinition m_categoryLabelStyle;

		public readonly MyStringId BackgroundId;

		public readonly MyStringId ScreenBackgroundId;

		public readonly MyStringId TitleBackgroundId;

		public readonly MyStringId GlobeMapId;

		public readonly MyStringId DefaultButtonStyleId;

		public readonly MyStringId WindowButtonStyleId;

		public readonly MyStringId CategoryLabelId;

		/// <summary>
		/// Created only by GenerateMapControl when a planet is given; the handlers and Update
		/// dereference it without checks, except GlobeButtonPressed.
		/// </summary>
		public MyPlanetMapControl MapControl;

		/// <summary>
		/// Titled frame around the map; its Title is rewritten after each view change.
		/// </summary>
		private MyGuiControlParentWithTitle m_mapParentControl;

		private MyGuiControlParent m_mapNavigationPanel;

		/// <summary>
		/// The six globe face buttons, each with its Base6Directions.Direction in UserData; the
		/// list must exist before GenerateGlobeMapGroup adds to it.
		/// </summary>
		private List<MyGuiControlImageButton> m_globeButtons;

		private MyGuiControlImageButton m_mapToggleButton;

		private MyGuiControlImageButton m_helpButton;

		private MyGuiControlImageButton m_youButton;

		/// <summary>
		/// Its Checked state follows m_fastTravelActive through SetFastTravelEnabled.
		/// </summary>
		private MyGuiControlImageButton m_fastTravelButton;

		private MyGuiControlImageButton m_actionButton;

		private MyGuiControlImageButton m_upkeepButton;

		/// <summary>
		/// Drawn centered over the fast travel button; shows the remaining cooldown as mm:ss, or is
		/// empty.
		/// </summary>
		private MyGuiControlLabel m_fastTravelLabel;

		/// <summary>
		/// Supplies AreasWithAction for the action button; when null, a click logs an error and the
		/// counter shows 0x.
		/// </summary>
		private MyPlanetActionTrackingComponent m_actionTracker;

		/// <summary>
		/// Gives each area's expiration time in milliseconds and the NotifyThreshold that marks
		/// upkeep as due.
		/// </summary>
		private MyAreaUpkeepSystem m_areaUpkeepSystem;

		/// <summary>
		/// Index of the next area in AreasWithAction to show; wraps to 0.
		/// </summary>
		private int m_lastActionIdx;

		/// <summary>
		/// Index of the next area in the sorted due-upkeep list to show; wraps to 0.
		/// </summary>
		private int m_lastTaxLocationIdx;

		/// <summary>
		/// When null, GenerateFastTravel leaves fast travel disabled.
		/// </summary>
		private MyFastTravelSystem m_fastTravelSystem;

		/// <summary>
		/// Set once in GenerateFastTravel; requires both a fast travel system and the session's
		/// EnableFastTravel setting.
		/// </summary>
		private bool m_fastTravelEnabled;

		/// <summary>
		/// True while fast travel click mode is on, meaning FastTravelMapClick is subscribed and
		/// the FastTravel layers are visible.
		/// </summary>
		private bool m_fastTravelActive;

		public override string GetFriendlyName() {
			return "Map Screen";
		}

		/// <summary>
		/// Binds the map screen action to CloseWindow and the "HelpScreen" action to the help box.
		/// </summary>
		protected override void SetupInput() {
			base.SetupInput();
			m_inputContext.RegisterAction(MyInputActionConstants.MapScreen, CloseWindow);
			m_inputContext.RegisterAction(MyStringHash.GetOrCompute("HelpScreen"), () => {
				ShowHelp();
			});
		}

		/// <summary>
		/// Plays the click sound first, unlike the input binding, which calls ShowHelp directly.
		/// </summary>
		private void OpenHelpWithF1() {
			MyGuiSoundManager.PlaySound(GuiSounds.MouseClick);
			ShowHelp();
		}

		/// <summary>
		/// Plays the HUD close sound, then closes through the base class.
		/// </summary>
		protected override void CloseWindow(ref MyInputContext.ActionEvent action) {
			MyGuiAudio.PlaySound(MyGuiSounds.HudClose);
			base.CloseWindow(ref action);
		}

		/// <summary>
		/// Empty and does not call the base, so a recreate leaves the existing controls as they
		/// are.
		/// </summary>
		public override void RecreateControls(bool constructor) {
		}

		/// <summary>
		/// Does not call the base; it asks the map session component to toggle the map, and does
		/// nothing if that component is missing.
		/// </summary>
		protected override void Canceling() {
			MyMapSessionComponent myMapSessionComponent = MySession.Static.Components.Get<MyMapSessionComponent>();
			if (myMapSessionComponent != null) {
				myMapSessionComponent.ToggleMap();
			}
		}

		/// <summary>
		/// Builds the frame first; for a null planet it returns before MapControl is created and
		/// before the frame is added to Controls. The view starts on the Up kingdom and switches to
		/// the face under the local character when there is one.
		/// </summary>
		public void GenerateMapControl(MyGuiSkinDefinition skin, MyPlanet planet) {
			Vector2 mapSize = new Vector2(0.55125f, 0.7636f);
			m_mapParentControl = new MyGuiControlParentWithTitle(new Vector2?(new Vector2(0.165f, 0f)), new Vector2?(mapSize), "Kingdom Map", new Vector4?(MyGuiConstants.SCREEN_BACKGROUND_FADE_BLANK_DARK), null, null) {
				TitleBackgroundTexture = m_titleBackground
			};
			m_mapParentControl.ApplyLabelStyle(m_categoryLabelStyle);
			// Shifts the map down by 70% of the title height so the map sits below the title bar.
			float mapOffsetY = m_mapParentControl.TitleHeight * 0.7f;
			MyPlanetMapDefinition definition = MyDefinitionManager.Get<MyPlanetMapDefinition>(MyStringHash.GetOrCompute("Main"), false);
			if (planet == null) {
				return;
			}
			MapControl = new MyPlanetMapControl(definition, planet, new Vector2?(new Vector2(0f, mapOffsetY)), new Vector2?(mapSize), null);
			MapControl.SetKingdomView(Base6Directions.Direction.Up);
			MapControl.CellClick += OnCellClick;
			MapControl.CellDoubleClick += OnCellDoubleClick;
			MapControl.RightClick += OnRightClick;
			MyEntity localCharacter = MySession.Static.LocalCharacter;
			if (localCharacter != null) {
				// Uses the character's offset from the planet center; FindCubeFace maps it to a
				// face index, which is then cast to a direction.
				Vector3D vector3D = localCharacter.PositionComp.GetPosition() - MapControl.Planet.PositionComp.GetPosition();
				int direction = MyEnvironmentCubemapHelper.FindCubeFace(ref vector3D);
				MapControl.SetKingdomView((Base6Directions.Direction)(byte)direction);
			}
			m_mapParentControl.Title = MapControl.GetCurrentViewDescription();
			m_mapParentControl.Controls.Add(MapControl);
			Controls.Add(m_mapParentControl);
		}

		/// <summary>
		/// Only refreshes the frame title so it matches the control's current view after a right
		/// click.
		/// </summary>
		private void OnRightClick() {
			m_mapParentControl.Title = MapControl.GetCurrentViewDescription();
		}

		/// <summary>
		/// Plain cell clicks only refresh the title; FastTravelMapClick also runs when fast travel
		/// mode is on.
		/// </summary>
		private void OnCellClick(Vector2I vector2I) {
			m_mapParentControl.Title = MapControl.GetCurrentViewDescription();
		}

		/// <summary>
		/// At kingdom zoom a double click opens the region view of the current face at that cell
		/// and stops there.
		/// </summary>
		private void OnCellDoubleClick(Vector2I selectedCell) {
			m_mapParentControl.Title = MapControl.GetCurrentViewDescription();
			if (MapControl.CurrentZoomLevel == MyPlanetMapZoomLevel.Kingdom) {
				MapControl.SetRegionView(MapControl.CurrentFace, selectedCell);
				return;
			}
			// A double click in region view, when fast travel is enabled and there is a local
			// character, turns fast travel mode on and recomputes reachability from the
			// character's current area. It then handles the cell as a fast travel click.
			// Reachability must be computed before FastTravelMapClick reads it.
			if (MapControl.CurrentZoomLevel == MyPlanetMapZoomLevel.Region && m_fastTravelEnabled && MySession.Static.LocalCharacter != null) {
				SetFastTravelEnabled(true);
				// The area is found from the character's position relative to the planet center,
				// the same way OnYouButtonClicked does it.
				long area = MapControl.PlanetAreaComponent.GetArea(MySession.Static.LocalCharacter.PositionComp.GetPosition() - MapControl.Planet.PositionComp.GetPosition());
				m_fastTravelSystem.Reachability.CalculateReachability(MySession.Static.LocalCharacter, area);
				FastTravelMapClick(selectedCell);
			}
		}

		/// <summary>
		/// Adds the close and help buttons at the map frame's top-right corner.
		/// </summary>
		private void GenerateWindowControls(MyGuiSkinDefinition skin) {
			m_mapToggleButton = AddButton(new Vector2(36f, 36f) / MyGuiConstants.GUI_OPTIMAL_SIZE, "CloseIcon", null, m_windowButtonStyle);
			// Frame center (0.165, 0) plus half the map size (0.55125/2 = 0.275625, -0.7636/2 =
			// -0.3818) gives the frame's top-right corner.
			m_mapToggleButton.Position = new Vector2(0.165f, 0f) + new Vector2(0.275625f, -0.3818f);
			m_mapToggleButton.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_RIGHT_AND_VERTICAL_TOP;
			m_mapToggleButton.ButtonClicked += delegate {
				HideScreen();
			};
			Controls.Add(m_mapToggleButton);
			// The width is the close button's height divided by 1.3333334, which is three quarters
			// of it; the button sits 1.2 close-button widths to the left.
			m_helpButton = AddButton(new Vector2(m_mapToggleButton.Size.Y / 1.3333334f, m_mapToggleButton.Size.Y), "HelpIcon", MyMedievalTexts.Map_ContextualHelp_Tooltip, m_windowButtonStyle);
			m_helpButton.Position = m_mapToggleButton.Position - new Vector2(m_mapToggleButton.Size.X * 1.2f, 0f);
			m_helpButton.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_RIGHT_AND_VERTICAL_TOP;
			m_helpButton.ButtonClicked += delegate {
				ShowHelp();
			};
			Controls.Add(m_helpButton);
		}

		/// <summary>
		/// SetupCloseOnHelp runs only when the returned box is a MyMedievalMessageBox; otherwise
		/// the box is shown as is.
		/// </summary>
		private void ShowHelp() {
			(MyMessageBox.Show(MyMedievalTexts.Map_ContextualHelp, MyCommonTexts.ControlName_Help, MyMessageBoxButtons.OK, MyMessageBoxIcon.Warning) as MyMedievalMessageBox)?.SetupCloseOnHelp();
		}

		/// <summary>
		/// Stacks three groups vertically: the globe group centered, a 20-unit gap, then the
		/// navigation group on the left and the fast travel group on the right.
		/// </summary>
		private void GenerateNavigationPanel(MyGuiSkinDefinition skin) {
			Vector2 parentSize = new Vector2(0.32f, 0.7636f);
			m_mapNavigationPanel = new MyGuiControlParent(new Vector2?(new Vector2(-0.28f, 0f)), new Vector2?(parentSize), null, null);
			MyLayoutVertical panelLayout = new MyLayoutVertical(m_mapNavigationPanel, 0f);
			panelLayout.Add(GenerateGlobeMapGroup(parentSize, skin), MyAlignH.Center, true);
			panelLayout.Advance(20f);
			panelLayout.Add(GenerateNavigationGroup(parentSize, skin), MyAlignH.Left, false);
			panelLayout.Add(GenerateFastTravel(parentSize, skin), MyAlignH.Right, true);
			Controls.Add(m_mapNavigationPanel);
		}

		/// <summary>
		/// 65% of the panel width and 140 optimal-size pixels tall, holding the You, action and
		/// upkeep buttons in a row.
		/// </summary>
		private MyGuiControlParentWithTitle GenerateNavigationGroup(Vector2 parentSize, MyGuiSkinDefinition skin) {
			MyGuiControlParentWithTitle navigationGroup = new MyGuiControlParentWithTitle(null, new Vector2?(new Vector2(parentSize.X * 0.65f, 140f / MyGuiConstants.GUI_OPTIMAL_SIZE.Y)), MyTexts.GetString(MyMedievalTexts.MapWindow_NavigationGroupTitle), new Vector4?(MyGuiConstants.SCREEN_BACKGROUND_FADE_BLANK_DARK), null, null) {
				OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP,
				BackgroundTexture = m_defaultBackground,
				TitleBackgroundTexture = m_titleBackground,
				TitleAlignment = MyGuiControlLabel.MyTextVerticalAlignment.Center
			};
			navigationGroup.ApplyLabelStyle(m_categoryLabelStyle);
			navigationGroup.Border = new MyBorderStyle(true, 1, (Color)MyGuiConstants.SCREEN_BACKGROUND_FADE_BLANK_DARK);
			Vector2 buttonSize = new Vector2(72f, 72f) / MyGuiConstants.GUI_OPTIMAL_SIZE;
			Vector2 buttonGap = new Vector2(10f, 10f) / MyGuiConstants.GUI_OPTIMAL_SIZE;
			// Width fits three 72-pixel buttons plus six 10-pixel gaps (216 + 60 = 276 pixels);
			// height is one button plus two gaps (92 pixels).
			MyGuiControlParent buttonPanel = new MyGuiControlParent(new Vector2?(new Vector2(0f, navigationGroup.TitleHeight / 2f)), new Vector2?(new Vector2(buttonSize.X * 3f + buttonGap.X * 6f, buttonSize.Y + buttonGap.Y * 2f)), null, null);
			MyLayoutHorizontal buttonLayout = new MyLayoutHorizontal(buttonPanel, 10f);
			buttonLayout.Advance(10f);
			m_youButton = AddButton(buttonSize, "MapYouIcon", MyMedievalTexts.ToolTip_Map_YouButton);
			m_youButton.ButtonClicked += OnYouButtonClicked;
			buttonLayout.Add(m_youButton, MyAlignV.Center, true);
			buttonLayout.Advance(20f);
			m_actionButton = AddButton(buttonSize, "MapWarIcon", MyMedievalTexts.ToolTip_Map_ActionButton);
			m_actionButton.ButtonClicked += OnActionButtonClicked;
			buttonLayout.Add(m_actionButton, MyAlignV.Center, true);
			buttonLayout.Advance(20f);
			m_upkeepButton = AddButton(buttonSize, "MapPaymentIcon", MyMedievalTexts.ToolTip_Map_UpkeepButton);
			m_upkeepButton.ButtonClicked += OnUpkeepButtonClicked;
			buttonLayout.Add(m_upkeepButton, MyAlignV.Center, true);
			navigationGroup.Controls.Add(buttonPanel);
			return navigationGroup;
		}

		/// <summary>
		/// Shows the area under the local character, checks the matching globe button and updates
		/// the title; nothing happens without a character.
		/// </summary>
		private void OnYouButtonClicked(MyGuiControlImageButton button) {
			MyEntity localCharacter = MySession.Static.LocalCharacter;
			if (localCharacter != null) {
				long area = MapControl.PlanetAreaComponent.GetArea(localCharacter.PositionComp.GetPosition() - MapControl.Planet.PositionComp.GetPosition());
				MapControl.SetAreaView(area, true);
				UpdateGlobeButtons(MapControl.CurrentFace);
				string currentViewDescription = MapControl.GetCurrentViewDescription();
				m_mapParentControl.Title = currentViewDescription;
			}
		}

		/// <summary>
		/// 30% of the panel width; the button toggles fast travel only when m_fastTravelEnabled is
		/// true.
		/// </summary>
		private MyGuiControlParentWithTitle GenerateFastTravel(Vector2 parentSize, MyGuiSkinDefinition skin) {
			MyGuiControlParentWithTitle fastTravelGroup = new MyGuiControlParentWithTitle(null, new Vector2?(new Vector2(parentSize.X * 0.3f, 140f / MyGuiConstants.GUI_OPTIMAL_SIZE.Y)), MyTexts.GetString(MyMedievalTexts.MapWindow_FastTravelTitle), new Vector4?(MyGuiConstants.SCREEN_BACKGROUND_FADE_BLANK_DARK), null, null) {
				OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP,
				BackgroundTexture = m_defaultBackground,
				TitleBackgroundTexture = m_titleBackground,
				TitleAlignment = MyGuiControlLabel.MyTextVerticalAlignment.Center
			};
			fastTravelGroup.ApplyLabelStyle(m_categoryLabelStyle);
			fastTravelGroup.Border = new MyBorderStyle(true, 1, (Color)MyGuiConstants.SCREEN_BACKGROUND_FADE_BLANK_DARK);
			m_fastTravelButton = AddButton(new Vector2(100f, 100f) / MyGuiConstants.GUI_OPTIMAL_SIZE, "MapFastTravelIcon", MyMedievalTexts.ToolTip_Map_FastTravelButton);
			m_fastTravelButton.Position = new Vector2(0f, fastTravelGroup.TitleHeight / 2f);
			// The settings cast expects medieval session settings; a missing fast travel system
			// disables the feature whatever the setting says.
			m_fastTravelEnabled = m_fastTravelSystem != null && (MySession.Static.Settings as MyObjectBuilder_MedievalSessionSettings).EnableFastTravel;
			if (m_fastTravelEnabled) {
				m_fastTravelButton.ButtonClicked += delegate {
					ToggleFastTravel();
				};
			} else {
				// A disabled button still shows its tooltip, which explains why fast travel is
				// off.
				m_fastTravelButton.Enabled = false;
				m_fastTravelButton.ShowTooltipWhenDisabled = true;
				m_fastTravelButton.SetToolTip(MyMedievalTexts.ToolTipMap_FastTravelDisabled);
			}
			fastTravelGroup.Controls.Add(m_fastTravelButton);
			// Same position and size as the button, so the cooldown text overlays it.
			m_fastTravelLabel = new MyGuiControlLabel(m_fastTravelButton.Position, m_fastTravelButton.Size);
			m_fastTravelLabel.ApplyStyle(MyStringId.GetOrCompute("MapCooldown"));
			m_fastTravelLabel.OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER;
			fastTravelGroup.Controls.Add(m_fastTravelLabel);
			return fastTravelGroup;
		}

		private void ToggleFastTravel() {
			SetFastTravelEnabled(!m_fastTravelActive);
		}

		/// <summary>
		/// Returns early when the state already matches, so FastTravelMapClick is never subscribed
		/// twice. While on, it runs together with OnCellClick on each cell click.
		/// </summary>
		private void SetFastTravelEnabled(bool enabled) {
			if (m_fastTravelActive == enabled) {
				return;
			}
			if (!enabled) {
				MapControl.CellClick -= FastTravelMapClick;
				m_fastTravelButton.Checked = false;
				m_fastTravelActive = false;
				MapControl.KingdomView.GetLayer("FastTravel").Visible = false;
				MapControl.RegionView.GetLayer("FastTravel").Visible = false;
			} else {
				MapControl.CellClick += FastTravelMapClick;
				MapControl.KingdomView.GetLayer("FastTravel").Visible = true;
				MapControl.RegionView.GetLayer("FastTravel").Visible = true;
				m_fastTravelButton.Checked = true;
				m_fastTravelActive = true;
			}
		}

		/// <summary>
		/// At kingdom zoom a click opens the region view. At region zoom it checks the cell's area,
		/// works out the food cost and asks for confirmation.
		/// </summary>
		private void FastTravelMapClick(Vector2I position) {
			if (MapControl.CurrentZoomLevel == MyPlanetMapZoomLevel.Kingdom) {
				MapControl.SetRegionView(MapControl.CurrentFace, position);
				return;
			}
			// The character is captured now and used by the confirmation callback.
			MyEntity character = MySession.Static.LocalCharacter;
			long id = MapControl.RegionView[position.X, position.Y];
			// Unreachable areas show an error and return, leaving fast travel mode on.
			if (!m_fastTravelSystem.Reachability.IsReachable(id).HasReason(MyReachabilityState.AvailableForTravel)) {
				MyMessageBox.Show(MyMedievalTexts.FastTravel_Negative, MyCommonTexts.MessageBoxCaptionError, MyMessageBoxButtons.OK, MyMessageBoxIcon.Error);
				return;
			}
			// The cost is distance times FoodCostMultiplier, truncated and at least 1; for
			// example, 3 × 1.5 = 4.5 gives 4, and 1 × 0.5 = 0.5 gives 0, then 1. It is 0 when the
			// multiplier is at most 0, stats are locked or admin mode is on.
			int distance = m_fastTravelSystem.Reachability.GetDistance(id);
			if (m_fastTravelSystem.FoodCostMultiplier <= 0f || MySession.Static.Settings.LockStats || MySession.Static.IsAdminModeEnabled(MySession.Static.LocalIdentityId)) {
				distance = 0;
			} else {
				distance = (int)(distance * m_fastTravelSystem.FoodCostMultiplier);
				distance = Math.Max(distance, 1);
			}
			MyPlanetAreaOwnershipComponent.AreaInfo areaInfo = MapControl.PlanetAreaOwnershipComponent.GetAreaInfo(id);
			// The unclaimed text is used when the area has no ownership info.
			string areaName = MyTexts.GetString(MyMedievalTexts.AreaOwnership_Unclaimed);
			if (areaInfo != null) {
				areaName = areaInfo.Name;
			}
			// Current food is truncated to an int; it stays 0 without a stat component or food
			// stat.
			int food = 0;
			MyEntityStatComponent myEntityStatComponent = MySession.Static.LocalCharacter.Components.Get<MyEntityStatComponent>();
			if (myEntityStatComponent != null) {
				MyEntityStat stat = null;
				if (myEntityStatComponent.TryGetStat(m_fastTravelSystem.FoodStat, out stat)) {
					food = (int)stat.Current;
				}
			}
			// A cost of 0 gives the plain confirm text, 0 food gives the cost only, and otherwise
			// both the cost and the current food are shown.
			string confirmText = string.Empty;
			if (distance == 0) {
				confirmText = string.Format(MyTexts.GetString(MyMedievalTexts.FastTravel_Confirm), areaName);
			} else if (food == 0) {
				confirmText = string.Format(MyTexts.GetString(MyMedievalTexts.FastTravel_Confirm_FoodCost), areaName, distance);
			} else {
				confirmText = string.Format(MyTexts.GetString(MyMedievalTexts.FastTravel_Confirm_FoodCost_WithFood), areaName, distance, food);
			}
			// On Yes it travels and schedules CloseMapScreenDelayed with 0 delay, so the screen
			// hides from the scheduler and not inside the dialog callback. Either answer turns
			// fast travel mode off.
			MyMessageBox.Show(confirmText, MyTexts.GetString(MyCommonTexts.MessageBoxCaptionPleaseConfirm), MyMessageBoxButtons.YesNo, MyMessageBoxIcon.Question, MyMessageBoxDefaultButton.Button1, delegate(MyDialogResult result) {
				if (result == MyDialogResult.Yes) {
					m_fastTravelSystem.TravelTo(character, id, out int randKey);
					MySession.Static.GameUpdateScheduler.AddScheduledCallback(CloseMapScreenDelayed, 0L);
				}
				SetFastTravelEnabled(enabled: false);
			});
		}

		/// <summary>
		/// Ignores deltaFrames and only hides the screen.
		/// </summary>
		private void CloseMapScreenDelayed(long deltaFrames) {
			HideScreen();
		}

		/// <summary>
		/// Collects areas whose upkeep is due in groups the player may pay taxes to, sorts them,
		/// then shows the next one and advances the index.
		/// </summary>
		private void OnUpkeepButtonClicked(MyGuiControlImageButton myGuiControlImageButton) {
			ListReader<MyAreaGroup> areaGroups = MapControl.PlanetAreaOwnershipComponent.AreaGroups;
			List<long> dueAreas = new List<long>();
			foreach (MyAreaGroup areaGroup in areaGroups) {
				if (!IsUpkeepAccessValid(areaGroup)) {
					continue;
				}
				foreach (long area in areaGroup.Areas) {
					long expirationTime = m_areaUpkeepSystem.GetExpirationTime(MapControl.Planet.EntityId, area);
					// Elapsed game time is converted to milliseconds; 0 means no expiration. Areas
					// already past their time have a negative remainder and also count as due.
					if (expirationTime != 0L && expirationTime - MySession.Static.ElapsedGameTime.Ticks / TimeSpan.TicksPerMillisecond <= m_areaUpkeepSystem.NotifyThreshold) {
						dueAreas.Add(area);
					}
				}
			}
			if (dueAreas.Count != 0) {
				// Sorting gives a fixed order between clicks; the index is reset first because the
				// list may have shrunk. For example, with 3 due areas and index 2, the third is
				// shown and the index wraps to 0.
				dueAreas.Sort();
				if (m_lastTaxLocationIdx >= dueAreas.Count) {
					m_lastTaxLocationIdx = 0;
				}
				MapControl.SetAreaView(dueAreas[m_lastTaxLocationIdx], true);
				m_mapParentControl.Title = MapControl.GetCurrentViewDescription();
				m_lastTaxLocationIdx++;
				if (m_lastTaxLocationIdx >= dueAreas.Count) {
					m_lastTaxLocationIdx = 0;
				}
			}
		}

		/// <summary>
		/// Cycles through AreasWithAction in that collection's enumeration order, in the same way
		/// as the upkeep button.
		/// </summary>
		private void OnActionButtonClicked(MyGuiControlImageButton myGuiControlImageButton) {
			if (m_actionTracker == null) {
				MyLogExtensions.Error(MyLog.Default, "No action tracking component. Something went wrong!");
			} else if (m_actionTracker.AreasWithAction.Count != 0) {
				if (m_lastActionIdx >= m_actionTracker.AreasWithAction.Count) {
					m_lastActionIdx = 0;
				}
				long id = m_actionTracker.AreasWithAction.ElementAt(m_lastActionIdx);
				MapControl.SetAreaView(id, true);
				m_mapParentControl.Title = MapControl.GetCurrentViewDescription();
				m_lastActionIdx++;
				if (m_lastActionIdx >= m_actionTracker.AreasWithAction.Count) {
					m_lastActionIdx = 0;
				}
			}
		}

		/// <summary>
		/// Full panel width and 252 pixels tall; all six face buttons share one position and size
		/// and are stacked under the globe image.
		/// </summary>
		private MyGuiControlParentWithTitle GenerateGlobeMapGroup(Vector2 parentSize, MyGuiSkinDefinition skin) {
			Vector2 groupSize = new Vector2(parentSize.X, 252f / MyGuiConstants.GUI_OPTIMAL_SIZE.Y);
			MyGuiControlParentWithTitle globeGroup = new MyGuiControlParentWithTitle(null, new Vector2?(groupSize), MyTexts.GetString(MyMedievalTexts.MapWindow_GlobeMap), new Vector4?(MyGuiConstants.SCREEN_BACKGROUND_FADE_BLANK_DARK), null, null) {
				TitleBackgroundTexture = m_titleBackground,
				TitleAlignment = MyGuiControlLabel.MyTextVerticalAlignment.Center
			};
			globeGroup.ApplyLabelStyle(m_categoryLabelStyle);
			float globeOffsetY = globeGroup.TitleHeight * 0.36f;
			Vector2 globeSize = new Vector2(445f, 232f) / MyGuiConstants.GUI_OPTIMAL_SIZE;
			MyGuiControlImage globeImage = new MyGuiControlImage(new Vector2?(new Vector2(0f, globeOffsetY)), new Vector2?(globeSize), null, m_globeMapBackground, null, null, MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER);
			// Index i is cast to Base6Directions.Direction, so both arrays must follow that enum's
			// numeric order.
			string[] styleNames = new string[6] {
				"GlobeMapKingdom_Front",
				"GlobeMapKingdom_Back",
				"GlobeMapKingdom_Left",
				"GlobeMapKingdom_Right",
				"GlobeMapKingdom_Top",
				"GlobeMapKingdom_Bottom"
			};
			MyStringId[] kingdomNames = new MyStringId[6] {
				MyMedievalTexts.World_FrontKingdomName,
				MyMedievalTexts.World_BackKingdomName,
				MyMedievalTexts.World_LeftKingdomName,
				MyMedievalTexts.World_RightKingdomName,
				MyMedievalTexts.World_TopKingdomName,
				MyMedievalTexts.World_BottomKingdomName
			};
			for (int i = 0; i < 6; i++) {
				MyGuiControlImageButton faceButton = new MyGuiControlImageButton("Button", new Vector2?(new Vector2(0f, globeOffsetY)), new Vector2?(globeSize));
				faceButton.UserData = (Base6Directions.Direction)(byte)i;
				faceButton.ButtonClicked += GlobeButtonPressed;
				// If the skin has no such style, the button keeps the default "Button" look.
				if (skin.ButtonStyles.TryGetValue(MyStringId.GetOrCompute(styleNames[i]), out MyGuiControlImageButton.StyleDefinition value)) {
					faceButton.ApplyStyle(value);
				}
				faceButton.SetToolTip(kingdomNames[i]);
				m_globeButtons.Add(faceButton);
				globeGroup.Controls.Add(faceButton);
			}
			globeGroup.Controls.Add(globeImage);
			return globeGroup;
		}

		/// <summary>
		/// Reads the face from UserData; does nothing until MapControl exists.
		/// </summary>
		private void GlobeButtonPressed(MyGuiControlImageButton pressedButton) {
			Base6Directions.Direction direction = (Base6Directions.Direction)pressedButton.UserData;
			if (MapControl != null) {
				MapControl.SetKingdomView(direction);
				UpdateGlobeButtons(direction);
				string currentViewDescription = MapControl.GetCurrentViewDescription();
				m_mapParentControl.Title = currentViewDescription;
			}
		}

		/// <summary>
		/// Grows the group by 1.2 title heights, then places a banner row with a label between two
		/// flags and three rows below it, each starting rowGap under the previous row's bottom.
		/// </summary>
		private void GenerateKingdomInfoGroup(MyGuiSkinDefinition skin) {
			Vector2 infoGroupSize = new Vector2(0.32f, 0.27f);
			MyGuiControlParentWithTitle kingdomInfoGroup = new MyGuiControlParentWithTitle(new Vector2?(new Vector2(-0.28f, 0.243f)), new Vector2?(infoGroupSize), MyTexts.GetString(MyMedievalTexts.MapWindow_KingdomInformation), new Vector4?(MyGuiConstants.SCREEN_BACKGROUND_FADE_BLANK_DARK), null, MyTexts.GetString(MyMedievalTexts.MapWindow_KingdomInformationTooltip)) {
				TitleBackgroundTexture = m_titleBackground
			};
			kingdomInfoGroup.ApplyLabelStyle(m_categoryLabelStyle);
			Vector2 size = kingdomInfoGroup.Size;
			size.Y += kingdomInfoGroup.TitleHeight * 1.2f;
			kingdomInfoGroup.Size = size;
			float titleOffsetY = kingdomInfoGroup.TitleHeight * 0.7f;
			float rowGap = kingdomInfoGroup.TitleHeight * 0.2f;
			// Top-aligned at minus half the group height plus 0.7 title heights, and 34% of the
			// group height tall.
			MyGuiControlParent bannerPanel = new MyGuiControlParent(new Vector2?(new Vector2(0f, (0f - infoGroupSize.Y) * 0.5f + titleOffsetY)), new Vector2?(new Vector2(infoGroupSize.X, infoGroupSize.Y * 0.34f)), new Vector4?(MyGuiConstants.SCREEN_BACKGROUND_FADE_BLANK_DARK), null) {
				IsActiveControl = false,
				OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_TOP,
				BackgroundTexture = m_defaultBackground
			};
			MyGuiCompositeTexture redFlagTexture = new MyGuiCompositeTexture("Textures\\GUI\\ContextualMenus\\FlagRed.dds");
			MyGuiCompositeTexture yellowFlagTexture = new MyGuiCompositeTexture("Textures\\GUI\\ContextualMenus\\FlagYellow.dds");
			MyGuiControlLabel bannerLabel = new MyGuiControlLabel(new Vector2?(new Vector2(0f, bannerPanel.Size.Y * 0.5f - rowGap)), null, "Barbarians", null, 1f, MyGuiConstants.DEFAULT_FONT, null, MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_BOTTOM);
			// Each flag is 0.6 by 0.8 banner heights and sits half the label width plus rowGap to
			// either side of center.
			MyGuiControlImage redFlagImage = new MyGuiControlImage(new Vector2?(new Vector2((0f - bannerLabel.Size.X) * 0.5f - rowGap, 0f)), new Vector2?(new Vector2(bannerPanel.Size.Y * 0.6f, bannerPanel.Size.Y * 0.8f)), null, redFlagTexture, null, null, MyGuiDrawAlignEnum.HORISONTAL_RIGHT_AND_VERTICAL_CENTER);
			MyGuiControlImage yellowFlagImage = new MyGuiControlImage(new Vector2?(new Vector2(bannerLabel.Size.X * 0.5f + rowGap, 0f)), new Vector2?(new Vector2(bannerPanel.Size.Y * 0.6f, bannerPanel.Size.Y * 0.8f)), null, yellowFlagTexture, null, null, MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_CENTER);
			bannerPanel.Controls.Add(bannerLabel);
			bannerPanel.Controls.Add(redFlagImage);
			bannerPanel.Controls.Add(yellowFlagImage);
			MyGuiControlParent firstRow = new MyGuiControlParent(new Vector2?(new Vector2(0f, bannerPanel.GetPositionAbsoluteBottomLeft().Y + rowGap)), new Vector2?(new Vector2(infoGroupSize.X, infoGroupSize.Y * 0.19f)), new Vector4?(MyGuiConstants.SCREEN_BACKGROUND_FADE_BLANK_DARK), null) {
				IsActiveControl = false,
				OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_TOP,
				BackgroundTexture = m_defaultBackground
			};
			MyGuiControlLabel firstRowLabel = new MyGuiControlLabel(new Vector2?(new Vector2(0f, 0f)), null, "Barbarians", null, 1f, MyGuiConstants.DEFAULT_FONT, null, MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER) {
				TextScale = 0.85f
			};
			firstRow.Controls.Add(firstRowLabel);
			MyGuiControlParent secondRow = new MyGuiControlParent(new Vector2?(new Vector2(0f, firstRow.GetPositionAbsoluteBottomLeft().Y + rowGap)), new Vector2?(new Vector2(infoGroupSize.X, infoGroupSize.Y * 0.19f)), new Vector4?(MyGuiConstants.SCREEN_BACKGROUND_FADE_BLANK_DARK), null) {
				IsActiveControl = false,
				OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_TOP,
				BackgroundTexture = m_defaultBackground
			};
			MyGuiControlLabel secondRowLabel = new MyGuiControlLabel(new Vector2?(new Vector2(0f, 0f)), null, "Barbarians", null, 1f, MyGuiConstants.DEFAULT_FONT, null, MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER) {
				TextScale = 0.85f
			};
			secondRow.Controls.Add(secondRowLabel);
			MyGuiControlParent thirdRow = new MyGuiControlParent(new Vector2?(new Vector2(0f, secondRow.GetPositionAbsoluteBottomLeft().Y + rowGap)), new Vector2?(new Vector2(infoGroupSize.X, infoGroupSize.Y * 0.19f)), new Vector4?(MyGuiConstants.SCREEN_BACKGROUND_FADE_BLANK_DARK), null) {
				IsActiveControl = false,
				OriginAlign = MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_TOP,
				BackgroundTexture = m_defaultBackground
			};
			MyGuiControlLabel thirdRowLabel = new MyGuiControlLabel(new Vector2?(new Vector2(0f, 0f)), null, "Barbarians", null, 1f, MyGuiConstants.DEFAULT_FONT, null, MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER) {
				TextScale = 0.85f
			};
			thirdRow.Controls.Add(thirdRowLabel);
			kingdomInfoGroup.Controls.Add(bannerPanel);
			kingdomInfoGroup.Controls.Add(firstRow);
			kingdomInfoGroup.Controls.Add(secondRow);
			kingdomInfoGroup.Controls.Add(thirdRow);
			Controls.Add(kingdomInfoGroup);
		}

		/// <summary>
		/// Checks only the button whose stored direction equals the given face and unchecks the
		/// rest.
		/// </summary>
		private void UpdateGlobeButtons(Base6Directions.Direction direction) {
			foreach (MyGuiControlImageButton globeButton in m_globeButtons) {
				globeButton.Checked = ((Base6Directions.Direction)globeButton.UserData == direction);
			}
		}

		/// <summary>
		/// Runs every frame; the action counter shows 0x when there is no tracker.
		/// </summary>
		public override bool Update(bool hasFocus) {
			bool result = base.Update(hasFocus);
			m_actionButton.Text = $"{m_actionTracker?.AreasWithAction.Count ?? 0}x";
			UpdateFastTravelButton();
			UpdateUpkeepButton();
			return result;
		}

		/// <summary>
		/// Taxes can be paid only when the relationship between the local identity and the group
		/// owner has a status definition that allows it; no definition means false.
		/// </summary>
		private bool IsUpkeepAccessValid(MyAreaGroup group) {
			MyDiplomaticRelationship diplomaticRelationshipBetweenParties = MyDiplomacyManager.GetDiplomaticRelationshipBetweenParties(new MyDiplomaticParty(MySession.Static.LocalIdentityId), new MyDiplomaticParty(group.Owner));
			if (diplomaticRelationshipBetweenParties.StatusDefinition != null) {
				return diplomaticRelationshipBetweenParties.StatusDefinition.CanPayTaxes;
			}
			return false;
		}

		/// <summary>
		/// Counts due areas with the same filter as OnUpkeepButtonClicked, so the counter matches
		/// the number of areas that button cycles through.
		/// </summary>
		private void UpdateUpkeepButton() {
			ListReader<MyAreaGroup> areaGroups = MapControl.PlanetAreaOwnershipComponent.AreaGroups;
			int expiringAreaCount = 0;
			foreach (MyAreaGroup upkeepGroup in areaGroups) {
				if (!IsUpkeepAccessValid(upkeepGroup)) {
					continue;
				}
				foreach (long area in upkeepGroup.Areas) {
					long expirationTime = m_areaUpkeepSystem.GetExpirationTime(MapControl.Planet.EntityId, area);
					if (expirationTime != 0L && expirationTime - MySession.Static.ElapsedGameTime.Ticks / TimeSpan.TicksPerMillisecond <= m_areaUpkeepSystem.NotifyThreshold) {
						expiringAreaCount++;
					}
				}
			}
			m_upkeepButton.Text = $"{expiringAreaCount}x";
		}

		/// <summary>
		/// With no character the button is disabled and the label cleared; with no identity the
		/// previous state is kept.
		/// </summary>
		private void UpdateFastTravelButton() {
			if (MySession.Static.LocalCharacter == null) {
				m_fastTravelButton.Enabled = false;
				m_fastTravelLabel.Text = "";
				return;
			}
			if (m_fastTravelSystem != null) {
				MyIdentity identityFromEntity = MyIdentities.Static.GetIdentityFromEntity(MySession.Static.LocalCharacter);
				if (identityFromEntity == null) {
					return;
				}
				long cooldown = m_fastTravelSystem.GetCooldown(identityFromEntity.Id);
				if (cooldown > 0 && !MySession.Static.IsAdminModeEnabled(MySession.Static.LocalIdentityId)) {
					// Cooldown is in TimeSpan ticks; for example, 900,000,000 ticks is 90 seconds,
					// shown as "01:30".
					TimeSpan timeSpan = TimeSpan.FromTicks(cooldown);
					m_fastTravelLabel.Text = timeSpan.ToString("mm\\:ss");
					m_fastTravelButton.Enabled = false;
					return;
				}
				m_fastTravelButton.Enabled = true;
			} else {
				// Without a fast travel system the button follows m_fastTravelEnabled.
				m_fastTravelButton.Enabled = m_fastTravelEnabled;
			}
			m_fastTravelLabel.Text = "";
		}

		/// <summary>
		/// Looks up the icon by name in the skin; a missing icon leaves the looked-up value at its
		/// default. A null tooltip becomes NullOrEmpty, and a null style falls back to
		/// m_defaultButtonStyle.
		/// </summary>
		private MyGuiControlImageButton AddButton(Vector2 size, string icon = null, MyStringId? tooltip = null, MyGuiControlImageButton.StyleDefinition style = null) {
			MyGuiControlImageButton newButton = new MyGuiControlImageButton("Button", null, new Vector2?(size));
			MyGuiSkinDefinition.IconStyleDefinition value;
			MyGuiSkinManager.Skin.IconStyles.TryGetValue(MyStringId.GetOrCompute(icon), out value);
			newButton.Icon = (MyGuiControlImageButton.ButtonIcon)value;
			newButton.SetToolTip(tooltip ?? MyStringId.NullOrEmpty);
			newButton.ApplyStyle(style ?? m_defaultButtonStyle);
			return newButton;
		}
	}
}
