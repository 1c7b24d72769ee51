/*
 * Offers a context menu on a character controlled by a player. SupportedActions exposes
 * OpenInventory only while the owner is alive, has a controlling player and has no "CombatMode"
 * effect. Use then opens the "CharacterMenu" menu, with the local identity as viewer and the
 * owner's identity as target, but only when a keychain system exists. The open menu is held until
 * its OnClosing event clears it, so this object opens at most one menu at a time. Hint text uses
 * the identity's name, falling back to entity names and then "character".
 */
using System;
using Medieval.Entities.Cube;
using Medieval.GUI.ContextMenu;
using ObjectBuilders.Definitions.GUI;
using Sandbox.Game.Entities;
using Sandbox.Game.Entities.Entity.Stats;
using Sandbox.Game.Multiplayer;
using Sandbox.Game.Players;
using Sandbox.Game.World;
using VRage;
using VRage.Game;
using VRage.Game.Entity;
using VRage.Game.Entity.UseObject;
using VRage.Utils;
using VRage.Input;
using VRageMath;
using VRageRender.Import;
using Sandbox.Graphics;

namespace Medieval.Entities.UseObject
{
    [MyUseObject("character")]
    public class MyUseObjectCharacter : MyUseObjectBase, IMyMedievalUseObject
    {
        public readonly Matrix LocalMatrix;

        /// <summary>
        /// The subtype string of this id names the menu Use opens.
        /// </summary>
        public static MyDefinitionId m_contextMenuId = new MyDefinitionId(typeof(MyObjectBuilder_ContextMenu), "CharacterMenu");
        /// <summary>
        /// Non-null while a menu from this object is open; OnCloseContextMenu resets it, which lets
        /// Use open a new one.
        /// </summary>
        private MyContextMenu m_currentlyOpenMenu;



        public MyUseObjectCharacter(MyEntity owner, MyModelDummy dummyData, uint key)
            : base(owner, dummyData)
        {
            LocalMatrix = dummyData.Matrix;
        }
        
        public override MatrixD ActivationMatrix
        {
            get { return LocalMatrix * Owner.WorldMatrix; }
        }

        public override MatrixD WorldMatrix
        {
            get { return Owner.WorldMatrix; }
        }


        public override bool ShowOverlay
        {
            get
            {
                return true;
            }
        }



        public override UseActionEnum SupportedActions
        {
            get
            {
                // If there is no stat component, the character counts as alive and the combat
                // check is skipped.
                MyEntityStatComponent stats = Owner.Components.Get<MyEntityStatComponent>();
                bool dead = stats != null && stats.IsDead();

                MyPlayer controller = MyPlayers.Static.GetControllingPlayer(Owner);

                // None hides the interaction for dead characters, characters without a controlling
                // player, and characters in combat mode.
                if (dead || controller == null || (stats != null && stats.HasEffect(MyStringHash.GetOrCompute("CombatMode"))))
                    return UseActionEnum.None;

                return UseActionEnum.OpenInventory;
            }
        }

        public override bool ContinuousUsage
        {
            get { return false; }
        }


        public override void Use(UseActionEnum actionEnum, MyEntity user)
        {
            if (actionEnum == UseActionEnum.OpenInventory)
            {
                // Do not show anything for empty identites.
                MyIdentity id = MyIdentities.Static.GetIdentityFromEntity(Owner);
                if (id == null)
                    return;
                // Only run the logic if we are in keychain mode.
                var keychainSystem = MySession.Static.Components.Get<GameSystems.MyKeychainSystem>();
                if (keychainSystem == null)
                    return;
                // Only do this when is valid and nothing is already open.
                if (id.Id != 0 && m_currentlyOpenMenu == null)
                {
                    // The local identity opens the menu about the owner's identity; an identity id
                    // of 0 skips this block.
                    m_currentlyOpenMenu = MyContextMenuScreen.OpenMenu(Owner, m_contextMenuId.SubtypeId.String, MySession.Static.LocalIdentityId, id.Id);
                    // Without this subscription the field would never clear, and Use would never
                    // open another menu.
                    m_currentlyOpenMenu.OnClosing += OnCloseContextMenu;
                }
            }
        }

        private void OnCloseContextMenu(MyContextMenu obj)
        {
            m_currentlyOpenMenu = null;
        }

        public override MyActionDescription GetActionInfo(UseActionEnum actionEnum)
        {
            // Starts from DisplayNameText, which an identity's name replaces. For example, an
            // identity with a blank name falls through to Owner.DisplayName, and then to
            // "character".
            string displayName = Owner.DisplayNameText;
            MyIdentity identity = MyIdentities.Static.GetIdentityFromEntity(Owner);
            if (identity != null)
                displayName = identity.DisplayName;

            if (string.IsNullOrWhiteSpace(displayName))
                displayName = Owner.DisplayName;

            if (string.IsNullOrWhiteSpace(displayName))
                displayName = "character";

            if (actionEnum == UseActionEnum.OpenInventory)
            {
                return new MyActionDescription
                {
                    Text = MyMedievalTexts.InteractionHint_Character,
                    FormatParams = new object[] { MyKeysToString.GetLocalizedShortcut(MyGameInput.Static, MyStringHash.GetOrCompute("CharacterUse")), displayName }
                };
            }

            return default(MyActionDescription);
        }


        public override bool HandleInput()
        {
            // false because character already handles the input
            return false;
        }

        public override void OnSelectionLost()
        {
        }


        public override bool PlayIndicatorSound { get { return true; } }

        /// <summary>
        /// Always returns false; this object performs no work through the synced use path.
        /// </summary>
        bool IMyMedievalUseObject.UseInternal(UseActionEnum actionEnum, MyEntity user, float direction)
        {
            return false;
        }

        MySyncUseObject IMyMedievalUseObject.SyncObject { get { return SyncObject; } }
        private MySyncUseObject SyncObject { get; set; }

        public override UseActionEnum GetPrimaryAction()
        {
            return UseActionEnum.OpenInventory;
        }

        /// <summary>
        /// Continuous use mirrors the primary action, OpenInventory.
        /// </summary>
        public UseActionEnum GetContinuousAction()
        {
            return GetPrimaryAction();
        }
    }
}
