/*
 * Shows the general game settings screen: language, worker thread count, interaction and tutorial
 * hint modes and several on/off switches, all backed by MySandboxGame.Config. CurrentSettings
 * reads each value from its control once that control exists and from the config before that;
 * RecreateControls takes its starting values from this read, and SaveData writes them back. Saving
 * makes the language current at once, sets workers up again only when the thread count changed,
 * and starts or stops analytics only when tracking consent flips. It then saves the config and
 * hands over to the base screen.
 */
using System;
using Sandbox;
using Sandbox.Engine.Analytics;
using Sandbox.Game;
using Sandbox.Game.GUI;
using Sandbox.Game.Localization;
using Sandbox.Graphics.GUI;
using VRage;
using VRage.Utils;
using VRageMath;
using System.Text;
using Medieval.GUI.MainMenu;
using MedievalEngineers.Game.Utils;

namespace Medieval.GUI.MainMenu.Options
{
	/// <summary>
	/// Snapshot of the game choices. Equals compares all ten fields one by one, so a new field must
	/// be added there too, or changes to it go unnoticed.
	/// </summary>
	public struct MyGameOptionsData : IEquatable<MyGameOptionsData>
	{
		public MyLanguagesEnum Language;
		public int WorkerThreads;
		public CrosshairVisibilityFlags CrosshairVisibility;
		public TutorialSetting Tutorial;
		public bool ShowCrosshair;
		public bool CompressSaveGames;
		public bool ShowPlayerNamesOnHud;
		public bool ReleasingAltResetsCamera;
		public bool GDPRConsent;
        public bool EnableDiscord;

        /// <inheritdoc />
		public bool Equals(MyGameOptionsData other)
		{
			if (Language != other.Language)
				return false;
			if (WorkerThreads != other.WorkerThreads)
				return false;
			if (CrosshairVisibility != other.CrosshairVisibility)
				return false;
			if (Tutorial != other.Tutorial)
				return false;
			if (ShowCrosshair != other.ShowCrosshair)
				return false;
			if (CompressSaveGames != other.CompressSaveGames)
				return false;
			if (ShowPlayerNamesOnHud != other.ShowPlayerNamesOnHud)
				return false;
			if (ReleasingAltResetsCamera != other.ReleasingAltResetsCamera)
				return false;
            if (GDPRConsent != other.GDPRConsent)
                return false;
            if (EnableDiscord != other.EnableDiscord)
                return false;

            return true;
		}
	}

	public class MyGameOptionsScreen : MyOptionsScreenBase<MyGameOptionsData>
	{
		private MyGuiControlCombobox m_languageCombobox;
		private MyGuiControlSlider m_workerThreadsSlider;
		private MyGuiControlCombobox m_interactionHintsCombobox;
		private MyGuiControlCombobox m_tutorialHintsCombobox;
		private MyGuiControlCheckbox m_showCrosshairCheckbox;
		private MyGuiControlCheckbox m_compressSaveCheckbox;
		private MyGuiControlCheckbox m_showPlayernamesCheckbox;
		private MyGuiControlCheckbox m_resetCameraCheckbox;
		private MyGuiControlCheckbox m_gdprConsentCheckbox;
		private MyGuiControlCheckbox m_enableDiscordCheckbox;

