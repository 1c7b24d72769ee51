/*
 * Shows a top-level screen that leaves the screens beneath it unhidden and draws a caller-supplied
 * full-screen image under a dark overlay, with the large game logo in the top-left corner. The
 * constructor stores the image path before building controls. Draw fades both sprites with the
 * screen's transition alpha. OnShown fires after the base show handling.
 */
using System;
using Sandbox.Graphics;
using Sandbox.Graphics.GUI;
using VRage.Utils;
using VRageMath;

namespace Medieval.GUI.Helpers
{
	public class MyGuiScreenBlank : MyGuiScreenBase
	{
		private string m_image = string.Empty;

		public event Action OnShown;

		public MyGuiScreenBlank(string image) : base(0.5f * Vector2.One)
		{
			m_isTopScreen = true;
			base.CanHideOthers = false;
			m_image = image;
			// The constructor calls this once; the logo is pinned 54 units from the top-left of
			// the full screen and sized 660x256 in optimal-size units.
			RecreateControls(constructor: true);
		}

		public override string GetFriendlyName()
		{
			return "Blank Screen";
		}

		public override void RecreateControls(bool constructor)
		{
			base.RecreateControls(constructor);
			MyGuiControlImage logoImage = new MyGuiControlImage(MyGuiManager.ComputeFullscreenGuiCoordinate(MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP, 54, 54), new Vector2(660f, 256f) / MyGuiConstants.GUI_OPTIMAL_SIZE, null, null, null, null, MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP);
			logoImage.SetTexture("Textures\\GUI\\GameLogoLarge.png");
			base.Controls.Add(logoImage);
		}

		protected override void OnShow()
		{
			base.OnShow();
			// Subscribers run after base.OnShow, so the screen is already in its shown state when
			// they are called.
			this.OnShown?.Invoke();
		}

		public override bool Draw()
		{
			bool result = base.Draw();
			Rectangle normalizedRectangle;
			MyGuiManager.GetSafeHeightFullScreenPictureSize(MyGuiConstants.LOADING_BACKGROUND_TEXTURE_REAL_SIZE, out normalizedRectangle);
			MyGuiManager.DrawSpriteBatch(m_image, normalizedRectangle, new Color(new Vector4(1f, 1f, 1f, m_transitionAlpha)));
			// The black overlay is drawn after the image so it darkens it; at full transition
			// alpha 1 the overlay's opacity is 0.5, and at alpha 0.4 it is 0.2.
			MyGuiManager.DrawSpriteBatch("Textures\\Gui\\DefaultBackground.png", normalizedRectangle, new Color(new Vector4(0f, 0f, 0f, 0.5f * m_transitionAlpha)));
			return result;
		}
	}
}
