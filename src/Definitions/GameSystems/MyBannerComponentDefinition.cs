/*
 * Collects the banner entries from the builder, keeping only those with a non-blank faction tag.
 */
using System.Collections.Generic;
using ObjectBuilders.Definitions;
using VRage.Game;
using VRage.Game.Components.Session;
using VRage.Game.Definitions;
using VRage.ObjectBuilders;
using Medieval.GameSystems;
using static ObjectBuilders.Definitions.MyObjectBuilder_BannerComponentDefinition;
using static ObjectBuilders.GameSystems.MyObjectBuilder_BannerComponent;

namespace Medieval.Definitions.GameSystems
{
	[MyDefinitionType(typeof(MyObjectBuilder_BannerComponentDefinition))]
	public class MyBannerComponentDefinition : MySessionComponentDefinition
	{
		public List<BannerDefinition> Banners = new List<BannerDefinition>();

		protected override void Init(MyObjectBuilder_DefinitionBase builder)
		{
			base.Init(builder);
			MyObjectBuilder_BannerComponentDefinition myOb = builder as MyObjectBuilder_BannerComponentDefinition;
			// A null builder or a null banner list leaves Banners empty.
			if(myOb != null && myOb.Banners != null)
			{
				foreach(var ob in myOb.Banners)
				{
					if(!string.IsNullOrWhiteSpace(ob.FactionTag))
					{
						// These entries are the builder's own objects. Zeroing the banner id and
						// bonus pattern here changes them in the builder too, and the list holds
						// the same instances.
						ob.BannerId = 0;
						ob.BonusPattern = 0;
						Banners.Add(ob);
					}
				}
			}
		}
	}
}