		/// <summary>
		/// Each field falls back to its config value while its control is null, as before the first
		/// RecreateControls. On later rebuilds the old controls are still referenced, so their
		/// pending values are kept.
		/// </summary>
		protected override MyGameOptionsData CurrentSettings
		{
			get
			{
				MyGameOptionsData data = new MyGameOptionsData();

				if (m_languageCombobox != null)  // m_languageCombobox is null the first time the screen is created
				{
					data.Language = (MyLanguagesEnum)m_languageCombobox.GetSelectedKey();
				}
				else
				{
					data.Language = MySandboxGame.Config.Language;
				}

				if (m_workerThreadsSlider != null)  // m_workerThreadsSlider is null the first time the screen is created
				{
					// The slider holds a float, and the cast truncates toward zero, e.g. 3.7
					// becomes 3.
					data.WorkerThreads = (int)m_workerThreadsSlider.Value;
				}
				else
				{
					data.WorkerThreads = MySandboxGame.Config.WorkerThreads;
				}

				if (m_interactionHintsCombobox != null)  // m_interactionHintsCombobox is null the first time the screen is created
				{
					data.CrosshairVisibility = (CrosshairVisibilityFlags)m_interactionHintsCombobox.GetSelectedKey();
				}
				else
				{
					data.CrosshairVisibility = MySandboxGame.Config.CrosshairVisibility;
				}

				if (m_tutorialHintsCombobox != null)  // m_tutorialHintsCombobox is null the first time the screen is created
				{
					data.Tutorial = (TutorialSetting)m_tutorialHintsCombobox.GetSelectedKey();
				}
				else
				{
					data.Tutorial = MySandboxGame.Config.Tutorial;
				}

				if (m_showCrosshairCheckbox != null)  // m_showCrosshairCheckbox is null the first time the screen is created
				{
					data.ShowCrosshair = m_showCrosshairCheckbox.IsChecked;
				}
				else
				{
					data.ShowCrosshair = MySandboxGame.Config.ShowCrosshair;
				}

				if (m_compressSaveCheckbox != null)  // m_compressSaveCheckbox is null the first time the screen is created
				{
					data.CompressSaveGames = m_compressSaveCheckbox.IsChecked;
				}
				else
				{
					data.CompressSaveGames = MySandboxGame.Config.CompressSaveGames;
				}

				if (m_showPlayernamesCheckbox != null)  // m_showPlayernamesCheckbox is null the first time the screen is created
				{
					data.ShowPlayerNamesOnHud = m_showPlayernamesCheckbox.IsChecked;
				}
				else
				{
					data.ShowPlayerNamesOnHud = MySandboxGame.Config.ShowPlayerNamesOnHud;
				}

				if (m_resetCameraCheckbox != null)  // m_resetCameraCheckbox is null the first time the screen is created
				{
					data.ReleasingAltResetsCamera = m_resetCameraCheckbox.IsChecked;
				}
				else
				{
					data.ReleasingAltResetsCamera = MySandboxGame.Config.ReleasingAltResetsCamera;
				}

				if (m_gdprConsentCheckbox != null)  // m_gdprConsentCheckbox is null the first time the screen is created
				{
					data.GDPRConsent = m_gdprConsentCheckbox.IsChecked;
				}
				else
				{
					data.GDPRConsent = MySandboxGame.Config.GDPRConsent.Value;
				}

                if (m_enableDiscordCheckbox != null)
                {
                    data.EnableDiscord = m_enableDiscordCheckbox.IsChecked;
                }
                else
                {
                    data.EnableDiscord = MySandboxGame.Config.EnableDiscord;
                }

				return data;
			}
		}

        public override string GetFriendlyName()
		{
            return "Game Options";
        }

		/// <summary>
		/// Controls are built at once, so the screen is complete as soon as it is constructed.
		/// </summary>
		public MyGameOptionsScreen()
			: base(title: MyCommonTexts.ScreenCaptionGameOptions,
				   size: new Vector2(1050, 810) / MyGuiConstants.GUI_OPTIMAL_SIZE,
				   controlWidth: 0.3f)
		{
			RecreateControls(true);
		}

