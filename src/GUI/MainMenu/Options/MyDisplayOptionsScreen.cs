/*
 * Shows a display settings screen whose dropdowns and checkboxes start from the live video device
 * settings and game config, and writes the chosen values back through MyVideoSettingsManager.
 * CurrentSettings is the one read path: it takes each value from its control when that control
 * exists and from the live settings otherwise, and both RecreateControls and SaveData go through
 * it. Resolution items are stored under a 64-bit key that packs width and height, so the list
 * builder, the selection search and CurrentSettings all share GetResolutionKey and
 * GetResolutionFromKey. Changing the adapter or window mode rebuilds the resolution list and
 * reselects the nearest entry.
 */
using System;
using System.Text;
using Sandbox;
using Sandbox.Engine.Platform.VideoMode;
using Sandbox.Game.GUI;
using Sandbox.Graphics.GUI;
using VRage;
using VRage.Utils;
using VRageMath;
using VRageRender;
using Medieval.GUI.MainMenu;

namespace Medieval.GUI.MainMenu.Options
{
	/// <summary>
	/// Snapshot of the display choices, compared field by field so the base screen can tell whether
	/// anything changed; all six fields take part, CaptureMouse included.
	/// </summary>
	public struct MyDisplayOptionsData : IEquatable<MyDisplayOptionsData>
	{
		public int AdapterIndex;
		public MyWindowModeEnum WindowMode;
		public int BackBufferWidth;
		public int BackBufferHeight;
		public bool CaptureMouse;
		public bool VSync;

		/// <inheritdoc />
		public bool Equals(MyDisplayOptionsData other)
		{
			if (AdapterIndex != other.AdapterIndex)
				return false;
			if (WindowMode != other.WindowMode)
				return false;
			if (BackBufferWidth != other.BackBufferWidth)
				return false;
			if (BackBufferHeight != other.BackBufferHeight)
				return false;
			if (CaptureMouse != other.CaptureMouse)
				return false;
			if (VSync != other.VSync)
				return false;
			return true;
		}
	}

	public class MyDisplayOptionsScreen : MyOptionsScreenBase<MyDisplayOptionsData>
	{
		private MyGuiControlCombobox m_videoAdapterCombobox;
		private MyGuiControlCombobox m_windowModeCombobox;
		private MyGuiControlCombobox m_resolutionCombobox;
		private MyGuiControlCheckbox m_captureMouseCheckbox;
		private MyGuiControlCheckbox m_vsyncCheckbox;

		/// <summary>
		/// Before RecreateControls has assigned a control, the value comes from the device settings
		/// or config. On later rebuilds the fields still point to the previous controls, so values
		/// picked but not yet saved carry over into the new controls.
		/// </summary>
		protected override MyDisplayOptionsData CurrentSettings
		{
			get
			{
				MyDisplayOptionsData data = new MyDisplayOptionsData();

				if (m_videoAdapterCombobox != null)  // m_videoAdapterCombobox is null the first time the screen is created
				{
					data.AdapterIndex = m_videoAdapterCombobox.GetSelectedIndex();
				}
				else
				{
					data.AdapterIndex = MyVideoSettingsManager.CurrentDeviceSettings.AdapterOrdinal;
				}

				if (m_windowModeCombobox != null)  // m_windowModeCombobox is null the first time the screen is created
				{
					data.WindowMode = (MyWindowModeEnum)m_windowModeCombobox.GetSelectedKey();
				}
				else
				{
					data.WindowMode = MyVideoSettingsManager.CurrentDeviceSettings.WindowMode;
				}

				if (m_resolutionCombobox != null)  // m_resolutionCombobox is null the first time the screen is created
				{
					// The resolution box stores no size directly; the key is unpacked back into
					// width and height, e.g. key (1920 << 32) | 1080 gives 1920 x 1080.
					var selectedResolution = GetResolutionFromKey(m_resolutionCombobox.GetSelectedKey());
					data.BackBufferWidth = selectedResolution.X;
					data.BackBufferHeight = selectedResolution.Y;
				}
				else
				{
					data.BackBufferWidth = MyVideoSettingsManager.CurrentDeviceSettings.BackBufferWidth;
					data.BackBufferHeight = MyVideoSettingsManager.CurrentDeviceSettings.BackBufferHeight;
				}

				if (m_captureMouseCheckbox != null)  // m_captureMouseCheckbox is null the first time the screen is created
				{
					data.CaptureMouse = m_captureMouseCheckbox.IsChecked;
				}
				else
				{
					data.CaptureMouse = MySandboxGame.Config.CaptureMouse;
				}

				if (m_vsyncCheckbox != null)  // m_vsyncCheckbox is null the first time the screen is created
				{
					data.VSync = m_vsyncCheckbox.IsChecked;
				}
				else
				{
					data.VSync = MyVideoSettingsManager.CurrentDeviceSettings.VSync;
				}

				return data;
			}
		}

