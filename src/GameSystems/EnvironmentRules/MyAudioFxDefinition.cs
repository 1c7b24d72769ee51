/*
 * Loads per-voice audio filter settings, an optional reverb and an ambience volume multiplier from
 * XML. Init checks each filter, logs an error and substitutes a fallback for out-of-range values,
 * and stores the filters in a dictionary keyed by target voice. Callers see that dictionary
 * read-only through Filters.
 */
using VRage.Audio;
using System.Xml.Serialization;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.ObjectBuilders;
using System.Collections.Generic;

namespace Medieval.GameSystems.EnvironmentRules
{
	[MyDefinitionType(typeof(MyObjectBuilder_AudioFxDefinition))]
	public class MyAudioFxDefinition : MyDefinitionBase
	{
		/// <summary>
		/// Keyed by MyTargetVoice, so when two Filter elements share a Target, only the later one
		/// is kept.
		/// </summary>
		private Dictionary<MyTargetVoice, FilterData> m_filters = new Dictionary<MyTargetVoice, FilterData>();
		public IReadOnlyDictionary<MyTargetVoice, FilterData> Filters => m_filters;
        /// <summary>
        /// Null when the XML has no Reverb element. This is distinct from a present reverb with
        /// Enabled set to false.
        /// </summary>
        public ReverbData? Reverb { get; private set; }
        public float AmbienceVolumeMultiplier { get; private set; }

        public struct FilterData
        {
            public MyFilterType Type;
            public float Frequency;
            public float OneOverQ;
        }

        public struct ReverbData
        {
            public bool Enabled;
            public MyReverbParameters Parameters;
        }

		protected override void Init(MyObjectBuilder_DefinitionBase builder)
		{
			base.Init(builder);
			MyObjectBuilder_AudioFxDefinition audioFxBuilder = builder as MyObjectBuilder_AudioFxDefinition;
			// Cleared before loading, so a second Init does not keep filters from the first.
			m_filters.Clear();
			if (audioFxBuilder.Filters != null)
			{
				MyObjectBuilder_AudioFxDefinition.FilterData[] filters = audioFxBuilder.Filters;
				for (int i = 0; i < filters.Length; i++)
				{
					MyObjectBuilder_AudioFxDefinition.FilterData filterData = filters[i];
					FilterData filter = default(FilterData);
					filter.Type = filterData.Type;
					filter.Frequency = filterData.Frequency;
					filter.OneOverQ = filterData.OneOverQ;
					// Frequencies outside 0 to 8000 fall back to 8000; for example, 9000 becomes
					// 8000 after the error is logged. The bounds 0 and 8000 themselves are
					// accepted.
					if (filter.Frequency < 0f || filter.Frequency > 8000f)
					{
						MyDefinitionBase.Log.Error($"Invalid frequency for filter, value is {filter.Frequency}, cannot be lower than 0 or higher than 8000. Definition: {audioFxBuilder.Id.ToString()}");
						filter.Frequency = 8000f;
					}
					// OneOverQ must lie in the range (0, 1.5]. A value of 0, a negative value or 2
					// each becomes 1, while 1.5 is kept.
					if (filter.OneOverQ <= 0f || filter.OneOverQ > 1.5f)
					{
						MyDefinitionBase.Log.Error($"Invalid OneOverQ for filter, value is {filter.OneOverQ}, must be larger than 0, and equal to or smaller than 1.5f. Definition: {audioFxBuilder.Id.ToString()}");
						filter.OneOverQ = 1f;
					}
					m_filters[filterData.Target] = filter;
				}
			}
			Reverb = null;
			if (audioFxBuilder.Reverb.HasValue)
			{
				ReverbData reverb = default(ReverbData);
				reverb.Enabled = audioFxBuilder.Reverb.Value.Enabled;
				// A Reverb element without Parameters gets a new MyReverbParameters instead of
				// null.
				reverb.Parameters = audioFxBuilder.Reverb.Value.Parameters ?? new MyReverbParameters();
				Reverb = reverb;
			}
			// A missing multiplier falls back to 1.
			AmbienceVolumeMultiplier = audioFxBuilder.AmbienceVolumeMultiplier ?? 1f;
		}
	}

    [MyObjectBuilderDefinition(null)]
    [XmlSerializerAssembly("MedievalEngineers.ObjectBuilders.XmlSerializers")]
    public class MyObjectBuilder_AudioFxDefinition : MyObjectBuilder_DefinitionBase
    {
        public struct FilterData
        {
            [XmlAttribute]
            public MyTargetVoice Target;
            [XmlAttribute]
            public MyFilterType Type;
            [XmlAttribute]
            public float Frequency;
            [XmlAttribute]
            public float OneOverQ;
        }

        public struct ReverbData
        {
            [XmlAttribute]
            public bool Enabled;
            public MyReverbParameters Parameters;
        }


        [XmlElement("Filter")]
        public FilterData[] Filters;
        public ReverbData? Reverb;
        public float? AmbienceVolumeMultiplier;
    }
}
