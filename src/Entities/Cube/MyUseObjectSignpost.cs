/*
 * Opens the signpost context menu for the owning entity. Use ignores users that do not resolve to
 * a player. Where an area permission system exists, it also requires Build permission at the
 * user's entity unless the session is in creative mode. Otherwise it shows a denial notification
 * carrying the signpost's display name. GetDisplayName supplies that name to both the notification
 * and the Open hint in GetActionInfo.
 */
using Medieval.GameSystems;
using Medieval.GUI.ContextMenu;
using Medieval.ObjectBuilders.Definitions;
using Sandbox.Game.Gui;
using Sandbox.Game.Multiplayer;
using Sandbox.Game.Players;
using Sandbox.Game.World;
using Sandbox.Graphics;
using Sandbox.Graphics.GUI;
using VRage.Components.Block;
using VRage.Game;
using VRage.Game.Entity;
using VRage.Game.Entity.UseObject;
using VRage.Input;
using VRage.Utils;
using VRageMath;
using VRageRender.Import;
using Medieval.Constants;

namespace Medieval.Entities.Cube
{
	[MyUseObject("signpost")]
	internal class MyUseObjectSignpost : MyUseObjectBase, IMyMedievalUseObject
	{
		public readonly MyEntity Entity;
		public readonly Matrix LocalMatrix;

		/// <summary>
		/// Static, so all signposts share one notification, and each constructor replaces it with a
		/// new instance.
		/// </summary>
		private static MyHudNotification m_cannotConfigureNotification;

		public MyUseObjectSignpost(MyEntity owner, MyModelDummy dummyData, uint key)
			: base(owner, dummyData)
		{
			Entity = owner;
			LocalMatrix = dummyData.Matrix;
			m_cannotConfigureNotification = new MyHudNotification(MyMedievalTexts.NotificationConfigurationDenied, 2500, null, MyGuiConstants.NOTIFICATION_COLOR_ERROR);
		}

		public bool UseInternal(UseActionEnum actionEnum, MyEntity user, float direction) => false;

		public MySyncUseObject SyncObject { get; private set; }
		public override UseActionEnum GetPrimaryAction() => UseActionEnum.Open;
		public override MatrixD ActivationMatrix => LocalMatrix * Entity.WorldMatrix;
		public override MatrixD WorldMatrix => Entity.WorldMatrix;
		public override int InstanceID => -1;
		public override bool ShowOverlay => true;
		public override UseActionEnum SupportedActions => UseActionEnum.Open;
		public override bool ContinuousUsage => false;

		public override void Use(UseActionEnum actionEnum, MyEntity entity)
		{
			var identity = MyIdentities.Static.GetIdentityFromEntity(entity);

			// Uses by entities with no player behind their identity are ignored.
			if (MyPlayers.Static.GetPlayer(identity) == null)
			{
				return;
			}

			// With no area permission system, no permission check is made and the menu opens.
			if (MyAreaPermissionSystem.Static != null)
			{
				// The denial applies only when Build permission is missing and the session is not
				// in creative mode.
				if (!MyAreaPermissionSystem.Static.HasPermission(identity.Id, entity, MyPermissionsConstants.Build)
					&& !MySession.Static.CreativeMode)
				{
					m_cannotConfigureNotification.SetTextFormatArguments(GetDisplayName());
					MyHud.Notifications.Add(m_cannotConfigureNotification);
					return;
				}
			}

			if (actionEnum == UseActionEnum.Open)
			{
				// The signpost entity is passed both as the menu's owner and as its context
				// argument.
				MyContextMenuScreen.OpenMenu(Entity, "SignpostMenu", Entity);
			}
		}

		private string GetDisplayName()
		{
			// Name lookup order: the entity's DisplayName, then the block definition's display
			// name, then DisplayNameText if the entity is not a block.
			string displayName = Entity.DisplayName;
			if (string.IsNullOrEmpty(displayName))
			{
				var blockComponent = Entity.Get<MyBlockComponent>();
				if (blockComponent != null)
				{
					displayName = blockComponent.Block.Definition.DisplayNameText;
				}
				else
				{
					displayName = Entity.DisplayNameText;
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
					Text = MyMedievalTexts.InteractionHint_ClaimBlock,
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
	}
}
