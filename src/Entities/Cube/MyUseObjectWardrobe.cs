/*
 * Opens the wardrobe menu for the player behind the using character. While the menu is open, it
 * switches to the character's third-person camera and turns on the minimal HUD. Both are restored
 * when the menu closes. Before switching, ChangeCamera saves the active camera's subtype in
 * m_oldCameraType; ChangeCameraBack uses that value to find the same camera component on the user
 * again. Because the restore runs from the menu's OnClosing handler, it happens only when OpenMenu
 * returns a menu. GetActionInfo builds the Open hint from the use key and the wardrobe's display
 * name.
 */
using Medieval.Constants;
using Medieval.GUI.ContextMenu;
using Medieval.ObjectBuilders.Definitions;
using Sandbox.Game.Gui;
using Sandbox.Game.Multiplayer;
using Sandbox.Game.World;
using Sandbox.Graphics.GUI;
using VRage.Components.Block;
using VRage.Components.Entity.Camera;
using VRage.Game;
using VRage.Game.Entity;
using VRage.Game.Entity.UseObject;
using VRage.Input;
using VRage.Utils;
using VRageMath;
using VRageRender.Import;
using Sandbox.Game.Players;
using Sandbox.Graphics;
using Sandbox.Game.Components;

namespace Medieval.Entities.Cube
{
	[MyUseObject("wardrobe")]
	class MyUseObjectWardrobe : MyUseObjectBase, IMyMedievalUseObject
	{
		public readonly Matrix LocalMatrix;
		/// <summary>
		/// Subtype of the camera active before the menu opened; it is written only when
		/// third-person view is enabled and is read back by ChangeCameraBack.
		/// </summary>
		public MyStringHash m_oldCameraType;

		public MyUseObjectWardrobe(MyEntity owner, MyModelDummy dummyData, uint key)
			: base(owner, dummyData)
		{
			LocalMatrix = dummyData.Matrix;
		}

		public bool UseInternal(UseActionEnum actionEnum, MyEntity user, float direction) => false;
		public MySyncUseObject SyncObject { get; private set; }
		public override UseActionEnum GetPrimaryAction() => UseActionEnum.Open;
		public override MatrixD ActivationMatrix { get { return LocalMatrix * base.Owner.WorldMatrix; } }
		public override MatrixD WorldMatrix { get { return base.Owner.WorldMatrix; } }
		public override int InstanceID { get { return -1; } }
		public override bool ShowOverlay { get { return true; } }
		public override UseActionEnum SupportedActions { get { return UseActionEnum.Open; } }
		public override bool ContinuousUsage { get { return false; } }

		public override void Use(UseActionEnum actionEnum, MyEntity entity)
		{
			var identity = MyIdentities.Static.GetIdentityFromEntity(entity);

			// Uses by entities with no player behind their identity are ignored.
			if (MyPlayers.Static.GetPlayer(identity) == null)
			{
				return;
			}

			if (actionEnum == UseActionEnum.Open)
			{
				// The camera switch comes before OpenMenu, and the handler that switches it back
				// is attached only when a menu is returned.
				ChangeCamera(entity);

				// The menu receives the player's identity as its context, not the wardrobe entity.
				var menu = MyContextMenuScreen.OpenMenu(base.Owner, "WardrobeMenu", identity);

				if (menu != null)
				{
					// The previous MinimalHud value is captured by the closure so closing the menu
					// restores it rather than forcing it off.
					var prevMinHud = MyHud.MinimalHud;
					MyHud.MinimalHud = true;
					menu.OnClosing += (e) =>
					{
						MyHud.MinimalHud = prevMinHud;
						ChangeCameraBack(entity);
					};
				}
			}
		}

		/// <summary>
		/// Same name lookup order as the signpost: DisplayName, then the block definition's name,
		/// then DisplayNameText.
		/// </summary>
		protected virtual string GetDisplayName()
		{
			string displayName = base.Owner.DisplayName;
			if (string.IsNullOrEmpty(displayName))
			{
				var blockComponent = base.Owner.Get<MyBlockComponent>();
				if (blockComponent != null)
				{
					displayName = blockComponent.Block.Definition.DisplayNameText;
				}
				else
				{
					displayName = base.Owner.DisplayNameText;
				}
			}
			return displayName;
		}

		public override MyActionDescription GetActionInfo(UseActionEnum actionEnum)
		{
			string displayName = GetDisplayName();
			// Only Open has a hint; any other action gets an empty description.
			if (actionEnum == UseActionEnum.Open)
			{
				return new MyActionDescription
				{
					Text = MyMedievalTexts.InteractionHint_Wardrobe,
					FormatParams = new object[] { MyKeysToString.GetLocalizedShortcut(MyGameInput.Static, MyStringHash.GetOrCompute("CharacterUse"), false), displayName }
				};
			}
			return new MyActionDescription();
		}

		public override bool HandleInput()
		{
			return false;
		}

		public override void OnSelectionLost()
		{
		}
		public override bool PlayIndicatorSound { get { return true; } }

		private void ChangeCamera(MyEntity user)
		{
			
			// Skipped when the session disables third-person view or there is no user, leaving the
			// saved subtype unchanged.
			if (MySession.Static.Settings.Enable3rdPersonView  && user != null)
			{
				m_oldCameraType = MyCameraComponent.ActiveCamera.SubtypeId;
				MyCameraComponent.ActiveCamera = user.Components.Get<MyThirdPersonCameraComponent>();
			}
		}
		private void ChangeCameraBack(MyEntity user)
		{
			// The saved camera is restored only if the user still has a camera component with that
			// subtype; otherwise the third-person camera stays active.
			if (MySession.Static.Settings.Enable3rdPersonView && user.Components.TryGet(m_oldCameraType, out MyCameraComponent savedCam))
			{
				MyCameraComponent.ActiveCamera = savedCam;

			}
		}
	}
}