		public override void RecreateControls(bool constructor)
		{
			base.RecreateControls(constructor);

			// Read before any field is reassigned below, so values come from the config on first
			// creation and from the old controls afterwards.
			MyGameOptionsData settings = CurrentSettings;

            m_languageCombobox = CreateCombobox(MyCommonTexts.Language, MyStringId.NullOrEmpty, new[] { MyTexts.GetString(MyCommonTexts.ScreenOptionsGame_LocalizationWarning) });

			// "editor only" languages might break things for some users.
			// always hide. Either show all languages, or none.
			foreach (int lc_val in MyLanguage.SupportedLanguages)
            {
                // The same integer indexes MyTexts.Languages and becomes the item key, so the
                // selected key casts straight back to MyLanguagesEnum.
                MyTexts.LanguageDescription language = MyTexts.Languages[lc_val];
                var languageName = language.Name;

			    // Languages flagged as community-localized get " *" after their name.
			    if (language.IsCommunityLocalized)
				    languageName = languageName + " *";

				m_languageCombobox.AddItem(lc_val, languageName, null);
			}

			// Items end up ordered by their numeric language key, not by display name.
			m_languageCombobox.CustomSortItems((a, b) => a.Key.CompareTo(b.Key));

			m_languageCombobox.SelectItemByKey((int)settings.Language);

			FocusedControl = m_languageCombobox;

			// The slider runs from 1 to the logical processor count. Its default leaves two
			// processors free but never drops below 1: 8 processors give 6, and 2 processors give
			// Math.Max(1, 0) = 1.
			m_workerThreadsSlider = CreateSlider(MyCommonTexts.ScreenOptionsGame_WorkerThreads, MyCommonTexts.ScreenOptionsGame_WorkerThreads_Tooltip, "{0}");
			m_workerThreadsSlider.MinValue = 1;
			m_workerThreadsSlider.MaxValue = Environment.ProcessorCount;
			m_workerThreadsSlider.DefaultValue = (float)Math.Max(1, Environment.ProcessorCount - 2);
			m_workerThreadsSlider.IntValue = true;
			// Set after the bounds, so the stored thread count is applied against the final range.
			m_workerThreadsSlider.Value = (float)settings.WorkerThreads;

			// Item keys are the enum values, so CurrentSettings casts the selected key straight
			// back to CrosshairVisibilityFlags; the tutorial box below works the same way with
			// TutorialSetting.
			m_interactionHintsCombobox = CreateCombobox(MyMedievalTexts.GameOptions_InteractionHints, MyMedievalTexts.InteractionHint_Setting_Tooltip);
			m_interactionHintsCombobox.AddItem((int)CrosshairVisibilityFlags.None, MyMedievalTexts.InteractionHint_Setting_None, toolTip: MyMedievalTexts.InteractionHint_Setting_None_Tooltip);
			m_interactionHintsCombobox.AddItem((int)CrosshairVisibilityFlags.Icons, MyMedievalTexts.InteractionHint_Setting_IconsOnly, toolTip: MyMedievalTexts.InteractionHint_Setting_IconsOnly_Tooltip);
			m_interactionHintsCombobox.AddItem((int)CrosshairVisibilityFlags.Text, MyMedievalTexts.InteractionHint_Setting_TextOnly, toolTip: MyMedievalTexts.InteractionHint_Setting_TextOnly_Tooltip);
			m_interactionHintsCombobox.AddItem((int)CrosshairVisibilityFlags.IconsAndText, MyMedievalTexts.InteractionHint_Setting_IconsAndText, toolTip: MyMedievalTexts.InteractionHint_Setting_IconsAndText_Tooltip);
			m_interactionHintsCombobox.SelectItemByKey((int)settings.CrosshairVisibility);

			m_tutorialHintsCombobox = CreateCombobox(MyMedievalTexts.GameOptions_Tutorial, MyMedievalTexts.GameOptionsToolTip_Tutorial);
			m_tutorialHintsCombobox.AddItem((int)TutorialSetting.Once, MyMedievalTexts.GameOptionsToolTip_Tutorial_Once, toolTip: MyMedievalTexts.GameOptionsToolTip_Tutorial_Once_Tooltip);
			m_tutorialHintsCombobox.AddItem((int)TutorialSetting.Always, MyMedievalTexts.GameOptionsToolTip_Tutorial_Always, toolTip: MyMedievalTexts.GameOptionsToolTip_Tutorial_Always_Tooltip);
			m_tutorialHintsCombobox.AddItem((int)TutorialSetting.Ask, MyMedievalTexts.GameOptionsToolTip_Tutorial_Ask, toolTip: MyMedievalTexts.GameOptionsToolTip_Tutorial_Ask_Tooltip);
			m_tutorialHintsCombobox.AddItem((int)TutorialSetting.Never, MyMedievalTexts.GameOptionsToolTip_Tutorial_Never, toolTip: MyMedievalTexts.GameOptionsToolTip_Tutorial_Never_Tooltip);
			m_tutorialHintsCombobox.SelectItemByKey((int)settings.Tutorial);

			m_showCrosshairCheckbox = CreateCheckbox(MyCommonTexts.ShowCrosshair, MyCommonTexts.ToolTipGameOptionsShowCrosshair);
			m_showCrosshairCheckbox.IsChecked = settings.ShowCrosshair;

			m_compressSaveCheckbox = CreateCheckbox(MyCommonTexts.CompressSaveGames, MyCommonTexts.ToolTipGameOptionsCompressSaveGames);
			m_compressSaveCheckbox.IsChecked = settings.CompressSaveGames;

			m_showPlayernamesCheckbox = CreateCheckbox(MyCommonTexts.ScreenOptionsGame_ShowPlayerNames, MyCommonTexts.ToolTipGameOptionsShowPlayerNames);
			m_showPlayernamesCheckbox.IsChecked = settings.ShowPlayerNamesOnHud;

			m_resetCameraCheckbox = CreateCheckbox(MyCommonTexts.ScreenOptionsGame_ReleasingAltResetsCamera, MyCommonTexts.ToolTipGameOptionsReleasingAltResetsCamera);
			m_resetCameraCheckbox.IsChecked = settings.ReleasingAltResetsCamera;

			// Unchecking this and saving withdraws tracking consent, which SaveData handles
			// through the analytics manager.
			m_gdprConsentCheckbox = CreateCheckbox(MyCommonTexts.GDPR_Options_Tracking, MyCommonTexts.GDPR_Options_Tracking_Tooltip);
			m_gdprConsentCheckbox.IsChecked = settings.GDPRConsent;

            m_enableDiscordCheckbox = CreateCheckbox(MyMedievalTexts.GameOptions_EnableDiscord, MyMedievalTexts.GameOptions_EnableDiscord_Tooltip);
            m_enableDiscordCheckbox.IsChecked = settings.EnableDiscord;
        }