		/// <summary>
		/// Compares against CachedSettings over adapter, window mode, size and vsync only, so
		/// toggling mouse capture alone never makes this true.
		/// </summary>
		protected override bool RequiresValidation
		{
			get
			{
				var actualSettings = CurrentSettings;
				return CachedSettings.AdapterIndex != actualSettings.AdapterIndex
					   || CachedSettings.WindowMode != actualSettings.WindowMode
					   || CachedSettings.BackBufferWidth != actualSettings.BackBufferWidth
					   || CachedSettings.BackBufferHeight != actualSettings.BackBufferHeight
					   || CachedSettings.VSync != actualSettings.VSync;
			}
		}

        public override string GetFriendlyName()
		{
            return "Display Options";
        }

        /// <summary>
        /// Controls are built at once, so the screen is complete as soon as it is constructed.
        /// </summary>
        public MyDisplayOptionsScreen()
            : base(title: MyMedievalTexts.ControlMenuItemLabel_DisplayOptions,
                   size: new Vector2(900, 560) / MyGuiConstants.GUI_OPTIMAL_SIZE,
                   controlWidth: 0.35f)
        {
            RecreateControls(constructor: true);
        }

        public override void RecreateControls(bool constructor)
		{
			base.RecreateControls(constructor);

			// Must be read before the fields below are reassigned, because CurrentSettings reads
			// whatever controls the fields still hold.
			MyDisplayOptionsData settings = CurrentSettings;

			m_videoAdapterCombobox = CreateCombobox(MyCommonTexts.VideoAdapter, MyCommonTexts.ToolTipVideoOptionsVideoAdapter);
			// Item keys are the adapters' positions in MyVideoSettingsManager.Adapters, so the
			// adapter is selected and read by index, and that same number indexes Adapters in
			// UpdateResolutions.
			var counter = 0;
			foreach (var adapter in MyVideoSettingsManager.Adapters)
				m_videoAdapterCombobox.AddItem(counter++, new StringBuilder(adapter.Name));
			m_videoAdapterCombobox.SelectItemByIndex(settings.AdapterIndex);
			m_videoAdapterCombobox.ItemSelected += HandleAdapterChange;

			FocusedControl = m_videoAdapterCombobox;

			m_windowModeCombobox = CreateCombobox(MyCommonTexts.ScreenOptionsVideo_WindowMode);
			m_windowModeCombobox.AddItem((int)MyWindowModeEnum.Window, MyCommonTexts.ScreenOptionsVideo_WindowMode_Window);
			m_windowModeCombobox.AddItem((int)MyWindowModeEnum.FullscreenWindow, MyCommonTexts.ScreenOptionsVideo_WindowMode_FullscreenWindow);
			m_windowModeCombobox.AddItem((int)MyWindowModeEnum.Fullscreen, MyCommonTexts.ScreenOptionsVideo_WindowMode_Fullscreen);
			m_windowModeCombobox.SelectItemByKey((int)settings.WindowMode);
			// Window mode changes reuse the adapter handler because windowed mode filters the
			// resolution list differently.
			m_windowModeCombobox.ItemSelected += HandleAdapterChange;

			var recommendedAspectRatio = MyVideoSettingsManager.GetRecommendedAspectRatio(settings.AdapterIndex);
			var recommendedAspectRatioTextBuilder = new StringBuilder();
			recommendedAspectRatioTextBuilder.AppendFormat(MyTexts.GetString(MyCommonTexts.RecommendedAspectRatio), recommendedAspectRatio.TextShort);
			// These two legend lines explain the " *" and " ***" suffixes that UpdateResolutions
			// appends to item labels.
			var recommendedAspectRatioText = string.Format("*** {0}", recommendedAspectRatioTextBuilder);
            m_resolutionCombobox = CreateCombobox(MyCommonTexts.VideoMode, MyCommonTexts.ToolTipVideoOptionsVideoMode, string.Format("* {0}", MyTexts.GetString(MyCommonTexts.UnsupportedAspectRatio)), recommendedAspectRatioText);

			// Called only after m_resolutionCombobox exists, since UpdateResolutions returns at
			// once while it is null.
			UpdateResolutions(settings);

			m_captureMouseCheckbox = CreateCheckbox(MyCommonTexts.CaptureMouse, MyCommonTexts.ToolTipVideoOptionsCaptureMouse);
			m_captureMouseCheckbox.IsChecked = settings.CaptureMouse;

			m_vsyncCheckbox = CreateCheckbox(MyCommonTexts.VerticalSync, MyCommonTexts.ToolTipVideoOptionsVerticalSync);
			m_vsyncCheckbox.IsChecked = settings.VSync;
		}

