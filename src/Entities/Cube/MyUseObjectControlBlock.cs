/*
 * Lets a character open blueprint management screens from a block's "board" dummy. On a client,
 * Use sends the request through the sync object; on the server it calls UseInternal directly.
 * UseInternal opens a screen only when the user is the local character. It shows the progress
 * screen if the block's blueprint control component already has a group, and the plain blueprint
 * screen otherwise. Activation and render data come from the owning entity, or from its grid when
 * the entity is a block with a parent.
 */
namespace Medieval.Entities.Cube
{
    using Medieval.Entities.Components.Blocks;
    using Medieval.Entities.UseObject;
    using Medieval.GUI.Ingame.Blueprints;
    using Sandbox.Game.Multiplayer;
    using Sandbox.Game.World;
    using Sandbox.Graphics;
    using Sandbox.Graphics.GUI;
    using VRage.Components;
    using VRage.Components.Block;
    using VRage.Components.Entity.CubeGrid;
    using VRage.Game.Entity;
    using VRage.Game.Entity.UseObject;
    using VRage.Input;
    using VRage.Utils;
    using VRageMath;
    using VRageRender;
    using VRageRender.Import;

    /// <summary>
    /// The attribute ties this class to the "board" use-object name.
    /// </summary>
    [MyUseObject("board")]
    internal class MyUseObjectControlBlock : MyUseObjectBase, IMyMedievalUseObject
    {
        /// <summary>
        /// Holds the same entity passed to the base constructor as owner.
        /// </summary>
        public readonly MyEntity Entity;
        /// <summary>
        /// The dummy's matrix relative to the owner; ActivationMatrix combines it with the owner's
        /// world matrix.
        /// </summary>
        public readonly Matrix LocalMatrix;

        public MySyncUseObject SyncObject { get; private set; }

        public MyUseObjectControlBlock(MyEntity owner, MyModelDummy dummyData, uint key)
            : base(owner, dummyData)
        {
            Entity = owner;
            LocalMatrix = dummyData.Matrix;
            // The owner's entity id plus the constructor's key identify this use object in network
            // use requests.
            SyncObject = new MySyncUseObject(owner.EntityId, key, MySyncUseObject.HandleFlags.SERVER_AND_REQUESTING_CLIENT);
            SyncObject.Failed += SyncObject_Failed;
        }

        private void SyncObject_Failed(MyStringHash code)
        {
        }

        public override MatrixD ActivationMatrix
        {
            // Local first, then world, places the dummy's frame in world space under VRageMath's
            // row-vector convention.
            get { return LocalMatrix * Entity.WorldMatrix; }
        }

        public override MatrixD WorldMatrix
        {
            get { return Entity.WorldMatrix; }
        }

        public override uint RenderObjectID
        {
            get
            {
                // A closing or closed entity reports uint.MaxValue instead of looking up a render
                // object.
                if (Entity.MarkedForClose || Entity.Closed)
                    return uint.MaxValue;

                // A block with a parent is drawn by the parent's grid render component, so its ID
                // comes from the grid; the cast assumes the parent's render is a
                // MyRenderComponentGrid.
                if (Entity.Parent != null)
                {
                    var blockComponent = Entity.Components.Get<MyBlockComponent>();
                    if (blockComponent != null)
                        return (Entity.Parent.Render as MyRenderComponentGrid).GetBlockRenderObjectID(blockComponent.Block);
                }

                return Entity.Render.GetRenderObjectID();
            }
        }

        public override int InstanceID
        {
            // A fixed -1, since this object keeps no instance id.
            get { return -1; }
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
            return UseActionEnum.OpenTerminal;
        }

        public override UseActionEnum SupportedActions
        {
            get
            {
                return UseActionEnum.OpenTerminal;
            }
        }

        public override void Use(UseActionEnum actionEnum, MyEntity user)
        {
            // OpenTerminal is the only supported action, so any other request is dropped before
            // reaching the network.
            if (actionEnum != UseActionEnum.OpenTerminal)
                return;

            // let the server know that we used a useobject
            if(!Sync.IsServer)
                SyncObject.RequestUse(Entity.EntityId, user.EntityId, actionEnum, 0f, 0); 
            else
                UseInternal(actionEnum, user, 0f);
        }

        /// <summary>
        /// Returns true for ignored cases (another action, a null user, or a user who is not the
        /// local character) and false only when the block lacks a blueprint control component. When
        /// the server handles a remote player's request, no screen opens there.
        /// </summary>
        public bool UseInternal(UseActionEnum actionEnum, MyEntity entity, float direction)
        {
            if (actionEnum != UseActionEnum.OpenTerminal || entity == null || entity != MySession.Static.LocalCharacter)
                return true;

            var control = Entity.Get<MyBlueprintControlBlockComponent>();
            if (control == null)
                return false;

            // A non-null Group selects the progress screen; each screen gets a new controller
            // bound to this entity.
            if (control.Group != null)
            {
                MyBlueprintProgressScreen ui = new MyBlueprintProgressScreen(new MyBlueprintScreenController(Entity));
                MyGuiSandbox.AddScreen(ui);
            }
            else
            {
                MyBlueprintScreen ui = new MyBlueprintScreen(new MyBlueprintScreenController(Entity));
                MyGuiSandbox.AddScreen(ui);
            }
            
            return true;
        }

        public override MyActionDescription GetActionInfo(UseActionEnum actionEnum)
        {
            // Name fallback order is the owner's DisplayName, then the block definition's name,
            // then Entity.DisplayNameText. For example, an unnamed block shows its definition's
            // name.
            string displayName = Owner.DisplayName;
            if (string.IsNullOrEmpty(displayName))
            {
                var block = Owner.Get<MyBlockComponent>();
                if (block != null)
                    displayName = block.Block.Definition.DisplayNameText;
                else
                    displayName = Entity.DisplayNameText;
            }

            if (actionEnum == UseActionEnum.OpenTerminal)
            {
                return new MyActionDescription
                {
                    Text = MyMedievalTexts.UseObject_DynamicPress,
                    FormatParams = new object[] { MyKeysToString.GetLocalizedShortcut(MyGameInput.Static, MyStringHash.GetOrCompute("CharacterUse")), "manage", displayName }
                };
            }

            // Other actions get an empty description.
            return default(MyActionDescription);
        }

        public override bool ContinuousUsage
        {
            get { return false; }
        }


        public override bool HandleInput()
        {
            return false;
        }

        public override void OnSelectionLost()
        {
        }

        public override bool PlayIndicatorSound { get { return true; } }
    }

}
