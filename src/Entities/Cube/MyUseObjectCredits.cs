/*
 * Lets the local player open the game credits screen by using a model dummy on an entity. The
 * object offers only OpenInventory and places its activation volume by the dummy's local matrix
 * relative to the owner. Unlike the synced use objects, it opens the screen directly on the
 * calling machine inside Use and sends no request.
 */
using Sandbox.Game.Gui;
using Sandbox.Game.Multiplayer;
using Sandbox.Game.World;
using Sandbox.Graphics;
using Sandbox.Graphics.GUI;
using VRage.Components.Entity;
using VRage.Game.Entity;
using VRage.Game.Entity.UseObject;
using VRage.Input;
using VRage.Utils;
using VRageMath;
using VRageRender.Import;

namespace Medieval.Entities.Cube
{
  [MyUseObject("credits")]
  class MyUseObjectCredits : MyUseObjectBase, IMyMedievalUseObject
  {
    public readonly Matrix LocalMatrix;

    public MyUseObjectCredits(MyEntity owner, MyModelDummy dummyData, uint key) : base(owner, dummyData)  
    {
      LocalMatrix = dummyData.Matrix;
    }

    public bool UseInternal(UseActionEnum actionEnum, MyEntity user, float direction)
    {
      return false;
    }

    public MySyncUseObject SyncObject { get; private set; }

    public override UseActionEnum GetPrimaryAction()
    {
      return UseActionEnum.OpenInventory;
    }

    public override MatrixD ActivationMatrix
    {
      get
      {
        // The dummy matrix is applied first, then the owner's world matrix, so the dummy's
        // model-space placement is carried into world space and the activation volume follows the
        // owner as it moves.
        return LocalMatrix * Owner.WorldMatrix;
      }
    }

    public override MatrixD WorldMatrix
    {
      get
      {
        return Owner.WorldMatrix;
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

    public override UseActionEnum SupportedActions => UseActionEnum.OpenInventory;

    public override bool ContinuousUsage => false;

    public override void Use(UseActionEnum actionEnum, MyEntity entity)
    {
      // Only the local character opens the screen; a use by any other entity, or by a null one, is
      // ignored, so another player's use never opens a credits screen on this machine.
      if (MySession.Static.LocalCharacter != entity || entity == null)
        return;
      MyScreenManager.AddScreen(new MyGuiScreenGameCredits());
    }

    public override MyActionDescription GetActionInfo(UseActionEnum actionEnum)
    {
      return new MyActionDescription()
      {
        Text = MyMedievalTexts.InteractionHint_Credits,
        FormatParams = new object[1]
        {
          MyKeysToString.GetLocalizedShortcut(MyGameInput.Static, MyStringHash.GetOrCompute("CharacterUse"), false)
        },
        IsTextControlHint = false
      };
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
