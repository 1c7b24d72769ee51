/*
 * Makes an entity usable through the generic use-object interface. The primary action checks
 * access, then asks the entity state component for the transition the definition maps from the
 * current state and the dummy used. The secondary action opens an access-permission context menu
 * after an area-ownership check. On the server, a user who is not the local character is handled
 * by sending client events to that user's player. The events are a cannot-interact notice, a
 * cannot-configure notice, and the request to open the menu. The class also builds tooltip text
 * and reports which event-bus events it raises.
 */
using System;
using System.Collections.Generic;
using Medieval.Definitions.Entities;
using Medieval.Entities.UseObject;
using Medieval.GUI.ContextMenu;
using Medieval.GameSystems;
using ObjectBuilders.Components;
using ObjectBuilders.Definitions.GUI;
using Sandbox.Game;
using Sandbox.Game.Entities;
using Sandbox.Game.Entities.Inventory;
using Sandbox.Game.EntityComponents;
using Sandbox.Game.Gui;
using Sandbox.Game.Multiplayer;
using Sandbox.Game.Players;
using Sandbox.Game.World;
using Sandbox.Graphics;
using Sandbox.Graphics.GUI;
using VRage;
using VRage.Components;
using VRage.Components.Block;
using VRage.Game;
using VRage.Game.Components;
using VRage.Game.Entity;
using VRage.Game.Entity.UseObject;
using VRage.Input;
using VRage.Library.Collections;
using VRage.Logging;
using VRage.Network;
using VRage.Utils;
using VRageMath;

namespace Medieval.Entities.Components
{
    [MyComponent(typeof(MyObjectBuilder_StateUseObjectComponent))]
    [MyDependency(typeof(MyComponentEventBus))]
    [MyDependency(typeof(MyEntityStateComponent), Critical = true)]
    [StaticEventOwner]
    public class MyStateUseObjectComponent : MyEntityComponent, IMyGenericUseObjectInterfaceFiltered, IMyComponentEventProvider
    {
        #region Fields
        /// <summary>
        /// Set in Init. Almost every member reads it without a null check, so it must be a
        /// MyStateUseObjectComponentDefinition.
        /// </summary>
        private MyStateUseObjectComponentDefinition m_definition;

        /// <summary>
        /// Only the subtype string of this id is passed when the menu is opened.
        /// </summary>
        private static MyDefinitionId m_contextMenuId = new MyDefinitionId(typeof(MyObjectBuilder_ContextMenu), "GateMenu");

        /// <summary>
        /// Filled in by the component system from the declared dependencies. The state component is
        /// marked critical, so the component relies on it being there.
        /// </summary>
        [Automatic]
        private readonly MyComponentEventBus m_eventBus;
        [Automatic]
        private readonly MyEntityStateComponent m_stateComponent;

        /// <summary>
        /// Static, so every instance shares these objects. Each display first overwrites the format
        /// argument with the current entity's name.
        /// </summary>
        private static readonly MyHudNotification m_cannotInteractNotification = new MyHudNotification(MyMedievalTexts.NotificationInteractionDenied, 2500, null, MyGuiConstants.NOTIFICATION_COLOR_ERROR);
        private static readonly MyHudNotification m_cannotConfigureNotification = new MyHudNotification(MyMedievalTexts.NotificationConfigurationDenied, 2500, null, MyGuiConstants.NOTIFICATION_COLOR_ERROR);
        #endregion

        #region Properties
        #region Debug        
        public override string DebugName { get { return "State Use Object"; } }
        #endregion
        #endregion

        #region Methods
        public override void Init(MyEntityComponentDefinition definition)
        {
            base.Init(definition);

            // The as-cast gives null for any other definition type, and the later property reads
            // would then throw NullReferenceException.
            m_definition = definition as MyStateUseObjectComponentDefinition;
        }
        public override void OnAddedToScene()
        {
            base.OnAddedToScene();

            MyUseObjectsComponentBase useObjComponent = Container.Get<MyUseObjectsComponentBase>();

            // A missing use-objects component is only logged. Use can then not be triggered
            // through it, but the component stays in the scene.
            if (useObjComponent == null)
            {
                MyLog.Default.Error("No MyUseObjectGeneric for this MyStateUseObjectComponent! Type: " + m_definition.Id.ToString());
                return;
            }
        }
        public override void OnRemovedFromScene()
        {
            var useObjComp = Container.Get<MyUseObjectsComponentBase>();

            if (useObjComp != null)
            {
                // The list comes from a pool and goes back to it when the using block ends.
                using (PoolManager.Get(out List<MyUseObjectGeneric> objs))
                {
                    useObjComp.GetInteractiveObjects(objs);
                    foreach (var obj in objs)
                    {
                        // Only use objects bound to this instance are cleared, so interfaces owned
                        // by other components stay intact.
                        if(obj.Interface == this)
                        {
                            obj.Interface = null;
                        }
                    }
                }
            }

            base.OnRemovedFromScene();
        }

