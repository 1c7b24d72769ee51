/*
 * Lets a character bind its respawn point to the block that owns this use object. Use handles only
 * the Manipulate action. It looks up the owner's bindable respawn component and checks that the
 * user's identity is a friendly owner of the respawn location. If so, it requests the binding; if
 * not, and the user is the local character, it shows a denial notification naming the owner.
 * GetActionInfo builds the interaction hint from the use key and the block definition's name, and
 * the input and selection hooks do nothing.
 */
using Medieval.Entities.Components;
using Medieval.ObjectBuilders.Definitions;
using Sandbox.Definitions;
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

namespace Medieval.Entities.Cube
{
	[MyUseObject("ownership")]
	class MyUseObjectBed : MyUseObjectBase, IMyMedievalUseObject
	{
		/// <summary>
		/// Dummy transform relative to the owner, fixed at construction; ActivationMatrix combines
		/// it with the owner's current world matrix so the activation spot moves with the block.
		/// </summary>
		private readonly Matrix m_localMatrix;
		private readonly MyHudNotification m_cannotInteractNotification;

		public MyUseObjectBed(MyEntity owner, MyModelDummy dummyData, uint key)
			: base(owner, dummyData)
		{
			m_localMatrix = dummyData.Matrix;
			// Created once and reused for every denial, shown in the error color; its format
			// argument, the owner's display name, is filled in just before each display.
			m_cannotInteractNotification = new MyHudNotification(MyMedievalTexts.NotificationInteractionDenied, 2500, null, MyGuiConstants.NOTIFICATION_COLOR_ERROR);
		}

		public MySyncUseObject SyncObject { get; private set; }
		public override UseActionEnum GetPrimaryAction() => UseActionEnum.Manipulate;
		/// <summary>
		/// Always returns false; the bed does all its work directly in Use.
		/// </summary>
		public bool UseInternal(UseActionEnum actionEnum, MyEntity user, float direction) => false;

		public override MatrixD ActivationMatrix => m_localMatrix * base.Owner.WorldMatrix;
		public override MatrixD WorldMatrix => base.Owner.WorldMatrix;

		public override int InstanceID => -1;
		public override bool ShowOverlay => true;
		public override UseActionEnum SupportedActions => UseActionEnum.Manipulate;
		public override bool ContinuousUsage => false;

		public override void Use(UseActionEnum actionEnum, MyEntity entity)
		{
			// A null user or owner makes the use a no-op.
			if (entity == null || Owner == null)
			{
				return;
			}

			if (actionEnum == UseActionEnum.Manipulate)
			{
				// Without a bindable respawn component on the owner, Manipulate does nothing and
				// shows no notification.
				var respawnComponent = Owner.Components.Get<MyBindableRespawnComponent>();

				if (respawnComponent != null)
				{
					var identity = MyIdentities.Static.GetIdentityFromEntity(entity);

					// A successful bind returns early, so the denial notification is reached only
					// by unknown identities or non-friendly users.
					if (identity != null && respawnComponent.Location.IsOwnedByFriendlyOwner(identity.Id))
					{
						respawnComponent.RequestBindRespawn(identity.Id);

						return;
					}

					// Only the local player's own character gets the denial, so other characters
					// using the bed on this machine produce no notification here.
					if (entity == MySession.Static.LocalCharacter)
					{
						m_cannotInteractNotification.SetTextFormatArguments(Owner.DisplayName);
						MyHud.Notifications.Add(m_cannotInteractNotification);
					}
				}
			}
		}

		public override MyActionDescription GetActionInfo(UseActionEnum actionEnum)
		{
			// A non-block owner gets an empty description, since the hint needs the block
			// definition's name.
			var blockComponent = Owner.Components.Get<MyBlockComponent>();

			if (blockComponent == null)
			{
				return new MyActionDescription();
			}

			// Format parameters are the localized shortcut for the "CharacterUse" control, then
			// the block definition's display name.
			return new MyActionDescription
			{
				Text = MyMedievalTexts.InteractionHint_Bed,
				FormatParams = new object[] { MyKeysToString.GetLocalizedShortcut(MyGameInput.Static, MyStringHash.GetOrCompute("CharacterUse"), false), blockComponent.Block.Definition.DisplayNameText }
			};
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
