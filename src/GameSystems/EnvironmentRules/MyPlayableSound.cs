/*
 * Describes a sound to play, with an urgency, a cue and a transition duration.
 */
using System;
using VRage.Audio;
using VRage.ObjectBuilders.Definitions;

namespace Medieval.GameSystems.EnvironmentRules
{
	public class MyPlayableSound
	{
		public int Urgency { get; internal set; }
		public MyCueId Cue { get; internal set; }
		public TimeDefinition TransitionDuration { get; internal set; }

		/// <summary>
		/// Formats as "[urgency] cue-hash-string (transition seconds)", for example "[2] Name
		/// (1.5)".
		/// </summary>
		public override string ToString()
		{
			return $"[{Urgency}] {Cue.Hash.String} ({((TimeSpan)TransitionDuration).TotalSeconds})";
		}
	}
}
