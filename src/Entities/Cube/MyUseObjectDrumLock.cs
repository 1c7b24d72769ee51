/*
 * Locks and unlocks a lockable rope drum on its owner entity. The constructor binds to the owner's
 * MyLockableRopeDrumComponent and creates a sync object keyed by the owner id and the dummy key.
 * Use only sends a request through that sync object, while the toggle itself lives in UseInternal,
 * reached through the IMyMedievalUseObject interface. GetActionInfo picks the lock or unlock hint
 * from the drum's current state.
 */
using System;
using Medieval.Constants;
using Medieval.Entities.Components.Mechanical;
using Sandbox.Game.Gui;
using Sandbox.Game.Multiplayer;
using Sandbox.Graphics;
using VRage.Components.Block;
using VRage.Components.Entity;
using VRage.Game.Components;
using VRage.Game.Entity;
using VRage.Game.Entity.UseObject;
using VRage.Input;
using VRage.Utils;
using VRageMath;
using VRageRender.Import;

namespace Medieval.Entities.Cube
{
  /// <summary>
  /// UseObject for drum locks.
  /// </summary>
  [MyUseObject("drumlock")]
  class MyUseObjectDrumLock : MyUseObjectBase, IMyMedievalUseObject
  {
    readonly MyLockableRopeDrumComponent m_drum;
    readonly Matrix LocalMatrix;
    MySyncUseObject m_syncObject;

    public MyUseObjectDrumLock(MyEntity owner, MyModelDummy dummyData, uint key) : base(owner, dummyData)
    {
      // A lockable drum component is required; an owner without one fails construction with
      // ArgumentException, so every later member can dereference m_drum without checks.
      if (!owner.Components.TryGet(out m_drum))
        throw new ArgumentException("Owner not a lockable drum.");
      LocalMatrix = dummyData.Matrix;
      m_syncObject = new MySyncUseObject(owner.EntityId, key, MySyncUseObject.HandleFlags.EVERYONE);
    }

    public override MatrixD ActivationMatrix => LocalMatrix * m_drum.Entity.WorldMatrix;

    public override MatrixD WorldMatrix => m_drum.Entity.WorldMatrix;

    public override uint RenderObjectID => m_drum.Entity.Render.GetRenderObjectID();

    public override int InstanceID => -1;

    public override bool ShowOverlay => true;

    MySyncUseObject IMyMedievalUseObject.SyncObject => m_syncObject;

    public override UseActionEnum GetPrimaryAction() => UseActionEnum.Manipulate;

    public override UseActionEnum SupportedActions => UseActionEnum.Manipulate;

    private string GetDisplayName()
    {
      string displayName = Owner.DisplayName;
      // Fallback order is the entity's own name, then the block definition's name, then
      // DisplayNameText.
      if (String.IsNullOrEmpty(displayName))
      {
        var block = Owner.Get<MyBlockComponent>();
        if (block != null)
          displayName = block.Block.Definition.DisplayNameText;
        else
          displayName = Owner.DisplayNameText;
      }
      return displayName;
    }

    public override MyActionDescription GetActionInfo(UseActionEnum actionEnum)
    {
      // Entities without a block component get an empty default description.
      if (Owner.Components.Get<MyBlockComponent>() == null)
        return default(MyActionDescription);
      string displayName = GetDisplayName();

      return new MyActionDescription()
      {
        Text = !m_drum.Locked ? MyMedievalTexts.InteractionHint_LockDrum : MyMedievalTexts.InteractionHint_UnlockDrum,
        FormatParams = new object[2]
        {
          MyKeysToString.GetLocalizedShortcut(MyGameInput.Static, MyStringHash.GetOrCompute("CharacterUse"), false),
          displayName
        },
        IsTextControlHint = false,
      };
    }

    bool IMyMedievalUseObject.UseInternal(UseActionEnum actionEnum, MyEntity entity, float direction)
    {
      if (actionEnum == UseActionEnum.Manipulate)
      {
        // Flips the lock state; any other action is ignored but still reported as handled by
        // returning true.
        if (m_drum.Locked)
          m_drum.UnLock();
        else
          m_drum.Lock();
      }
      return true;
    }

    public override void Use(UseActionEnum actionEnum, MyEntity user)
    {
      m_syncObject.RequestUse(m_drum.Entity.EntityId, user.EntityId, actionEnum, 0.0f, 0L);
    }

    public override bool ContinuousUsage => false;

    public override bool HandleInput() => false;

    public override void OnSelectionLost()
    {
    }

    public override bool PlayIndicatorSound => true;
  }
}