		/// <summary>
		/// Rebuilds the resolution list for the adapter and window mode in settings, then selects
		/// the entry closest to the back buffer size in settings. settings.AdapterIndex must be a
		/// valid position in Adapters.
		/// </summary>
		private void UpdateResolutions(MyDisplayOptionsData settings)
		{
			if (m_resolutionCombobox == null)
				return;
			m_resolutionCombobox.ClearItems();

			var selectedAdapter = MyVideoSettingsManager.Adapters[settings.AdapterIndex];
			foreach (var displayMode in selectedAdapter.SupportedDisplayModes)
			{
				var resolution = new Vector2I(displayMode.Width, displayMode.Height);
				var isAdditionToList = true;
				// In windowed mode a display mode is kept only if GetFixedWindowResolution returns
				// it unchanged; the other modes keep every supported display mode.
				if (settings.WindowMode == MyWindowModeEnum.Window)
				{
					var availableWindowedResolution = MyRenderProxyUtils.GetFixedWindowResolution(resolution, selectedAdapter);
					if (resolution != availableWindowedResolution)
						isAdditionToList = false;
				}
				if (!isAdditionToList)
					continue;
				var recommendedAspectRatio = MyVideoSettingsManager.GetRecommendedAspectRatio(settings.AdapterIndex);
				var resolutionAspectRatioEnum = MyVideoSettingsManager.GetClosestAspectRatio((float)resolution.X / resolution.Y);
				var resolutionAspectRatio = MyVideoSettingsManager.GetAspectRatio(resolutionAspectRatioEnum);
				var resolutionAspectRatioText = resolutionAspectRatio.TextShort;
				// Unsupported ratios get " *", a supported ratio equal to the adapter's
				// recommended one gets " ***", and other supported ratios get no suffix.
				var unsupportedAspectRatioText = resolutionAspectRatio.IsSupported
					? (resolutionAspectRatioEnum == recommendedAspectRatio.AspectRatioEnum ? " ***" : "")
					: " *";
				var resolutionKey = GetResolutionKey(resolution);
				if (m_resolutionCombobox.TryGetItemByKey(resolutionKey) == null)  // Only one of each resolution.  Prevents some of the duplicate resolutions.
					m_resolutionCombobox.AddItem(GetResolutionKey(resolution), new StringBuilder($"{resolution.X} x {resolution.Y} - {resolutionAspectRatioText}{unsupportedAspectRatioText}"));
			}

			// The previous size may be missing from the rebuilt list, so SelectResolution falls
			// back to the nearest entry by pixel count.
			SelectResolution(new Vector2I(settings.BackBufferWidth, settings.BackBufferHeight));
		}

		/// <summary>
		/// Reads CurrentSettings, so the new adapter or mode comes from the controls and the target
		/// size from the resolution still selected, which is kept if it is still listed.
		/// </summary>
		private void HandleAdapterChange(MyGuiControlCombobox combobox, long selectedItemKey)
		{
			UpdateResolutions(CurrentSettings);
		}