        // IMyGenericUseObjectInterfaceFiltered implementation
        public UseActionEnum SupportedActions { get { return PrimaryAction | SecondaryAction; } }
        /// <summary>
        /// Both action values come from the definition and decide which branch Use takes.
        /// </summary>
        public UseActionEnum PrimaryAction { get { return m_definition.PrimaryAction;} }
        public UseActionEnum SecondaryAction { get { return m_definition.SecondaryAction;} }

        /// <summary>
        /// False means each use is a single press rather than a held, repeated use.
        /// </summary>
        public bool ContinuousUsage { get { return false; } }

        public bool AppliesTo(string dummyName)
        {
            // A null dummy name matches, so a use with no specific dummy is always accepted.
            return dummyName == null || m_definition.HasDummy(dummyName);
        }

        /// <summary>
        /// Every call first raises an event named after the action, whether or not the action later
        /// succeeds. Any exception is logged with entity context and rethrown.
        /// </summary>
        public void Use(string dummyName, UseActionEnum actionEnum, MyEntity user)
        {
            try
            {
                // Invoke action event
                MyComponentEventBus eventBus = Entity.Components.Get<MyComponentEventBus>();
                // The event name is the enum value's name, which is the same string HasEvent
                // compares against.
                if (eventBus != null)
                    eventBus.Invoke(actionEnum.ToString(), false);

                // If the definition sets the primary and secondary actions to the same value, only
                // this first branch runs.
                if (actionEnum == PrimaryAction)
                {
                    // check for access permissions
                    if (m_definition.SupportsAccessSettings && !CheckAccessPermissions(user))
                    {
                        // The denied effect plays with the second argument true, unlike the action
                        // event above.
                        m_eventBus?.Invoke(m_definition.PermissionDeniedEffect, true);
                        return;
                    }

                    // do state transition
                    MyStringHash currentState = MyStringHash.NullOrEmpty;
                    // With no state component, the transition lookup runs from the empty state.
                    if (m_stateComponent != null)
                        currentState = m_stateComponent.CurrentState;

                    MyStringHash newState = m_definition.GetTransitionForDummy(dummyName, currentState);
                    // An empty result means the definition has no transition for this dummy in
                    // this state, so nothing happens.
                    if (newState != MyStringHash.NullOrEmpty)
                        m_stateComponent?.TransitionTo(newState);
                }
                else if (actionEnum == SecondaryAction)
                {
                    if (m_definition.SupportsAccessSettings)
                    {
                        // On a server whose own character is not the user, the menu cannot be
                        // shown locally. It is raised as a client event aimed at the user's
                        // player, and it is dropped if no player controls that entity.
                        if (Sync.IsServer && MySession.Static.LocalCharacter != user)
                        {
                            var userPlayer = MyPlayers.Static.GetControllingPlayer(user);
                            if (userPlayer != null)
                                MyMultiplayer.RaiseStaticEvent(x => ShowContextMenu, Entity.EntityId, user.EntityId, userPlayer);
                            return;
                        }
                        // Reached on a client, or on a server acting for its local character.
                        ShowContextMenu(user);
                    }
                }
            }
            catch (Exception e)
            {
                if (m_definition != null)
                    MyLog.Default.Error("[MyStateUseObjectComponent] Exception occurred for id: " + m_definition.ToString());
                else
                    MyLog.Default.Error("[MyStateUseObjectComponent] Exception occurred with null definition");
                MyLog.Default.Error("[MyStateUseObjectComponent] Entity null: " + (Entity == null));
                if (Entity != null)
                    MyLog.Default.Error("[MyStateUseObjectComponent] Entity marked for close: " + Entity.MarkedForClose);
                // A bare throw rethrows the same exception with its original stack after the
                // context is logged.
                throw;
            }
        }

        /// <summary>
        /// Runs on the receiving client and looks both entities up again by id, because only ids
        /// cross the network.
        /// </summary>
        [Event, Reliable, Client]
        private static void ShowContextMenu(long entityId, long userId)
        {
            if (!MyEntities.TryGetEntityById(entityId, out var entity))
                return;
            if (!MyEntities.TryGetEntityById(userId, out var user))
                return;

            MyStateUseObjectComponent comp = entity.Get<MyStateUseObjectComponent>();

            comp?.ShowContextMenu(user);
        }

