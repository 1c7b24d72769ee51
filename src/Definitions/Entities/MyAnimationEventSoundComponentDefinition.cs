/*
 * Maps animation event names to audio definitions, so that a caller can look up which sound goes
 * with a named animation event. Init reads each sound event pair from the object builder, resolves
 * the sound name through the definition manager, and stores only the pairs whose audio definition
 * is found. Events and GetSoundForEvent then read that one dictionary, which nothing changes after
 * Init.
 */
using System.Collections.Generic;
using global::ObjectBuilders.Components;
using VRage.Components;
using VRage.Definitions.Audio;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.Utils;

namespace Medieval.Definitions.Entities
{
	[MyDefinitionType(typeof(MyObjectBuilder_AnimationEventSoundComponentDefinition))]
	[MyDependency(typeof(MyAudioDefinition))]
	public class MyAnimationEventSoundComponentDefinition : MyEntityComponentDefinition
	{
		/// <summary>
		/// Keyed by event name. It holds only entries whose audio definition resolved during Init,
		/// so every value is non-null.
		/// </summary>
		private Dictionary<string, MyAudioDefinition> m_soundsForEvents = new Dictionary<string, MyAudioDefinition>();

		public IEnumerable<string> Events
		{
			get { return m_soundsForEvents.Keys; }
		}

		/// <summary>
		/// Returns null both for an unknown event and for an event whose sound failed to resolve,
		/// because the second kind was never stored.
		/// </summary>
		public MyAudioDefinition GetSoundForEvent(string eventName)
		{
			if (m_soundsForEvents.ContainsKey(eventName))
				return m_soundsForEvents[eventName];
			return null;
		}

		protected override void Init(MyObjectBuilder_DefinitionBase builder)
		{
			base.Init(builder);

			MyObjectBuilder_AnimationEventSoundComponentDefinition animBuilder = builder as MyObjectBuilder_AnimationEventSoundComponentDefinition;
			foreach (var item in animBuilder.SoundEvents)
			{
				// Entries with a null, empty or whitespace name are skipped without any log
				// message.
				if (!string.IsNullOrWhiteSpace(item.Name))
				{
					// The sound name is hashed and looked up as an audio definition subtype.
					MyAudioDefinition sound = MyDefinitionManager.Get<MyAudioDefinition>(MyStringHash.GetOrCompute(item.Sound), false);

					if (sound == null)
					{
						// The event is left without a sound, so GetSoundForEvent returns null for
						// it.
						Log.Error($"AnimationEventSoundComponentDefinition {builder.Id} Could not find AudioDefinition {item.Sound}.");
					}
					else
					{
						// Indexer assignment rather than Add, so a repeated event name replaces
						// the earlier sound instead of throwing.
						m_soundsForEvents[item.Name] = sound;
					}
				}
			}
		}

	}
}