		protected override bool SaveData()
		{
			MyDisplayOptionsData actualSettings = CurrentSettings;

            var currentConfig = MyVideoSettingsManager.CurrentDeviceSettings;

			// The adapter goes into NewAdapterOrdinal, while CurrentSettings reads AdapterOrdinal
			// when no control exists.
			currentConfig.NewAdapterOrdinal = actualSettings.AdapterIndex;
			currentConfig.WindowMode = actualSettings.WindowMode;
			currentConfig.BackBufferWidth = actualSettings.BackBufferWidth;
			currentConfig.BackBufferHeight = actualSettings.BackBufferHeight;
			currentConfig.VSync = actualSettings.VSync;

			// On a failed apply nothing below runs: device settings, mouse capture and config stay
			// unsaved, base.SaveData is skipped and false is returned.
			if (MyVideoSettingsManager.Apply(currentConfig) == MyVideoSettingsManager.ChangeResult.Failed)
				return false;

			MyVideoSettingsManager.SaveCurrentSettings();

			// Mouse capture is not part of the device settings, so it goes to the game config and
			// is applied right away, before the config is saved.
			MySandboxGame.Config.CaptureMouse = actualSettings.CaptureMouse;
			MySandboxGame.Static.UpdateMouseCapture();
			MySandboxGame.Config.Save();

			MyRenderProxy.WaitOneFrame();

			return base.SaveData();
		}

		/// <summary>
		/// Puts the controls back to oldSettings; the resolution is matched against whatever list
		/// is current, so the nearest entry may be picked instead.
		/// </summary>
		protected override void RestoreSettings(MyDisplayOptionsData oldSettings)
		{
			base.RestoreSettings(oldSettings);

			m_videoAdapterCombobox.SelectItemByIndex(oldSettings.AdapterIndex);
			m_windowModeCombobox.SelectItemByKey((int)oldSettings.WindowMode);
			SelectResolution(new Vector2I(oldSettings.BackBufferWidth, oldSettings.BackBufferHeight));
			m_captureMouseCheckbox.IsChecked = oldSettings.CaptureMouse;
			m_vsyncCheckbox.IsChecked = oldSettings.VSync;
		}

		protected override void DisplaySavingError()
		{
			MyMessageBox.Show(MyCommonTexts.SorryButSelectedSettingsAreNotSupportedByYourHardware, MyCommonTexts.MessageBoxCaptionError, MyMessageBoxButtons.OK, MyMessageBoxIcon.Error, MyMessageBoxDefaultButton.Button1, null);
		}

		#region Combobox Item Selection

		/// <summary>
		/// Packs width into the high 32 bits and height into the low 32, e.g. 1920 x 1080 becomes
		/// 1920 * 2^32 + 1080. Height must not be negative, since the cast would sign-extend into
		/// the width bits.
		/// </summary>
		private long GetResolutionKey(Vector2I resolution)
		{
			return (long)resolution.X << 32 | (long)(resolution.Y);
		}

		private Vector2I GetResolutionFromKey(long key)
		{
			// Shifts out the width and masks the low 32 bits for the height, undoing
			// GetResolutionKey.
			return new Vector2I((int)(key >> 32), (int)(key & 0x00000000FFFFFFFF));
		}

		/// <summary>
		/// Picks the exact size if it is listed, otherwise the item with the nearest pixel count.
		/// For 1920 x 1080 (2,073,600 pixels) with 1600 x 900 and 2560 x 1440 listed, the
		/// differences are 633,600 and 1,612,800, so 1600 x 900 wins. On a tie the earlier item
		/// stays.
		/// </summary>
		private void SelectResolution(Vector2I resolution)
		{
			// From the list of current displaymodes find one with the smallest resolution difference 
			var differenceInPixels = Int32.MaxValue;
			var resultResolution = resolution; // start by asuming the result is the one we want.  Unless we find a better one.
			for (long i = 0; i < m_resolutionCombobox.GetItemsCount(); i++)
			{
				var item = m_resolutionCombobox.GetItemByIndex((int)i);
				var newResolution = GetResolutionFromKey(item.Key);
				if (newResolution == resolution) // We found the exact resolution.  Quit early with the smallest possible difference
				{
					resultResolution = resolution;
					break;
				}
				// Only area counts, so two sizes with the same pixel count but different shapes
				// are equally close.
				var currentDifference = Math.Abs(newResolution.X * newResolution.Y - resolution.X * resolution.Y);
				if (currentDifference < differenceInPixels) // this one is closer to the target resolution.  Remember it
				{
					differenceInPixels = currentDifference;
					resultResolution = newResolution;
				}
			}
			m_resolutionCombobox.SelectItemByKey(GetResolutionKey(resultResolution));
		}

		#endregion
	}
}
