/*
 * Builds a wonder-marker component's settings from its object builder: an optional wonder name and
 * texture, both kept as string hashes, and a flag that hides the entity.
 */
using VRage.Game;
using VRage.Game.Definitions;
using Medieval.ObjectBuilders.Definitions.Features;
using VRage.Utils;

namespace Medieval.Definitions.Features
{
	[MyDefinitionType(typeof(MyObjectBuilder_WonderMarkerComponentDefinition), null)]
	public class MyWonderMarkerComponentDefinition : MyEntityComponentDefinition
	{
		public MyStringHash WonderName { get; private set; }

		public MyStringHash Texture { get; private set; }

		public bool HideEntity { get; private set; }

		protected override void Init(MyObjectBuilder_DefinitionBase builder)
		{
			base.Init(builder);

			// Set before reading the builder, so a builder that leaves HideEntity unset still
			// hides the entity.
			HideEntity = true;


			var wonderMarkerBuilder = builder as MyObjectBuilder_WonderMarkerComponentDefinition;
			// A blank or whitespace-only name leaves WonderName at its default hash, and Texture
			// below follows the same rule.
			if (!string.IsNullOrWhiteSpace(wonderMarkerBuilder.WonderName))
				WonderName = MyStringHash.GetOrCompute(wonderMarkerBuilder.WonderName);

			if (!string.IsNullOrWhiteSpace(wonderMarkerBuilder.Texture))
				Texture = MyStringHash.GetOrCompute(wonderMarkerBuilder.Texture);

			if (wonderMarkerBuilder.HideEntity.HasValue)
				HideEntity = wonderMarkerBuilder.HideEntity.Value;
		}
	}
}
