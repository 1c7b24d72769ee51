/*
 * Holds the audio options as a value struct and edits them on a screen of three volume sliders and
 * three checkboxes. CurrentSettings reads each control once it exists and reads
 * MySandboxGame.Config before that, and RecreateControls, the change handlers and SaveData all go
 * through it. Moving a slider or toggling the voice chat or advanced audio checkbox pushes the
 * whole snapshot to MyAudio.Static at once as a live preview. SaveData writes the snapshot to the
 * config and saves it before applying it, and closing the screen reapplies CachedSettings from the
 * base class.
 */
using Medieval.GameSystems;
using Sandbox;
using Sandbox.Game.GUI;
using Sandbox.Game.Screens;
using Sandbox.Game.World;
using Sandbox.Graphics.GUI;
using System;
using VRage;
using VRage.Audio;
using VRage.Game;
using VRage.Utils;
using VRageMath;
using MyRenderProxy = VRageRender.MyRenderProxy;

namespace Medieval.GUI.MainMenu.Options
{
    /// <summary>
    /// Snapshot of every audio option; Equals compares all six fields one by one and returns false
    /// at the first difference.
    /// </summary>
    public struct MyAudioOptionsData : IEquatable<MyAudioOptionsData>
    {
        /// <summary>
        /// Volumes set through the sliders stay within 0 to 1, but values read from the config are
        /// used as they are.
        /// </summary>
        public float SoundVolume; 
        public float MusicVolume;
        public float VoiceChatVolume;
        public bool EnableVoiceChat;
        public bool MuteWhenInactive;
        public bool EnableAdvancedAudio;

        /// <summary>
        /// Floats are compared with !=, so a NaN volume makes a snapshot unequal even to itself.
        /// </summary>
        public bool Equals(MyAudioOptionsData other)
        {
            if (this.SoundVolume != other.SoundVolume)
                return false;
            if (this.MusicVolume != other.MusicVolume)
                return false;
            if (this.VoiceChatVolume != other.VoiceChatVolume)
                return false;
            if (this.EnableVoiceChat != other.EnableVoiceChat)
                return false;
            if (this.MuteWhenInactive != other.MuteWhenInactive)
                return false;
            if (this.EnableAdvancedAudio != other.EnableAdvancedAudio)
                return false;

            return true;
        }
    }

    public class MyAudioOptionsScreen : MyOptionsScreenBase<MyAudioOptionsData>
    {
        private MyGuiControlSlider m_soundVolumeSlider;
        private MyGuiControlSlider m_musicVolumeSlider;
        private MyGuiControlSlider m_voiceChatVolumeSlider;

        private MyGuiControlCheckbox m_enableVoiceChatCheckbox;
        private MyGuiControlCheckbox m_enableAdvancedAudioCheckbox;
        private MyGuiControlCheckbox m_muteWhenInactiveCheckbox;

        /// <summary>
        /// Builds a fresh snapshot on every read. During the first RecreateControls all fields are
        /// still null, so the screen starts from the saved config. On a later RecreateControls the
        /// old controls still hold the user's edits, and those edits carry over to the new
        /// controls.
        /// </summary>
        protected override MyAudioOptionsData CurrentSettings
        {
            get
            {
                MyAudioOptionsData settings = new MyAudioOptionsData();

                if (m_soundVolumeSlider != null)
                    settings.SoundVolume = m_soundVolumeSlider.Value;
                else
                    settings.SoundVolume = MySandboxGame.Config.GameVolume;

                if (m_musicVolumeSlider != null)
                    settings.MusicVolume = m_musicVolumeSlider.Value;
                else
                    settings.MusicVolume = MySandboxGame.Config.MusicVolume;

                if (m_voiceChatVolumeSlider != null)
                    settings.VoiceChatVolume = m_voiceChatVolumeSlider.Value;
                else
                    settings.VoiceChatVolume = MySandboxGame.Config.VoiceChatVolume;

                if (m_enableVoiceChatCheckbox != null)
                    settings.EnableVoiceChat = m_enableVoiceChatCheckbox.IsChecked;
                else
                    settings.EnableVoiceChat = MySandboxGame.Config.EnableVoiceChat;

                if (m_enableAdvancedAudioCheckbox != null)
                    settings.EnableAdvancedAudio = m_enableAdvancedAudioCheckbox.IsChecked;
                else
                    settings.EnableAdvancedAudio = MySandboxGame.Config.EnableAdvancedAudio;

                if (m_muteWhenInactiveCheckbox != null)
                    settings.MuteWhenInactive = m_muteWhenInactiveCheckbox.IsChecked;
                else
                    settings.MuteWhenInactive = MySandboxGame.Config.EnableMuteWhenNotInFocus;

                return settings;
            }
        }

        public override string GetFriendlyName()
        {
            return "Audio Options";
        }

        public MyAudioOptionsScreen()
            : base(MyCommonTexts.ScreenCaptionAudioOptions, new Vector2(900, 540) / MyGuiConstants.GUI_OPTIMAL_SIZE, 0.3f)
        {
            // Builds the controls right away, so from here on CurrentSettings reads the controls
            // rather than the config.
            RecreateControls(true);
        }

        protected override void OnClosed()
        {
            base.OnClosed();

            // Runs after the base close logic, so the live audio ends at CachedSettings rather
            // than at whatever the sliders last previewed.
            UpdateAudio(CachedSettings);
        }

