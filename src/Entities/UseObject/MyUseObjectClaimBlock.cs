/*
 * Lets a player open the claim block context menu, but only after two checks on the planet area
 * the block stands in: the area must be owned, and the local player must hold permission there.
 * The menu receives the block's respawn component, the area ownership component, the planet id and
 * the area id. A failed check shows a short error notification naming the block. A missing
 * component or planet ends the use silently. The hint text and the activation point follow the
 * owning block.
 */
using System.Runtime.CompilerServices;
using Medieval.Entities.Components;
using Medieval.Entities.Components.Planet;
using Medieval.Entities.Cube;
using Medieval.GameSystems;
using Medieval.GUI.ContextMenu;
using Medieval.ObjectBuilders.Components;
using Medieval.ObjectBuilders.Definitions.Items;
using Sandbox.Definitions;
using Sandbox.Engine.Multiplayer;
using Sandbox.Game;
using Sandbox.Game.Entities;
using Sandbox.Game.Gui;
using Sandbox.Game.Multiplayer;
using Sandbox.Game.World;
using Sandbox.Game.WorldEnvironment;
using Sandbox.Graphics;
using Sandbox.Graphics.GUI;
using VRage;
using VRage.Components.Block;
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
    [MyUseObject("claim")]
    public class MyUseObjectClaimBlock : MyUseObjectBase, IMyMedievalUseObject
    {
        private MatrixD m_localMatrix;
        /// <summary>
        /// Both notifications are static and shared by every claim block, with 2500 as their
        /// display time. Their format argument is overwritten with the block's name just before
        /// each is shown.
        /// </summary>
        public static MyHudNotification m_cannotInteractNotification = new MyHudNotification(MyMedievalTexts.NotificationInteractionDenied, 2500, null, MyGuiConstants.NOTIFICATION_COLOR_ERROR, level: MyNotificationLevel.Normal);
        public static MyHudNotification m_cannotInteractContestedNotification = new MyHudNotification(MyMedievalTexts.NotificationInteractionContested, 2500, null, MyGuiConstants.NOTIFICATION_COLOR_ERROR, level: MyNotificationLevel.Normal);

        public MyUseObjectClaimBlock(MyEntity owner, MyModelDummy dummyData, uint key) 
            : base(owner, dummyData)
        {
            // Captured once at construction, so the activation point is the dummy's fixed offset
            // carried along by the owner's current world matrix.
            m_localMatrix = dummyData.Matrix;
        }

        public override MatrixD ActivationMatrix => m_localMatrix * Owner.WorldMatrix;

        public override MatrixD WorldMatrix => Owner.WorldMatrix;

        public override uint RenderObjectID => Owner.Render.GetRenderObjectID();

        public override bool ShowOverlay => true;

        public override UseActionEnum GetPrimaryAction()
        {
            return UseActionEnum.BuildAndRepair;
        }

        public UseActionEnum GetContinuousAction()
        {
            return GetPrimaryAction();
        }

        public override UseActionEnum SupportedActions => UseActionEnum.BuildAndRepair;

        public override bool ContinuousUsage => false;
        private MySyncUseObject SyncObject { get; set; }
        
        MySyncUseObject IMyMedievalUseObject.SyncObject => SyncObject;
        
        public override void Use(UseActionEnum actionEnum, MyEntity user)
        {
            if (actionEnum == UseActionEnum.BuildAndRepair)
            {
                // Use does nothing while a context menu is already open, so repeated use cannot
                // open a second menu.
                if(MyContextMenuScreen.IsContextMenuOpen) return;

                Vector3D worldPos = Owner.PositionComp.GetPosition();
                if (!Owner.Components.TryGet(out MyClaimBlockRespawnComponent respawnComponent))
                    return;

                MyPlanet planet = MyGamePruningStructureSandbox.GetClosestPlanet(worldPos);
                if(planet==null)
                    return;

                if(!planet.Components.TryGet(out MyPlanetAreasComponent req))
                    return;
                if (!planet.Components.TryGet(out MyPlanetAreaOwnershipComponent reqOwn))
                    return;

                // Areas are looked up by position relative to the planet centre. For example, a
                // block at world (1000, 0, 0) on a planet centred at (400, 0, 0) queries offset
                // (600, 0, 0).
                long areaId = req.GetArea(worldPos - planet.PositionComp.GetPosition());

                MyBlockComponent blockComp = Owner.Components.Get<MyBlockComponent>();
                // Ownership is tested before permissions. An area in any state other than Owned
                // always gives the contested message, even to a player who would have permission.
                if (reqOwn.GetAreaState(areaId) != MyObjectBuilder_PlanetAreaOwnershipComponent.AreaState.Owned)
                {
                    m_cannotInteractContestedNotification.SetTextFormatArguments(blockComp.Block.Definition.DisplayNameText);
                    MyHud.Notifications.Add(m_cannotInteractContestedNotification);
                    return;
                }

                // Permission is checked for the local identity, not for the user entity passed in.
                if(!reqOwn.GetAreaPermissions(areaId).HasPermission(MySession.Static.LocalIdentityId))
                {
                    m_cannotInteractNotification.SetTextFormatArguments(blockComp.Block.Definition.DisplayNameText);
                    MyHud.Notifications.Add(m_cannotInteractNotification);
                    return;
                }

                MyContextMenuScreen.OpenMenu(Owner, "ClaimBlockMenu", respawnComponent, reqOwn, planet.EntityId, areaId);
            }
        }

        public override MyActionDescription GetActionInfo(UseActionEnum actionEnum)
        {
            // Prefers the block definition's display name. It falls back to the owner's display
            // name text when the owner has no block component, block or definition.
            string name = Owner?.Get<MyBlockComponent>()?.Block?.Definition?.DisplayNameText ?? Owner.DisplayNameText;
            
            if (actionEnum == UseActionEnum.BuildAndRepair)
            {
                var description = new MyActionDescription();
                description.Text = MyMedievalTexts.InteractionHint_ClaimBlock;
                description.FormatParams = new object[]
                {
                    MyKeysToString.GetLocalizedShortcut(MyGameInput.Static,MyStringHash.GetOrCompute("CharacterUse")),
                    name
                };
                description.IsTextControlHint = false;
                return description;
            }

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
