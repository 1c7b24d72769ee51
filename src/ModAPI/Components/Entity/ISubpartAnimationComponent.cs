/*
 * Mod-facing control over a component's animations: play one by name from a start time, query or
 * stop playback, adjust speed and time, and subscribe to named events.
 */
using VRage.Utils;

namespace Medieval.ModAPI.Components.Entity;

public delegate void OnEventTriggeredDelegate(string eventName);

public interface IMySubpartAnimationComponent
{
    float PlaybackSpeed { get; set; }

    string ActiveAnimation { get; }
    float ActiveAnimationTime { get; set; }
    float ActiveAnimationDuration { get; }

    bool PlayAnimation(string name, float time = 0f);
    bool IsPlayingAnimation(string name = null);
    void StopAnimation(string name = null);

    void RegisterForEvents(OnEventTriggeredDelegate eventDelegate);
    void UnregisterForEvents(OnEventTriggeredDelegate eventDelegate);
}
