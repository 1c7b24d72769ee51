/*
 * Toggles a switchable block through a sync object. The constructor looks for the first owner
 * component implementing IMySwitchableBlock, then the owner itself, and if it finds neither it
 * waits for components to be added. Until a target exists, the placement members return fallbacks
 * and Use sends nothing. Once a target is found, Use requests the toggle with the target's entity
 * id, and UseInternal calls SwitchState.
 */
using Sandbox.Game.Multiplayer;
using Sandbox.Graphics;
using VRage.Components.Block;
using VRage.Game.Components;
using VRage.Game.Entity;
using VRage.Game.Entity.UseObject;
using VRage.Input;
using VRage.Utils;
using VRageMath;
using VRageRender.Import;

namespace Medieval.Entities.Cube
{
  [MyUseObject("switch")]
  class MyUseObjectSwitch : MyUseObjectBase, IMyMedievalUseObject
  {    
    IMySwitchableBlock SwitchBlock;
    Matrix LocalMatrix;
    public MySyncUseObject SyncObject { get; private set; }

    public MyUseObjectSwitch(MyEntity owner, MyModelDummy dummyData, uint key) : base(owner, dummyData)
    {
      // Takes the first matching component; later components implementing the interface are
      // ignored.
      foreach (MyEntityComponent c in owner.Components)
      {       
        SwitchBlock = c as IMySwitchableBlock;
        if (SwitchBlock != null)
          break;
      }
      
      if (SwitchBlock == null)
      {
        SwitchBlock = owner as IMySwitchableBlock;
        // With no target yet, rescan whenever a component is added, since the switchable part may
        // arrive after this use object is built.
        if (SwitchBlock == null)
          owner.Components.ComponentAdded += Components_ComponentAdded;
      }

      LocalMatrix = dummyData.Matrix;

      SyncObject = new MySyncUseObject(owner.EntityId, key, MySyncUseObject.HandleFlags.EVERYONE);
    }

    private void Components_ComponentAdded(MyEntityComponent obj)
    {
      // Rescans all components rather than checking only the added one, and unsubscribes once a
      // target is found so the scanning stops.
      foreach (MyEntityComponent c in Owner.Components)
      {
        SwitchBlock = c as IMySwitchableBlock;
        if (SwitchBlock != null)
          break;
      }

      if (SwitchBlock != null)
        Owner.Components.ComponentAdded -= Components_ComponentAdded;
    }

    public override MatrixD ActivationMatrix
    {
      get
      {
        if (SwitchBlock != null)
          return (LocalMatrix * SwitchBlock.WorldMatrix);
        // Without a target, the dummy matrix is returned untransformed, the world matrix is
        // identity and the render ID is 0.
        return LocalMatrix;
      }
    }

    public override MatrixD WorldMatrix
    {
      get
      {
        if (SwitchBlock != null)
          return SwitchBlock.WorldMatrix;
        return MatrixD.Identity;
      }
    }

    public override uint RenderObjectID
    {
      get
      {
        if (SwitchBlock != null)
          return SwitchBlock.Render.GetRenderObjectID();
        return 0;
      }
    }

    public override int InstanceID
    {
      get
      {
        return -1;
      }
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
      return UseActionEnum.Manipulate;
    }

    public override UseActionEnum SupportedActions
    {
      get
      {
        return UseActionEnum.Manipulate;
      }
    }

    public override void Use(UseActionEnum actionEnum, MyEntity entity)
    {
      MyEntityComponent switchComponent = SwitchBlock as MyEntityComponent;
      // Zero marks that no id was found and cancels the request below. A component target sends
      // its entity's id; an entity target qualifies only if it has a block component.
      long ownerID = 0;
      if (switchComponent != null)
        ownerID = switchComponent.Entity.EntityId;
      else
      {
        MyEntity switchEntity = SwitchBlock as MyEntity;
        if (switchEntity != null && switchEntity.Get<MyBlockComponent>() != null)
          ownerID = switchEntity.EntityId;
      }
      if (ownerID == 0L)
        return;
      SyncObject.RequestUse(ownerID, entity.EntityId, actionEnum, 0.0f, 0L);
    }

    public bool UseInternal(UseActionEnum actionEnum, MyEntity entity, float direction)
    {
      if (actionEnum == UseActionEnum.Manipulate)
        SwitchBlock.SwitchState();
      return true;
    }

    protected virtual string GetDisplayName()
    {
      // Unlike the drum and inventory objects, the block definition's name overrides the entity's
      // own name whenever a block component exists; derived classes may override this.
      string displayName = Owner.DisplayName;
      MyBlockComponent myBlockComponent = Owner.Get<MyBlockComponent>();
      if (myBlockComponent != null)
        displayName = myBlockComponent.Block.Definition.DisplayNameText;
      return displayName;
    }

    public override MyActionDescription GetActionInfo(UseActionEnum actionEnum)
    {
      MyActionDescription actionDescription = new MyActionDescription();
      string displayName = GetDisplayName();
      // The same switch hint is returned for every action.
      actionDescription.Text = MyMedievalTexts.InteractionHint_Switch;
      actionDescription.FormatParams = new object[2]
      {
         MyKeysToString.GetLocalizedShortcut(MyGameInput.Static, MyStringHash.GetOrCompute("CharacterUse"), false),
         displayName
      };
      actionDescription.IsTextControlHint = false;
      return actionDescription;
    }

    public override bool ContinuousUsage
    {
      get
      {
        return false;
      }
    }

    public override bool HandleInput()
    {
      return false;
    }

    public override void OnSelectionLost()
    {
    }

    public override bool PlayIndicatorSound
    {
      get
      {
        return true;
      }
    }
  }
}
