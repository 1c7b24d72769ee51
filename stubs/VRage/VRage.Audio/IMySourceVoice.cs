// Stand-in for the engine's VRage.Audio: source voices, output voices, filters and reverb parameters as plain data; nothing is played.
using System;

namespace VRage.Audio
{
    public enum MyTargetVoice
    {
        EnvironmentVoice,
        MusicVoice,
        HudVoice,
    }

    public enum MyFilterType
    {
        Off,
        LowPass,
        BandPass,
        HighPass,
        Notch,
    }

    public interface IMySourceVoice
    {
        bool IsPlaying { get; }
        float VolumeMultiplier { get; set; }
        float Volume { get; }
        float DistanceToListener { get; }
        MyCueId CueEnum { get; }
        event Action<IMySourceVoice> StoppedPlaying;
        void SetVolume(float value);
        void SetFilter(MyFilterType type, float frequency, float oneOverQ);
        void Stop(bool force = false);
    }

    public class MyReverbParameters
    {
        public float WetDryMix;
        public uint ReflectionsDelay;
        public byte ReverbDelay;
        public byte RearDelay;
        public byte SideDelay;
        public byte PositionLeft;
        public byte PositionRight;
        public byte PositionMatrixLeft;
        public byte PositionMatrixRight;
        public byte EarlyDiffusion;
        public byte LateDiffusion;
        public byte LowEQGain;
        public byte LowEQCutoff;
        public byte HighEQGain;
        public byte HighEQCutoff;
        public float RoomFilterFreq;
        public float RoomFilterMain;
        public float RoomFilterHF;
        public float ReflectionsGain;
        public float ReverbGain;
        public float DecayTime;
        public float Density;
        public float RoomSize;
        public bool DisableLateField;
    }
}
