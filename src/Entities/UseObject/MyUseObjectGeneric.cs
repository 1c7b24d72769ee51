/*
 * Forwards use of a dummy to an IMyGenericUseObjectInterface, which is looked up on the entity by
 * the dummy's name. When the owner's parent has a block component, that parent is the target for
 * the sync id, the interface lookup and the render id. Use always sends RequestUse through the
 * sync object. UseInternal calls the interface and then raises OnObjectUsed. Actions, continuous
 * usage and hint text come from the interface, with Manipulate and OpenInventory as defaults when
 * there is none.
 */
using System;
using VRage.Game.Entity;
using VRage.Game.Entity.UseObject;

namespace Medieval.Entities.UseObject
{
    using VRage.Components.Block;
    using VRage.Input;
    using VRage.Logging;
    using Sandbox.Game.Multiplayer;
    using VRage.Utils;
    using VRageRender.Import;
    using VRageMath;
    using VRage.Components.Entity.CubeGrid;
    using Medieval.Entities.Cube;
    using VRage.Components;
    using VRage.Network;

    /// <summary>
    /// Both spellings of the name map to this class.
    /// </summary>
    [MyUseObject("generic")]
    [MyUseObject("Generic")]
    public class MyUseObjectGeneric : MyUseObjectBase, IMyMedievalUseObject
    {
        public readonly Matrix LocalMatrix;
        public IMyGenericUseObjectInterface Interface { get; set; }

        /// <summary>
        /// Starts as an empty lambda, so UseInternal can invoke it without a null check.
        /// </summary>
        public Action<string, MyEntity, UseActionEnum> OnObjectUsed = (a,b,c) => { };
        private MySyncUseObject m_syncObject;

        public MyUseObjectGeneric(MyEntity owner, MyModelDummy dummyData, uint key)
            : base(owner, dummyData)
        {
            // Handle ghost blocks.
            if (owner.Parent != null &&
               owner.Parent.Components.Contains<MyBlockComponent>())
            {
                Parent = owner.Parent;
            }

            Owner = owner;
            LocalMatrix = dummyData.Matrix;

            // The sync id matches the entity id that Use sends in RequestUse.
            if (Parent != null)
                m_syncObject = new MySyncUseObject(Parent.EntityId, key, MySyncUseObject.HandleFlags.EVERYONE);
            else
                m_syncObject = new MySyncUseObject(Owner.EntityId, key, MySyncUseObject.HandleFlags.EVERYONE);
            
            MyEntity entity = owner;
            if (Parent != null)
                entity = Parent;

            // Null when Dummy is null or no component matches its name; the members below then
            // fall back to defaults.
            Interface = entity.Components.FindInterface(Dummy?.Name);            
        }

        public override MatrixD ActivationMatrix
        {
            get { return LocalMatrix * Owner.WorldMatrix; }
        }

        public override MatrixD WorldMatrix
        {
            get { return Owner.WorldMatrix; }
        }

        public override uint RenderObjectID
        {
            get
            {
                // Without a block parent, the owner's own render object is used.
                if (Parent == null)
                    return Owner.Render.GetRenderObjectID();

                var blockComponent = Parent.Components.Get<MyBlockComponent>();
                if (blockComponent != null)
                    return (Parent.Parent.Render as MyRenderComponentGrid).GetBlockRenderObjectID(blockComponent.Block);

                return Owner.Render.GetRenderObjectID();
            }
        }

        MySyncUseObject IMyMedievalUseObject.SyncObject { get { return m_syncObject; } }

        public override bool ShowOverlay
        {
            get
            {
                return true;
            }
        }

        public override UseActionEnum GetPrimaryAction()
        {
            // Interface actions override the default Manipulate.
            if (Interface != null)
                return Interface.PrimaryAction;

            return UseActionEnum.Manipulate;
        }

        public override UseActionEnum GetContinuousAction()
        {
            // Continuous use maps to the interface's SecondaryAction, or OpenInventory by default.
            if (Interface != null)
                return Interface.SecondaryAction;

            return UseActionEnum.OpenInventory;
        }

        public override UseActionEnum SupportedActions
        {
            get
            {
                if (Interface != null)
                    return Interface.SupportedActions;

                // Without an interface, both default actions are offered as flags.
                return UseActionEnum.Manipulate | UseActionEnum.OpenInventory;
            }
        }

        public override bool ContinuousUsage
        {
            get
            {
                // Continuous usage requires an interface that asks for it.
                return (Interface != null && Interface.ContinuousUsage);
            }
        }

        bool IMyMedievalUseObject.UseInternal(UseActionEnum actionEnum, MyEntity entity, float direction)
        {
            // The interface receives the dummy name, so one component can serve several dummies;
            // OnObjectUsed fires even without an interface.
            if (Interface != null)
                Interface.Use(Dummy.Name, actionEnum, entity);

            OnObjectUsed(Dummy.Name, entity, actionEnum);
            return true;
        }

        public override void Use(UseActionEnum actionEnum, MyEntity user)
        {
            // Stays 0 when there is no block parent.
            long parentEntityId = 0;

            if (Parent != null)
            {
                if (Parent.Components.Contains(typeof(MyBlockComponent)))
                {
                    // For a block parent, the request carries the block's id and its grid's id.
                    parentEntityId = Parent.Parent.EntityId;
                    m_syncObject.RequestUse(Parent.EntityId, user.EntityId, actionEnum, 0, parentEntityId);
                    return;
                }
            }

            // let the server know that we used a useobject
            m_syncObject.RequestUse(Owner.EntityId, user.EntityId, actionEnum, 0, parentEntityId);
        }

        public override MyActionDescription GetActionInfo(UseActionEnum actionEnum)
        {
            // Hint text comes only from the interface; without one, an empty description is
            // returned.
            if (Interface != null)
                return Interface.GetActionInfo(Dummy.Name, actionEnum);
            return default(MyActionDescription);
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