        private void ShowContextMenu(MyEntity user)
        {
            // Only one context menu may be open at a time.
            if (MyContextMenuScreen.IsContextMenuOpen)
                return;

            // Opening the configuration menu needs area-ownership rights, a separate check from
            // the access permissions used for the primary action.
            if (!CheckSharePermissions(user))
                return;

            // The area owner at the entity's position is handed to the menu, or 0 when no planet
            // area is found.
            var ownerId = GetOwnerId();

            MyAccessPermissionComponent permission = Entity.Components.Get<MyAccessPermissionComponent>();
            // Without an access-permission component there is nothing to configure, so no menu
            // opens.
            if (permission != null)
                MyContextMenuScreen.OpenMenu(Entity, m_contextMenuId.SubtypeId.String, permission, ownerId);
        }

        /// <summary>
        /// Uses the entity's position rather than a bounding-box centre. It returns 0 when there is
        /// no planet or either planet component is missing.
        /// </summary>
        private long GetOwnerId()
        {
            Vector3D gpos = Entity.PositionComp.GetPosition();
            var closestPlanet = MyGamePruningStructureSandbox.GetClosestPlanet(gpos);
            if (closestPlanet == null)
                return 0;

            closestPlanet.Components.TryGet<MyPlanetAreasComponent>(out var planetAreas);
            if (planetAreas == null)
                return 0;

            closestPlanet.Components.TryGet<Planet.MyPlanetAreaOwnershipComponent>(out var planetAreaOwner);
            if (planetAreaOwner == null)
                return 0;

            // Areas are looked up by an offset from the planet centre, not by world coordinates.
            long area = planetAreas.GetArea(gpos - closestPlanet.PositionComp.GetPosition());
            return planetAreaOwner.GetAreaOwner(area);
        }

        /// <summary>
        /// Falls back to the block definition's display text when the entity has no name of its
        /// own. The result can still be null or empty when neither exists.
        /// </summary>
        private string GetDisplayName()
        {
            string name = Entity.DisplayName;
            if (string.IsNullOrEmpty(name))
            {
                var block = Entity.Components.Get<MyBlockComponent>();
                if (block != null)
                    name = block.Block.Definition.DisplayNameText;
            }
            return name;
        }

        /// <summary>
        /// Used for tooltip
        /// </summary>
        public MyActionDescription GetActionInfo(string dummyName, UseActionEnum actionEnum)
        {
            // The action label depends on the current state. For a two-state entity, for example,
            // the same dummy can show a different verb in each state.
            MyStringId action = m_definition.GetActionForDummy(dummyName, m_stateComponent != null ? m_stateComponent.CurrentState : MyStringHash.NullOrEmpty);
            // With no action for this dummy and state, an empty description is returned so no
            // tooltip text shows.
            if(action == MyStringId.NullOrEmpty)
            {
                return new MyActionDescription()
                {
                    Text = MyStringId.NullOrEmpty,
                    FormatParams = null,
                    IsTextControlHint = false,
                    IsPrimary = false,
                    Icon = string.Empty,
                };
            }

            string localisedAction = MyTexts.GetString(action);

            object[] format;
            // Prepare format to MyStateUseObjectComponentShort tooltip
            string entityName = GetDisplayName();

            // The definition's tooltip format gets three arguments here (use key, action, entity
            // name). With access settings it gets a fourth, the secondary action label.
            if (!m_definition.SupportsAccessSettings)
            {
                format = new object[]
                {
                    MyKeysToString.GetLocalizedShortcut(MyGameInput.Static, MyStringHash.GetOrCompute("CharacterUse")), // USE key
                    localisedAction, // Action Button
                    entityName, // Entity name
                };
            }
            else
            {
                MyStringHash currentState = MyStringHash.NullOrEmpty;
                if (m_stateComponent != null)
                    currentState = m_stateComponent.CurrentState;

                // The secondary label is looked up against the current state in the same way as
                // the primary one.
                string secondaryLocalisedAction = MyTexts.GetString(m_definition.GetSecondaryActionForDummy(dummyName, currentState));

                format = new object[]
                {
                    MyKeysToString.GetLocalizedShortcut(MyGameInput.Static, MyStringHash.GetOrCompute("CharacterUse")), // USE key
                    localisedAction, // Action Button
                    entityName, // Entity name
                    secondaryLocalisedAction, // Secondary action Button
                };
            }

            return new MyActionDescription()
            {
                Text = m_definition.Tooltip,
                FormatParams = format,
                IsTextControlHint = false,
                IsPrimary = false,
                Icon = string.Empty,
            };
        }

