/*
 * Turns the wonders listed in its object builder into WonderDefinition records, each with a hashed
 * name and texture, and exposes them in builder order as a read-only list.
 */
using System.Collections.Generic;
using VRage.Game;
using VRage.Game.Definitions;
using Medieval.ObjectBuilders.Definitions.Features;
using VRage.Utils;

namespace Medieval.Definitions.Features
{
	[MyDefinitionType(typeof(MyObjectBuilder_WondersDefinition), null)]
	public class MyWondersDefinition : MyVisualDefinitionBase
	{
		/// <summary>
		/// Only Init fills this list, and the Wonders property returns this same list behind a
		/// read-only interface.
		/// </summary>
		private List<WonderDefinition> m_wonders = new List<WonderDefinition>();

		public IReadOnlyList<WonderDefinition> Wonders
		{
			get
			{
				return m_wonders;
			}
		}

		protected override void Init(MyObjectBuilder_DefinitionBase builder)
		{
			base.Init(builder);

			var wondersBuilder = builder as MyObjectBuilder_WondersDefinition;
			// One record is appended per builder entry, so a wonder listed twice gives two
			// records.
			foreach (var wonder in wondersBuilder.Wonders)
			{
				var wonderDefinition = new WonderDefinition();
				wonderDefinition.Name = MyStringHash.GetOrCompute(wonder.Name);
				wonderDefinition.Texture = MyStringHash.GetOrCompute(wonder.Texture);

				m_wonders.Add(wonderDefinition);
			}
		}
	}
}