        public override void RecreateControls(bool constructor)
        {
            base.RecreateControls(constructor);

            // Read before the fields are reassigned below, so it sees the previous controls, or
            // the config on the first call.
            var settings = CurrentSettings;

            m_soundVolumeSlider = CreateSlider(MyCommonTexts.GameVolume, MyStringId.NullOrEmpty);
            m_soundVolumeSlider.MinValue = 0.0f;
            m_soundVolumeSlider.MaxValue = 1.0f;
            // The slider's default is the value the screen opened with, not a fixed level; all
            // three volume sliders share the 0 to 1 range.
            m_soundVolumeSlider.DefaultValue = settings.SoundVolume;
            m_soundVolumeSlider.Value = settings.SoundVolume;
            // Every slider change previews the full snapshot on the audio system; nothing reaches
            // the config until SaveData.
            m_soundVolumeSlider.ValueChanged += HandleSliderValueChanged;
            this.FocusedControl = m_soundVolumeSlider;

            m_musicVolumeSlider = CreateSlider(MyCommonTexts.MusicVolume, MyStringId.NullOrEmpty);
            m_musicVolumeSlider.MinValue = 0.0f;
            m_musicVolumeSlider.MaxValue = 1.0f;
            m_musicVolumeSlider.DefaultValue = settings.MusicVolume;
            m_musicVolumeSlider.Value = settings.MusicVolume;
            m_musicVolumeSlider.ValueChanged += HandleSliderValueChanged;

            m_voiceChatVolumeSlider = CreateSlider(MyCommonTexts.VoiceChatVolume, MyStringId.NullOrEmpty);
            m_voiceChatVolumeSlider.MinValue = 0.0f;
            m_voiceChatVolumeSlider.MaxValue = 1.0f;
            m_voiceChatVolumeSlider.DefaultValue = settings.VoiceChatVolume;
            m_voiceChatVolumeSlider.Value = settings.VoiceChatVolume;
            m_voiceChatVolumeSlider.ValueChanged += HandleSliderValueChanged;

            m_enableVoiceChatCheckbox = CreateCheckbox(MyCommonTexts.EnableVoiceChat, MyCommonTexts.TooltipEnableVoiceChat);
            m_enableVoiceChatCheckbox.IsChecked = settings.EnableVoiceChat;
            m_enableVoiceChatCheckbox.OnCheckedChanged += HandleCheckboxChange;

            m_enableAdvancedAudioCheckbox = CreateCheckbox(MyMedievalTexts.AudioOptions_EnableAdvancedAudio, MyMedievalTexts.AudioOptions_EnableAdvancedAudio_Tooltip);
            m_enableAdvancedAudioCheckbox.IsChecked = settings.EnableAdvancedAudio;
            m_enableAdvancedAudioCheckbox.OnCheckedChanged += HandleCheckboxChange;

            m_muteWhenInactiveCheckbox = CreateCheckbox(MyCommonTexts.MuteWhenNotInFocus, MyCommonTexts.TooltipMuteWhenNotInFocus);
            // This checkbox gets no change handler, and UpdateAudio never reads MuteWhenInactive,
            // so toggling it takes effect only through the config written by SaveData.
            m_muteWhenInactiveCheckbox.IsChecked = settings.MuteWhenInactive;
        }

        /// <summary>
        /// Both handlers ignore which control fired and rebuild the whole snapshot, so one change
        /// reapplies every volume and flag.
        /// </summary>
        private void HandleCheckboxChange(MyGuiControlCheckbox checkbox)
        {
            UpdateAudio(CurrentSettings);
        }

        private void HandleSliderValueChanged(MyGuiControlSliderBase obj)
        {
            UpdateAudio(CurrentSettings);
        }

        protected override bool SaveData()
        {
            var settings = CurrentSettings;

            MySandboxGame.Config.GameVolume = settings.SoundVolume;
            MySandboxGame.Config.MusicVolume = settings.MusicVolume;
            MySandboxGame.Config.VoiceChatVolume = settings.VoiceChatVolume;
            MySandboxGame.Config.EnableVoiceChat = settings.EnableVoiceChat;
            MySandboxGame.Config.EnableMuteWhenNotInFocus = settings.MuteWhenInactive;

            // Captured before the overwrite so the check below can tell whether advanced audio was
            // actually toggled.
            var oldUseSharpAudio = MySandboxGame.Config.EnableAdvancedAudio;
            MySandboxGame.Config.EnableAdvancedAudio = settings.EnableAdvancedAudio;

            // Config.Save runs before the live audio is updated and before the base save.
            MySandboxGame.Config.Save();

            UpdateAudio(settings);

            var result = base.SaveData();

            // Only a change of the advanced audio flag shows this warning box, and its callback
            // calls MySandboxGame.ExitThreadSafe; the result of base.SaveData is returned in both
            // cases.
            if(oldUseSharpAudio != settings.EnableAdvancedAudio)
            {
                MyMessageBox.Show(MyMedievalTexts.AudioOptions_EnableAdvancedAudio_Restart_Message,
                    MyMedievalTexts.AudioOptions_EnableAdvancedAudio_Restart_Caption,
                    MyMessageBoxButtons.OK, MyMessageBoxIcon.WARNING, MyMessageBoxDefaultButton.BUTTON1,
                    x => MySandboxGame.ExitThreadSafe());
            }
            return result;
        }

        /// <summary>
        /// Applies one snapshot to MyAudio.Static. The single SoundVolume drives both the game and
        /// HUD volumes, so 0.4 sets VolumeGame and VolumeHud to 0.4.
        /// </summary>
        private void UpdateAudio(MyAudioOptionsData settings)
        {
            MyAudio.Static.VolumeGame = settings.SoundVolume;
            MyAudio.Static.VolumeHud = settings.SoundVolume;
            MyAudio.Static.VolumeMusic = settings.MusicVolume;
            MyAudio.Static.VolumeVoiceChat = settings.VoiceChatVolume;
            MyAudio.Static.EnableVoiceChat = settings.EnableVoiceChat;
            MyAudio.Static.EnableAdvancedAudio = settings.EnableAdvancedAudio;
        }
    }
}