        private bool CheckAccessPermissions(MyEntity user)
        {
            MyAccessPermissionComponent permission = Entity.Components.Get<MyAccessPermissionComponent>();
            // A user entity with no identity is always denied.
            MyIdentity identity = MyIdentities.Static.GetIdentityFromEntity(user);
            if (identity == null)
                return false;

            // A missing permission component means no restriction, so any user with an identity
            // passes.
            if (permission == null || permission.Permissions.HasPermission(identity.Id))
                return true;

            // The local player sees the notice directly. On a server, a remote user's player is
            // sent the client event instead.
            if(user == MySession.Static.LocalCharacter)
            {
                m_cannotInteractNotification.SetTextFormatArguments(GetDisplayName());
                MyHud.Notifications.Add(m_cannotInteractNotification);
            }
            else if (Sync.IsServer)
            {
                MyPlayer player = MyPlayers.Static.GetPlayer(identity);
                if (player != null)
                    MyMultiplayer.RaiseStaticEvent(x => DisplayCannotInteract, Entity.EntityId, player);
            }
            return false;
        }

        [Event, Reliable, Client]
        private static void DisplayCannotInteract(long entityId)
        {
            if (!MyEntities.TryGetEntityById(entityId, out var entity))
                return;

            MyStateUseObjectComponent comp = entity.Get<MyStateUseObjectComponent>();
            if (comp == null)
                return;

            // Shares the static notification, so the name is set just before it is added to the
            // HUD.
            m_cannotInteractNotification.SetTextFormatArguments(comp.GetDisplayName());
            MyHud.Notifications.Add(m_cannotInteractNotification);
        }

        private bool CheckSharePermissions(MyEntity user)
        {
            MyAreaOwnershipSystem ownershipSystem = MySession.Static.Components.Get<MyAreaOwnershipSystem>();
            // Without an area-ownership system, configuration is allowed for any user.
            if (ownershipSystem == null)
                return true;

            MyIdentity identity = MyIdentities.Static.GetIdentityFromEntity(user);
            if (identity == null)
                return false;

            MyAccessPermissionHelper.Accessor? accessor = ownershipSystem.GetAreaPermissions(Entity.PositionComp.GetPosition());
            // A null accessor means no area permissions were found for this position, and that
            // counts as denied.
            if (accessor.HasValue && accessor.Value.HasPermission(identity.Id))
                return true;

            if (user == MySession.Static.LocalCharacter)
            {
                m_cannotConfigureNotification.SetTextFormatArguments(GetDisplayName());
                MyHud.Notifications.Add(m_cannotConfigureNotification);
            }
            else if (Sync.IsServer)
            {
                MyPlayer player = MyPlayers.Static.GetPlayer(identity);
                if (player != null)
                    MyMultiplayer.RaiseStaticEvent(x => DisplayCannotConfigure, Entity.EntityId, player);
            }

            return false;
        }

        /// <summary>
        /// Client counterpart of the configure denial. It looks the entity up by id and shows the
        /// notice with that entity's name.
        /// </summary>
        [Event, Reliable]
        private static void DisplayCannotConfigure(long entityId)
        {
            if (!MyEntities.TryGetEntityById(entityId, out var entity))
                return;

            MyStateUseObjectComponent comp = entity.Get<MyStateUseObjectComponent>();
            if (comp == null)
                return;

            m_cannotConfigureNotification.SetTextFormatArguments(comp.GetDisplayName());
            MyHud.Notifications.Add(m_cannotConfigureNotification);
        }

        /// <summary>
        /// Does this component support it. For instance doors might support ActivateLock sound, but a door with no lock wont
        /// </summary>
        public bool HasEvent(string eventName)
        {
            // Actions set to None are skipped, so an event named after None is never reported. The
            // permission-denied effect name always counts.
            if (m_definition.PrimaryAction != UseActionEnum.None)
                if (eventName == m_definition.PrimaryAction.ToString())
                    return true;
            if (m_definition.SecondaryAction != UseActionEnum.None)
                if (eventName == m_definition.SecondaryAction.ToString())
                    return true;
            if (eventName == m_definition.PermissionDeniedEffect)
                return true;
            return false;
        }
        #endregion
    }
}
