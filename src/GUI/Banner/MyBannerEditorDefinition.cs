/*
 * Loads the banner editor's layout settings from its object builder into a definition. The
 * settings are two texture ids and, for each of the large, medium and small banner previews, the
 * player and faction banner buttons and the layer buttons, a position, a size and an alignment.
 * Init first runs the base class Init and then copies every value across; only the two texture
 * names are converted.
 */
using ObjectBuilders.Definitions.GUI.Banner;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.Utils;
using VRageMath;

namespace Medieval.GUI.Banner
{
	[MyDefinitionType(typeof(MyObjectBuilder_BannerEditorDefinition))]
	public class MyBannerEditorDefinition : MyDefinitionBase
	{
		/// <summary>
		/// Texture names from the builder are stored as MyStringId handles created by GetOrCompute,
		/// so later lookups compare ids rather than strings.
		/// </summary>
		public MyStringId BackgroundTexture;
		public MyStringId ForegroundTexture;

		public Vector2I LargeBannerPreviewSize;
		public Vector2I LargeBannerPosition;
		public MyGuiDrawAlignEnum LargeBannerOriginAlign;

		public Vector2I MediumBannerPreviewSize;
		public Vector2I MediumBannerPosition;
		public MyGuiDrawAlignEnum MediumBannerOriginAlign;

		public Vector2I SmallBannerPreviewSize;
		public Vector2I SmallBannerPosition;
		public MyGuiDrawAlignEnum SmallBannerOriginAlign;

		public Vector2I PlayerBannerButtonPos;
		public Vector2I PlayerBannerButtonSize;
		public MyGuiDrawAlignEnum PlayerBannerButtonOriginAlign;

		public Vector2I FactionBannerButtonPos;
		public Vector2I FactionBannerButtonSize;
		public MyGuiDrawAlignEnum FactionBannerButtonOriginAlign;

		// Layers
		public Vector2I LayersStartPosition;
		public Vector2I LayersButtonSize;
		public MyGuiDrawAlignEnum LayersStartOriginAlign;

		protected override void Init(MyObjectBuilder_DefinitionBase builder)
		{
			base.Init(builder);

			// The builder must be a MyObjectBuilder_BannerEditorDefinition, the type the
			// MyDefinitionType attribute ties to this class; for any other builder ob is null and
			// the reads below throw.
			var ob = builder as MyObjectBuilder_BannerEditorDefinition;

			// GetOrCompute returns the existing id for a name already registered, or registers a
			// new one.
			BackgroundTexture = MyStringId.GetOrCompute(ob.BackgroundTexture);
			ForegroundTexture = MyStringId.GetOrCompute(ob.ForegroundTexture);

			LargeBannerPreviewSize = ob.LargeBannerPreviewSize;
			LargeBannerPosition = ob.LargeBannerPosition;
			LargeBannerOriginAlign = ob.LargeBannerOriginAlign;

			MediumBannerPreviewSize = ob.MediumBannerPreviewSize;
			MediumBannerPosition = ob.MediumBannerPosition;
			MediumBannerOriginAlign = ob.MediumBannerOriginAlign;

			SmallBannerPreviewSize = ob.SmallBannerPreviewSize;
			SmallBannerPosition = ob.SmallBannerPosition;
			SmallBannerOriginAlign = ob.SmallBannerOriginAlign;

			PlayerBannerButtonPos = ob.PlayerBannerButtonPos;
			PlayerBannerButtonSize = ob.PlayerBannerButtonSize;
			PlayerBannerButtonOriginAlign = ob.PlayerBannerButtonOriginAlign;

			FactionBannerButtonPos = ob.FactionBannerButtonPos;
			FactionBannerButtonSize = ob.FactionBannerButtonSize;
			FactionBannerButtonOriginAlign = ob.FactionBannerButtonOriginAlign;

			LayersStartPosition = ob.LayersStartPosition;
			LayersStartOriginAlign = ob.LayersStartOriginAlign;
			LayersButtonSize = ob.LayersButtonSize;
		}
	}
}
