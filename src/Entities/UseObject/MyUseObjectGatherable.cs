/*
 * Gathers environment items by picking up their entity. The constructor reads the owner's
 * gatherable component to load the gatherable definition used for the hint text. Use, for a user
 * controlled by a player, subscribes to the user's pickup component and asks it to pick up the
 * owner with an amount of 1. When the pickup event fires, the handler notifies the gatherable
 * component and the environment gathering system. Selection enter and lost add and remove this
 * object from crosshair overlay updates, and it supplies a pickup icon and no hint texts. It has
 * no sync object.
 */
namespace Medieval.Entities.UseObject
{
    using System.Collections.Generic;
    using Medieval.Definitions.GameSystems;
    using Medieval.Entities.Cube;
    using Medieval.Entities.Components;
    using Medieval.GameSystems;
    using Sandbox.Game;
    using Sandbox.Game.Entities.Character.Components;
    using Sandbox.Game.Gui;
    using Sandbox.Game.Multiplayer;
    using Sandbox.Game.Players;
    using VRage;
    using VRage.Game;
    using VRage.Game.Entity.UseObject;
    using VRage.Game.Entity;
    using VRage.GUI.Crosshair;
    using VRage.Input;
    using VRage.Utils;
    using Sandbox.Graphics;
    using VRageMath;
    using VRageRender.Import;

    [MyUseObject("gatherable")]
    internal class MyUseObjectGatherable : MyUseObjectBase, IMyMedievalUseObject, IMyCrosshairStateInfo
    {
        /// <summary>
        /// Stays -1 until SetInstanceID assigns a value.
        /// </summary>
        private int m_instanceID = -1;
        private MatrixD m_localMatrix;
        /// <summary>
        /// Stays null when the owner has no gatherable component, no item, or no matching
        /// definition; GetActionInfo then uses a fallback hint.
        /// </summary>
        private MyGatherableDefinition m_definition;
        /// <summary>
        /// Icon ids used for crosshair icon states.
        /// </summary>
        private readonly MyStringHash PickupItemIcon = MyStringHash.GetOrCompute("Pickup_Item");
        private readonly MyStringHash PickupItemDeniedIcon = MyStringHash.GetOrCompute("Pickup_Item_Denied");

        public MyUseObjectGatherable(MyEntity owner, MyModelDummy dummyData, uint key)
            : base(owner, dummyData)
        {
            m_localMatrix = dummyData.Matrix;
            LoadDefinition();
        }

        private void LoadDefinition()
        {
            MyGatherableEntityComponent gatherableEntityComponent;
            if (Owner.Components.TryGet(out gatherableEntityComponent))
            {
                var itemDefinition = gatherableEntityComponent.ItemDefinition;
                // The item definition is nullable; the lookup runs only when it has a value, and
                // uses its subtype.
                if (itemDefinition.HasValue)
                    MyDefinitionManager.TryGet(itemDefinition.Value.Subtype, out m_definition);
            }
        }

        public override MatrixD ActivationMatrix
        {
            get { return m_localMatrix * Owner.WorldMatrix; }
        }

        public override MatrixD WorldMatrix
        {
            get { return Owner.WorldMatrix; }
        }

        public override int InstanceID
        {
            get { return m_instanceID; }
        }

        public override void SetInstanceID(int id)
        {
            m_instanceID = id;
        }

        public override bool ShowOverlay
        {
            get
            {
                return true;
            }
        }


        public override UseActionEnum GetPrimaryAction()
        {
            return UseActionEnum.Use1;
        }

        public override UseActionEnum GetContinuousAction()
        {
            return UseActionEnum.Use1;
        }

        public override UseActionEnum SupportedActions
        {
            get
            {
                return UseActionEnum.Use1;
            }
        }

        public override bool ContinuousUsage
        {
            // Continuous usage with Use1 as the continuous action lets holding the key keep
            // gathering.
            get { return true; }
        }


        public override void Use(UseActionEnum actionEnum, MyEntity user)
        {
            // A null user, a closing owner or a user with no controlling player stops before the
            // action check.
            if (user == null)
                return;

            var controller = MyPlayers.Static.GetControllingPlayer(user);

            if (Owner.Closed || Owner.MarkedForClose || controller == null)
                return;

            if (actionEnum != UseActionEnum.Use1)
                return;

            var pickupComponent = user.Components.Get<MyCharacterPickupComponent>();
            if (pickupComponent != null)
            {
                // The handler removes itself when fired, so each use gathers once.
                pickupComponent.OnPickupEventFired += pickupComponent_OnPickupEventFired;
                // Requests pickup of the owner entity with an amount of 1.
                pickupComponent.PickUpEntity(Owner, 1);
            }

            // Stops crosshair updates for this object even when the user has no pickup component;
            // only OnSelectionEnter adds it back.
            MyHud.Crosshair.RemoveFromOverlayUpdate(this);
        }

        private void pickupComponent_OnPickupEventFired(MyCharacterPickupComponent pickupComponent)
        {
            pickupComponent.OnPickupEventFired -= pickupComponent_OnPickupEventFired;
            // Null-conditional calls tolerate a missing owner or component; Gather receives the
            // gathered entity and the entity that picked it up.
            Owner?.Get<MyGatherableEntityComponent>()?.HandleItemGathered(m_definition);
            MyEnvironmentGatheringSystem.Static.Gather(Owner, pickupComponent.Entity);
        }


        public override MyActionDescription GetActionInfo(UseActionEnum actionEnum)
        {
            if (actionEnum == UseActionEnum.Use1)
            {
                // A definition's own GatherHint takes priority over the default harvest hint.
                MyStringId hintText = m_definition?.GatherHint ?? MyMedievalTexts.NotificationHintPressToHarvest;
                return new MyActionDescription
                {
                    Text = hintText,
                    FormatParams = new object[] { MyKeysToString.GetLocalizedShortcut(MyGameInput.Static,  MyStringHash.GetOrCompute("CharacterUse")) }
                };
            }

            return default(MyActionDescription);
        }


        public override bool HandleInput()
        {
            return false;
        }

        public override void OnSelectionEnter()
        {
            base.OnSelectionEnter();
            // Registers with the crosshair so GetIconsStates is queried while the object is
            // selected.
            MyHud.Crosshair.AddForUpdate(this);
        }

        public override void OnSelectionLost()
        {
            // Unregisters from the crosshair before the base class handles the loss of selection.
            MyHud.Crosshair.RemoveFromOverlayUpdate(this);
            base.OnSelectionLost();
        }


        public bool UseInternal(UseActionEnum actionEnum, MyEntity user, float direction)
        {
            return true;
        }

        public MySyncUseObject SyncObject
        {
            // No network object; use happens locally through the pickup component.
            get { return null; }
        }

        public override bool PlayIndicatorSound
        {
            get { return false; }
        }

        #region UI

        public IEnumerable<MyCrosshairIconInfo> GetIconsStates()
        {
            // Always yields exactly one pickup icon at the bottom position.
            yield return new MyCrosshairIconInfo(PickupItemIcon, MyCrosshairIconInfo.IconPosition.BOTTOM, 1.0f, 1.0f);
        }

        public IEnumerable<string> GetHintTexts()
        {
            yield break;
        }

        #endregion
    }
}
