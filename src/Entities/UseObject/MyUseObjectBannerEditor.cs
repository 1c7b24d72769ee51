/*
 * Lets a player open the banner editor from a dummy on a workstation entity. It offers only the
 * BuildAndRepair action. Its activation point is the dummy's matrix composed with the owner's
 * world matrix. On use it opens the editor screen for the owning entity, unless one is already
 * showing. The hint text names the use key and the owner.
 */
using System.Runtime.CompilerServices;
using Medieval.Entities.Cube;
using Sandbox.Definitions;
using Sandbox.Engine.Multiplayer;
using Sandbox.Game;
using Sandbox.Game.Multiplayer;
using Sandbox.Game.WorldEnvironment;
using Sandbox.Graphics;
using Sandbox.Graphics.GUI;
using VRage;
using VRage.FileSystem;
using VRage.Game;
using VRage.Game.Entity;
using VRage.Game.Entity.UseObject;
using VRage.Input;
using VRage.Utils;
using VRageMath;
using VRageRender.Import;
using MyParticlesManager = Sandbox.Game.Entities.MyParticlesManager;

namespace Medieval.Entities.UseObject
{
    [MyUseObject("bannerworkstation")]
    public class MyUseObjectBannerEditor : MyUseObjectBase, IMyMedievalUseObject
    {
        public MyUseObjectBannerEditor(MyEntity owner, MyModelDummy dummyData, uint key) 
            : base(owner, dummyData)
        {
        }

        /// <summary>
        /// The dummy matrix is local to the owner, so multiplying it by the owner's world matrix
        /// gives a world-space activation point that follows the owner as it moves.
        /// </summary>
        public override MatrixD ActivationMatrix => Dummy.Matrix * Owner.WorldMatrix;

        public override MatrixD WorldMatrix => Owner.WorldMatrix;

        public override bool ShowOverlay => true;

        public override UseActionEnum GetPrimaryAction()
        {
            return UseActionEnum.BuildAndRepair;
        }

        public override UseActionEnum GetContinuousAction()
        {
            return GetPrimaryAction();
        }

        public override UseActionEnum SupportedActions => UseActionEnum.BuildAndRepair;

        public override bool ContinuousUsage => false;
        private MySyncUseObject SyncObject { get; set; }
        
        MySyncUseObject IMyMedievalUseObject.SyncObject => SyncObject;
        
        public override void Use(UseActionEnum actionEnum, MyEntity user)
        {
            // A second use while any banner editor screen is open does nothing, so editors never
            // stack.
            if(MyScreenManager.GetFirstScreenOfType<GUI.Banner.MyBannerEditorScreen>() != null) return;

            GUI.Banner.MyBannerEditorScreen.Show(Owner);
        }

        public override MyActionDescription GetActionInfo(UseActionEnum actionEnum)
        {
            if (actionEnum == UseActionEnum.BuildAndRepair)
            {
                var description = new MyActionDescription();
                description.Text = MyMedievalTexts.InteractionHint_BannerEditor;
                // The two format arguments fill the hint: first the localized key bound to the
                // CharacterUse control, then the owner's display name.
                description.FormatParams = new object[]
                {
                    MyKeysToString.GetLocalizedShortcut(MyGameInput.Static,
                        MyStringHash.GetOrCompute("CharacterUse")),
                    Owner.DisplayName,
                };
                description.IsTextControlHint = false;
                return description;
            }

            // Any other action gets an empty description.
            return new MyActionDescription();
        }

        public override bool HandleInput()
        {
            return false;
        }

        public override void OnSelectionLost()
        {
        }

        public override bool PlayIndicatorSound => true;

        public bool UseInternal(UseActionEnum actionEnum, MyEntity user, float direction)
        {
            return false;
        }
    }
}
