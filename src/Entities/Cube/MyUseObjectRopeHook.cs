/*
 * Handles interaction with rope dummies on an entity that has a rope attachment component; the
 * dummy name picks a rope-drum winding point, a release point or a plain hook. Whether the local
 * rope tool is active decides what is offered. With the tool, Manipulate toggles the lock of a
 * lockable drum through a synced request, which UseInternal applies on the server. Without the
 * tool, the release point opens a context menu and the winding point opens a drum settings screen.
 * GetActionInfo builds the matching hint, and IsInteractionBtnKeyValid picks the valid tool button
 * from whether a rope is already attached.
 */
using Havok;
using Medieval.Constants;
using Medieval.Definitions;
using Medieval.Entities.Components.Blocks;
using Medieval.Entities.Components.Crafting;
using Medieval.Entities.Components.Farming;
using Medieval.Entities.Components.Mechanical;
using Medieval.GameSystems;
using Medieval.GameSystems.Tools;
using Medieval.GUI;
using Medieval.GUI.ContextMenu;
using Medieval.GUI.Ingame;
using Medieval.GUI.Ingame.Other;
using Medieval.GUI.MainMenu;
using Medieval.ObjectBuilders.Blocks;
using Medieval.ObjectBuilders.Definitions;
using Medieval.ObjectBuilders.Definitions.BlockGeneration;
using ObjectBuilders.Components;
using ObjectBuilders.Components.Ownership;
using Sandbox;
using Sandbox.Definitions;
using Sandbox.Definitions.Components;
using Sandbox.Engine.Voxels;
using Sandbox.Game.Entities;
using Sandbox.Game.Multiplayer;
using Sandbox.Game.Players;
using Sandbox.Game.World;
using Sandbox.Graphics;
using Sandbox.Graphics.GUI;
using System;
using VRage.Components;
using VRage.Components.Block;
using VRage.Entities;
using VRage.Entity.Block;
using VRage.Game;
using VRage.Game.Components;
using VRage.Game.Definitions;
using VRage.Game.Entity;
using VRage.Game.Entity.UseObject;
using VRage.Game.Models;
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.Input;
using VRage.Network;
using VRage.Physics;
using VRage.Serialization;
using VRage.Session;
using VRage.Utils;
using VRageMath;
using VRageRender.Import;

namespace Medieval.Entities.Cube
{
    [MyUseObject("rope")]
    [MyUseObject("ropewinding")]
    [MyUseObject("roperelease")]
    class MyUseObjectRopeHook : MyUseObjectBase, IMyMedievalUseObject
    {
        /// <summary>
        /// The owning entity; the constructor requires it to have a rope attachment component.
        /// </summary>
        public readonly MyEntity Entity;

        /// <summary>
        /// Dummy transform relative to the owner; it is combined with the owner's world matrix in
        /// ActivationMatrix.
        /// </summary>
        public readonly Matrix LocalMatrix;

        private MySyncUseObject m_syncObject;
        MySyncUseObject IMyMedievalUseObject.SyncObject => m_syncObject;

        /// <summary>
        /// Set only for the release dummy, while m_ropeDrum is set only for the winding dummy, so a
        /// plain hook has neither.
        /// </summary>
        private bool m_isRelease;
        private MyRopeDrumComponent m_ropeDrum;
        private MyMechanicalRopeAttachmentComponent m_attach;

        private MyRopeDrumSettingsScreen m_activeRopeDrumSettingsScreen;

