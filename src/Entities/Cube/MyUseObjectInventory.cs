/*
 * Opens the owner's inventory, or its crafting screen when it has a crafting component, and is
 * registered under both the inventory and conveyor use-object names. On a client, Use sends a
 * request through a sync object that involves the server and the requesting client; on the server,
 * Use calls UseInternal directly. UseInternal acts only for the local character. It checks
 * interaction permission with the area permission system when one exists, then either shows the
 * screen or posts a denial notification. Failure codes reported by the sync object are mapped to
 * HUD notifications.
 */
using System;
using Medieval.Constants;
using Medieval.Entities.Components.Crafting;
using Medieval.Entities.UseObject;
using Medieval.GameSystems;
using Medieval.GUI.Hud;
using Sandbox.Game;
using Sandbox.Game.Components;
using Sandbox.Game.Entities;
using Sandbox.Game.Gui;
using Sandbox.Game.Multiplayer;
using Sandbox.Game.Players;
using Sandbox.Game.World;
using Sandbox.Graphics;
using Sandbox.Graphics.GUI;
using VRage;
using VRage.Components.Block;
using VRage.Components.Entity;
using VRage.Components.Entity.CubeGrid;
using VRage.Game.Components;
using VRage.Game.Entity;
using VRage.Game.Entity.UseObject;
using VRage.Input;
using VRage.Utils;
using VRageMath;
using VRageRender.Import;

namespace Medieval.Entities.Cube
{
  [MyUseObject("inventory")]
  [MyUseObject("conveyor")]
  class MyUseObjectInventory : MyUseObjectBase, IMyMedievalUseObject
  {
    public readonly MyEntity Entity;
    public readonly Matrix LocalMatrix;
    /// <summary>
    /// Failure codes compared in SyncObject_Failed; they are computed once and shared by all
    /// instances.
    /// </summary>
    static readonly MyStringHash InventoryFullCode = MyStringHash.GetOrCompute("InventoryFull");
    static readonly MyStringHash IncompleteGridCode = MyStringHash.GetOrCompute("IncompleteGrid");

    MyHudNotification m_cannotInteractNotification;

    public MySyncUseObject SyncObject { get; private set; }

    public MyInventoryBase Inventory
    {
      get
      {
        if (Entity != null)
          return Entity.GetInventory();
        return Entity.Components.Contains<MyInventoryBase>() ? Entity.Components.Get<MyInventoryBase>() : null;
      }
    }

    public MyUseObjectInventory(MyEntity owner, MyModelDummy dummyData, uint key) : base(owner, dummyData)
    {
      Entity = owner;
      LocalMatrix = dummyData.Matrix;
      SyncObject = new MySyncUseObject(owner.EntityId, key, MySyncUseObject.HandleFlags.SERVER_AND_REQUESTING_CLIENT);
      // Subscribed here so that failure codes from the sync object reach the HUD.
      SyncObject.Failed += SyncObject_Failed;
      m_cannotInteractNotification = new MyHudNotification(MyMedievalTexts.NotificationInteractionDenied, 2500, null, MyGuiConstants.NOTIFICATION_COLOR_ERROR, MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER, 2, MyNotificationLevel.Normal);
      // The entity name is formatted into the denial text only once, at construction, so later
      // renames are not reflected.
      if (Entity != null)
        m_cannotInteractNotification.SetTextFormatArguments(Entity.DisplayNameText);
    }

    void SyncObject_Failed(MyStringHash code)
    {
      // Codes other than these two are ignored without a notification.
      if (code == InventoryFullCode)
        MyHud.Notifications.Add(MyNotificationSingletons.InventoryFull);
      else if(code == IncompleteGridCode)
        MyHud.Notifications.Add(MyNotificationSingletons.IncompleteGrid);
    }

    public override MatrixD ActivationMatrix => LocalMatrix * Entity.WorldMatrix;

    public override MatrixD WorldMatrix => Entity.WorldMatrix;