		protected override bool SaveData()
		{
			MyGameOptionsData actualSettings = CurrentSettings;

			MySandboxGame.Config.Language = actualSettings.Language;
			// The language is both stored in the config and made current in MyLanguage here.
			MyLanguage.CurrentLanguage = actualSettings.Language;

			// Computed before the next line overwrites the config, since after that the two values
			// would always match.
			bool restartNeeded = MySandboxGame.Config.WorkerThreads != actualSettings.WorkerThreads;
			MySandboxGame.Config.WorkerThreads = actualSettings.WorkerThreads;
			MySandboxGame.Config.CrosshairVisibility = actualSettings.CrosshairVisibility;
			MySandboxGame.Config.Tutorial = actualSettings.Tutorial;
			MySandboxGame.Config.ShowCrosshair = actualSettings.ShowCrosshair;
			MySandboxGame.Config.CompressSaveGames = actualSettings.CompressSaveGames;
			MySandboxGame.Config.ShowPlayerNamesOnHud = actualSettings.ShowPlayerNamesOnHud;
			MySandboxGame.Config.ReleasingAltResetsCamera = actualSettings.ReleasingAltResetsCamera;

			// Consent work runs only when the value actually changes. GDPRConsentSent is cleared
			// before TrySendConsent runs, so the new choice is marked as not yet sent.
			if (MySandboxGame.Config.GDPRConsent != actualSettings.GDPRConsent)
			{
				MySandboxGame.Config.GDPRConsent = actualSettings.GDPRConsent;
				MySandboxGame.Config.GDPRConsentSent = false;

                MyMainMenuScreen.TrySendConsent();

                // Withdrawn consent flushes and disposes the analytics manager. Granted consent
                // builds a tracker from the game version and the "gameanalytics" access token,
                // registers it and initialises the events.
                if (!MySandboxGame.Config.GDPRConsent.Value)
					MyAnalyticsManager.Instance.FlushAndDispose();  // Without this the analytics timer will run and trigger a send.
				else
				{
                    var gameVersion = MyPerGameSettings.BasicGameInfo.GameVersion.ToString();

				    MyGameAnalytics tracker = MyGameAnalytics.GetOrCreateInstance(MyMedievalAnalytics.Instance.GetAccessToken("gameanalytics"), gameVersion);
                    MyAnalyticsManager.Instance.RegisterAnalyticsTracker(tracker);
                    MyAnalyticsHelper.Instance.InitializeAfterGDPRConsent();  // Create the events.  The timer will trigger a flush and send.
				}
			}

            MySandboxGame.Config.EnableDiscord = actualSettings.EnableDiscord;

			// Workers are set up again only when the count changed; an unchanged count skips
			// SetupWorkers.
			if (restartNeeded)
			{
				MySandboxGame.SetupWorkers();
			}

			// Saved only after every field, EnableDiscord and the consent flag included, has been
			// written. The base screen then finishes the save, and this method itself never
			// returns false.
			MySandboxGame.Config.Save();

			return base.SaveData();
		}
	}
}