        public MyUseObjectRopeHook(MyEntity owner, MyModelDummy dummyData, uint key) : base(owner, dummyData)
        {
            Entity = owner;
            LocalMatrix = dummyData.Matrix;

            // Construction fails for owners without a rope attachment, and a winding dummy also
            // needs that attachment to be a rope drum.
            if (!(Entity.Components.TryGet(out m_attach))) throw new ArgumentException("Parent entity is not a rope attachment point.");
            if (dummyData.Name == "detector_ropewinding")
            {
                m_ropeDrum = m_attach as MyRopeDrumComponent;
                if (m_ropeDrum == null) throw new ArgumentException("Parent entity is not a rope drum.");
            }
            else if (dummyData.Name == "detector_roperelease")
            {
                m_isRelease = true;
            }

            // Use requests sent through this object carry the owner's entity id and this dummy's
            // key.
            m_syncObject = new MySyncUseObject(Entity.EntityId, key, MySyncUseObject.HandleFlags.EVERYONE);
        }

        public override MatrixD ActivationMatrix => LocalMatrix * Entity.WorldMatrix;

        public override MatrixD WorldMatrix => Entity.WorldMatrix;

        public override uint RenderObjectID => Entity.Render.GetRenderObjectID();

        public override int InstanceID => -1;
        public override bool ShowOverlay => true;

        public override UseActionEnum GetPrimaryAction()
        {
            return UseActionEnum.Manipulate;
        }

        public override UseActionEnum GetContinuousAction()
        {
            return UseActionEnum.OpenInventory;
        }

        public override UseActionEnum SupportedActions
        {
            get
            {
                // Example: with the rope tool active only Manipulate is offered; without it, a
                // release or drum point offers OpenInventory and a plain hook offers nothing.
                UseActionEnum flags = 0;
                if (MyRopeToolBehavior.IsActiveLocally) flags |= UseActionEnum.Manipulate;
                if (!MyRopeToolBehavior.IsActiveLocally && (m_isRelease || m_ropeDrum != null)) flags |= UseActionEnum.OpenInventory;

                return flags;
            }
        }

        public override void Use(UseActionEnum actionEnum, MyEntity entity)
        {
            // Only entities controlled by a player can use the hook.
            if (MyPlayers.Static.GetControllingPlayer(entity) == null)
                return;
            if (actionEnum == UseActionEnum.OpenInventory)
            {
                if (m_isRelease)
                {
                    // A second release menu is not opened while one is already shown.
                    if (MyContextMenuScreen.GetContextMenu("RopeReleaseMenu") != null)
                        return;
                    MyContextMenuScreen.OpenMenu(Entity, "RopeReleaseMenu", entity, Entity);
                }
                else if (m_ropeDrum != null)
                {
                    // Only one drum settings screen opens at a time, whichever drum it belongs to.
                    if (MyScreenManager.GetFirstScreenOfType<MyRopeDrumSettingsScreen>() != null)
                        return;

                    MyGuiSandbox.AddScreen(new MyRopeDrumSettingsScreen(m_ropeDrum));
                }
            }
            else if (actionEnum == UseActionEnum.Manipulate)
            {
                // Only a lockable drum reacts to Manipulate, and the toggle is sent through the
                // sync object rather than applied here.
                if (m_ropeDrum is MyLockableRopeDrumComponent)
                {
                    m_syncObject.RequestUse(Entity.EntityId, entity.EntityId, actionEnum, 0f, 0);
                }
            }
        }

        private void OnLockableDrumSettingsClosed(MyGuiScreenBase source)
        {
            m_activeRopeDrumSettingsScreen.Closed -= OnLockableDrumSettingsClosed;
            m_activeRopeDrumSettingsScreen = null;
        }

        /// <summary>
        /// On the server, a lockable drum flips between locked and unlocked. On clients, or for
        /// other points, nothing changes, yet true is returned either way.
        /// </summary>
        public bool UseInternal(UseActionEnum actionEnum, MyEntity entity, float direction)
        {
            var lockableDrum = m_ropeDrum as MyLockableRopeDrumComponent;
            if (lockableDrum != null && Sync.IsServer)
            {
                if (lockableDrum.Locked)
                    lockableDrum.UnLock();
                else
                    lockableDrum.Lock();
            }
            return true;
        }