    public override uint RenderObjectID
    {
      get
      {
        // Closing or closed entities report uint.MaxValue rather than querying their render
        // component.
        if (Entity.MarkedForClose || Entity.Closed)
          return uint.MaxValue;

        // A block attached to a parent is rendered through the parent grid's render component, so
        // the ID comes from there; entities without a parent or without a block component use
        // their own render ID.
        if (Entity.Parent != null)
        {
          MyBlockComponent blockComponent = Entity.Components.Get<MyBlockComponent>();
          if (blockComponent != null)
            return (Entity.Parent.Render as MyRenderComponentGrid).GetBlockRenderObjectID(blockComponent.Block);
        }
        return Entity.Render.GetRenderObjectID();
      }
    }

    public override int InstanceID => -1;

    public override bool ShowOverlay
    {
      get
      {
        return true;
      }
    }

    public override UseActionEnum GetPrimaryAction()
    {
      return UseActionEnum.OpenInventory;
    }

    public override UseActionEnum SupportedActions
    {
      get
      {
        return UseActionEnum.OpenInventory;
      }
    }

    public override void Use(UseActionEnum actionEnum, MyEntity user)
    {
      if (actionEnum != UseActionEnum.OpenInventory)
        return;
      // Clients ask through the sync object; the server runs the handler itself without a round
      // trip.
      if (!Sync.IsServer)
      {
        SyncObject.RequestUse(Entity.EntityId, user.EntityId, actionEnum, 0.0f, 0L);
      }
      else
      {
        UseInternal(actionEnum, user, 0.0f);
      }
    }

    public bool UseInternal(UseActionEnum actionEnum, MyEntity entity, float direction)
    {
      // Nothing happens unless the user is this machine's local character, yet true is returned in
      // every case.
      if (actionEnum == UseActionEnum.OpenInventory && entity != null && (entity == MySession.Static.LocalCharacter))
      {
        MyAreaPermissionSystem instance = MySession.Static.Components.Get<MyAreaPermissionSystem>();
        MyIdentity identityFromEntity = MyIdentities.Static.GetIdentityFromEntity(entity);
        // With no area permission system, any local user may open it; otherwise the user's
        // identity must hold the interaction permission on this entity.
        if (instance == null || instance.HasPermission(identityFromEntity.Id, Entity, MyPermissionsConstants.Interaction))
          ShowInventory(entity);
        else
          MyHud.Notifications.Add(m_cannotInteractNotification);
      }
      return true;
    }

    void ShowInventory(MyEntity user)
    {
      // A crafting scheduler takes priority, then any crafting component; only entities with
      // neither get the plain inventory screen.
      MyEntityComponent scheduler = Entity.Get<MyCraftingScheduler>();
      if (scheduler == null)
        scheduler = Entity.Get<MyCraftingComponentBase>();
      if (scheduler != null)
        MyGuiScreenHudMedieval.Static.ShowCrafting(scheduler);
      else
      {
        MyInventory inventory = Entity.GetInventory();
        MyGuiScreenHudMedieval.Static.ShowInventory(inventory);
      }
    }

    public override MyActionDescription GetActionInfo(UseActionEnum actionEnum)
    {
      string displayName = Owner.DisplayName;
      if (string.IsNullOrEmpty(displayName))
      {
        var block = Owner.Get<MyBlockComponent>();
        if (block != null)
        {
          displayName = block.Block.Definition.DisplayNameText;
        }
        else
        {
          displayName = Entity.DisplayNameText;
        }
      }
      // Only OpenInventory has a hint; other actions get an empty default description, though the
      // name above is still resolved.
      if (actionEnum == UseActionEnum.OpenInventory)
        return new MyActionDescription()
        {
          Text = MyMedievalTexts.NotificationHintPressToOpenInventory,
          FormatParams = new object[2]
          {
            MyKeysToString.GetLocalizedShortcut(MyGameInput.Static, MyStringHash.GetOrCompute("CharacterUse"), false),
            displayName
          },
          IsTextControlHint = false
        };
      return default(MyActionDescription);
    }

    public override bool ContinuousUsage => false;

    public override bool HandleInput() => false;

    public override void OnSelectionLost()
    {
    }

    public override bool PlayIndicatorSound => true;
  }
}