        private string GetDisplayName()
        {
            // Falls back to the block definition's display name; the result can still be null or
            // empty for an entity that is not a block.
            var displayName = Entity.DisplayName;
            if(string.IsNullOrEmpty(displayName))
            {
                var block = Entity.Components.Get<MyBlockComponent>();
                if (block != null)
                    displayName = block.Block.Definition.DisplayNameText;
            }
            return displayName;
        }

        public override MyActionDescription GetActionInfo(UseActionEnum actionEnum)
        {
            var displayName = GetDisplayName();

            switch (actionEnum)
            {
                // Manipulate uses the blank text entry with a single empty format parameter.
                case UseActionEnum.Manipulate:
                    MyStringId entryBlank = MyMedievalTexts.Blank;
                    string empty = "";

                    return new MyActionDescription
                    {
                        Text = entryBlank,
                        FormatParams = new object[]
                        {
                            empty
                        },
                        IsTextControlHint = false
                    };
                case UseActionEnum.OpenInventory:
                    if (m_isRelease)
                    {
                        return new MyActionDescription
                        {
                            Text = MyMedievalTexts.NotificationEditRopeRelease,
                            FormatParams = new object[]
                            {
                            MyKeysToString.GetLocalizedShortcut(MyGameInput.Static, MyStringHash.GetOrCompute("CharacterUse"), false)
                            },
                            IsTextControlHint = false
                        };
                    }
                    // Lockable drum hints also need an owner. The text follows the current lock
                    // state, and the use key is passed on both sides of the display name.
                    if (m_ropeDrum as MyLockableRopeDrumComponent != null && Owner != null)
                    {
                        var useControlName = MyKeysToString.GetLocalizedShortcut(MyGameInput.Static, MyStringHash.GetOrCompute("CharacterUse"), false);

                        return new MyActionDescription
                        {
                            Text = (m_ropeDrum as MyLockableRopeDrumComponent).Locked ? MyMedievalTexts.Notification_InteractLockableDrumUnlock : MyMedievalTexts.Notification_InteractLockableDrumLock,
                            FormatParams = new object[]
                            {
                                useControlName,
                                displayName,
                                useControlName
                            },
                            IsTextControlHint = false
                        };
                    }
                    // Every other OpenInventory case, such as a non-lockable drum or a lockable
                    // drum without an owner, gets the edit-drum hint.
                    return new MyActionDescription
                    {
                        Text = MyMedievalTexts.NotificationEditLockableDrum,
                        FormatParams = new object[]
                            {
                            MyKeysToString.GetLocalizedShortcut(MyGameInput.Static, MyStringHash.GetOrCompute("CharacterUse"), false)
                            },
                        IsTextControlHint = false
                    };
                // Any other action gets an empty description.
                default:
                    return default(MyActionDescription);
            }
        }

        public override bool HandleInput()
        {
            return true;
        }

        public override bool ContinuousUsage
        {
            get
            {
                return true;
            }
        }

        public override bool PlayIndicatorSound
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Without the rope tool the base rules decide. With it, the primary tool action is valid
        /// only while no rope is attached, and the secondary one only while a rope is attached.
        /// Example: tool active and a rope attached, so only SECONDARY_TOOL_ACTION returns true.
        /// </summary>
        public override bool IsInteractionBtnKeyValid(MyStringId buttonKey)
        {
            if (!MyRopeToolBehavior.IsActiveLocally && base.IsInteractionBtnKeyValid(buttonKey))
            {
                return true;
            }
            if (MyRopeToolBehavior.IsActiveLocally && !m_attach.HasRope() && MyControlsGeneral.PRIMARY_TOOL_ACTION == buttonKey)
            {
                return true;
            }
            return MyRopeToolBehavior.IsActiveLocally && m_attach.HasRope() && MyControlsGeneral.SECONDARY_TOOL_ACTION == buttonKey;
        }
    }
}
