/*
 * Forwards interaction on a dummy of a child entity to whatever handles the same dummy name on the
 * parent entity. Each query first asks Interface, a component interface on the parent found by
 * dummy name. Next it asks the parent's use object with that name, and otherwise returns a fixed
 * default. Parent changes and changes to the parent's use objects both re-run SetInterface,
 * keeping that choice current. Use is routed through the server, where RequestUse searches the
 * parent and its children for proxies with the dummy name.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Medieval.Entities.Cube;
using Sandbox.Definitions;
using Sandbox.Game;
using Sandbox.Game.Components;
using Sandbox.Game.Entities;
using Sandbox.Game.Multiplayer;
using VRage.FileSystem;
using VRage.Game;
using VRage.Game.Components;
using VRage.Game.Entity;
using VRage.Game.Entity.UseObject;
using VRage.Network;
using VRage.Utils;
using VRageMath;
using VRageRender.Import;

namespace Medieval.Entities.UseObject
{
    [MyUseObject("proxy")]
    public class MyUseObjectProxy : MyUseObjectBase, IMyMedievalUseObject
    {
        private MyEntityComponentContainer m_parentComponents;
        /// <summary>
        /// Parent's use-objects component whose UseObjectsChanged event this proxy is subscribed
        /// to. It is held so the handler can be removed when the parent changes or on Dispose.
        /// </summary>
        private MyUseObjectsComponentBase m_parentUseObjects;

        public readonly MyEntity DummyOwner;
        public readonly Matrix LocalMatrix;
        /// <summary>
        /// Key used to find the matching use object or component interface on the parent, and to
        /// match proxies in RequestUse.
        /// </summary>
        private string m_dummyName = string.Empty;

        private IMyGenericUseObjectInterface Interface { get; set; }

        /// <summary>
        /// Starts as a no-op lambda, so it can be invoked without a null check.
        /// </summary>
        public Action<string, MyEntity, UseActionEnum> OnObjectUsed = (a, b, c) => { };

        private MySyncUseObject m_syncObject;

        public MyUseObjectProxy(MyEntity owner, MyModelDummy dummyData, uint key)
            : base(owner, dummyData)
        {
            DummyOwner = owner;
            m_dummyName = dummyData.Name;
            LocalMatrix = dummyData.Matrix;
            m_syncObject = new MySyncUseObject(owner.EntityId, key, MySyncUseObject.HandleFlags.EVERYONE);
            // Subscribe first, then run the handler once with the current parent. This sets up the
            // parent subscription and Interface when the entity already has a parent at creation.
            DummyOwner.Hierarchy.ParentChanged += HierarchyOnParentChanged;
            HierarchyOnParentChanged(DummyOwner.Hierarchy, null, DummyOwner.Hierarchy.Parent);
        }

        private void HierarchyOnParentChanged(MyHierarchyComponent target, MyHierarchyComponent oldParent,
            MyHierarchyComponent newParent)
        {
            // Detach from the previous parent's event before resolving the new one. Otherwise a
            // proxy moved between parents would keep reacting to the old parent's changes.
            if (m_parentUseObjects != null)
            {
                m_parentUseObjects.UseObjectsChanged -= ParentOnUseObjectsChanged;
            }

            // With no parent this becomes null and no subscription is made.
            m_parentUseObjects = DummyOwner?.Parent?.Get<MyUseObjectsComponentBase>();

            if (m_parentUseObjects != null)
            {
                m_parentUseObjects.UseObjectsChanged += ParentOnUseObjectsChanged;
            }

            SetInterface();
        }


        private void ParentOnUseObjectsChanged(MyUseObjectsComponentBase useObjects)
        {
            SetInterface();
        }


        /// <summary>
        /// An interactive object on the parent with the dummy name takes priority: Interface is
        /// cleared so calls fall through to that object. Only when none exists is a component
        /// interface looked up by name. With no parent, Interface keeps its previous value.
        /// </summary>
        private void SetInterface()
        {
            if (DummyOwner != null && DummyOwner.Parent != null)
            {
                bool result = false;
                var component = DummyOwner.Parent.Get<MyUseObjectsComponent>();
                if (component != null)
                {
                    result = component.GetInteractiveObject(m_dummyName) != null;

                }
                Interface = result ? null : DummyOwner.Parent.Components.FindInterface(m_dummyName);
            }
        }

        /// <summary>
        /// The dummy's local matrix composed with the owning entity's current world matrix.
        /// </summary>
        public override MatrixD ActivationMatrix => LocalMatrix * DummyOwner.WorldMatrix;

        public override MatrixD WorldMatrix => DummyOwner.WorldMatrix;

        public override uint RenderObjectID => DummyOwner.Render.GetRenderObjectID();

        MySyncUseObject IMyMedievalUseObject.SyncObject => m_syncObject;

        /// <summary>
        /// Reached from RequestUse on the server. Returns true when a component interface took the
        /// use. Otherwise it returns the result of the parent's matching use object, or false when
        /// neither exists.
        /// </summary>
        bool IMyMedievalUseObject.UseInternal(UseActionEnum actionEnum, MyEntity entity, float direction)
        {
            if (Interface != null)
            {
                Interface.Use(m_dummyName, actionEnum, entity);
                return true;
            }

            if (DummyOwner != null && DummyOwner.Parent != null)
            {
                var component = DummyOwner.Parent.Get<MyUseObjectsComponent>();
                if (component != null)
                {
                    if (component.GetInteractiveObject(m_dummyName) is IMyMedievalUseObject useObject)
                    {
                        return useObject.UseInternal(actionEnum, entity, direction);
                    }
                }
            }

            return false;
        }

        public override bool ShowOverlay => true;

        /// <summary>
        /// Separate from the explicit interface implementation above; calls made through
        /// IMyMedievalUseObject reach that one instead.
        /// </summary>
        public bool UseInternal(UseActionEnum actionEnum, MyEntity user, float direction)
        {
            return false;
        }

        /// <summary>
        /// Same delegation order as the members below: Interface, then the parent's use object with
        /// the dummy name, then a default, here Manipulate.
        /// </summary>
        public override UseActionEnum GetPrimaryAction()
        {
            if (Interface != null)
            {
                return Interface.PrimaryAction;
            }

            if (DummyOwner != null && DummyOwner.Parent != null)
            {
                MyUseObjectsComponent component = DummyOwner.Parent.Get<MyUseObjectsComponent>();
                if (component != null)
                {
                    IMyUseObject useObject = component.GetInteractiveObject(m_dummyName);
                    if (useObject != null)
                    {
                        return useObject.GetPrimaryAction();
                    }
                }
            }

            return UseActionEnum.Manipulate;
        }

        /// <summary>
        /// Through a component interface, the continuous action is its SecondaryAction.
        /// </summary>
        public override UseActionEnum GetContinuousAction()
        {
            if (Interface != null)
            {
                return Interface.SecondaryAction;
            }

            if (DummyOwner != null && DummyOwner.Parent != null)
            {
                MyUseObjectsComponent component = DummyOwner.Parent.Get<MyUseObjectsComponent>();
                if (component != null)
                {
                    IMyUseObject useObject = component.GetInteractiveObject(m_dummyName);
                    if (useObject != null)
                    {
                        return useObject.GetContinuousAction();
                    }
                }
            }

            return UseActionEnum.BuildAndRepair;
        }

        public override UseActionEnum SupportedActions
        {
            get
            {
                if (Interface != null)
                {
                    return Interface.SupportedActions;
                }

                if (DummyOwner != null && DummyOwner.Parent != null)
                {
                    MyUseObjectsComponent component = DummyOwner.Parent.Get<MyUseObjectsComponent>();
                    if (component != null)
                    {
                        IMyUseObject useObject = component.GetInteractiveObject(m_dummyName);
                        if (useObject != null)
                        {
                            return useObject.SupportedActions;
                        }
                    }
                }

                // With no target, the proxy advertises both default actions.
                return UseActionEnum.Manipulate | UseActionEnum.BuildAndRepair;
            }
        }

        public override bool ContinuousUsage
        {
            get
            {
                if (Interface != null)
                {
                    return Interface.ContinuousUsage;
                }

                if (DummyOwner != null && DummyOwner.Parent != null)
                {
                    MyUseObjectsComponent component = DummyOwner.Parent.Get<MyUseObjectsComponent>();
                    if (component != null)
                    {
                        IMyUseObject useObject = component.GetInteractiveObject(m_dummyName);
                        if (useObject != null)
                        {
                            return useObject.ContinuousUsage;
                        }
                    }
                }

                return false;
            }
        }

        public override void Use(UseActionEnum actionEnum, MyEntity user)
        {
            // A proxy without a parent has nothing to forward to, so the use is dropped.
            if (DummyOwner == null || DummyOwner.Parent == null)
            {
                return;
            }

            // Clients send the parent id and dummy name to the server instead of acting locally.
            // The server goes through the sync object keyed by the dummy owner's id.
            if (!Sync.IsServer)
            {
                MyMultiplayer.RaiseStaticEvent(x => RequestUse, DummyOwner.Parent.EntityId, m_dummyName,
                    user.EntityId, actionEnum);
            }
            else
            {
                m_syncObject.RequestUse(DummyOwner.EntityId, user.EntityId, actionEnum);
            }
        }

        [Event]
        [Reliable]
        [Server]
        private static void RequestUse(long parentEntityId, string dummyName, long userEntityId, UseActionEnum action)
        {
            // Either entity may be gone or closing by the time the event arrives; the request is
            // dropped then.
            if (!MyEntities.TryGetEntityById(parentEntityId, out MyEntity parent) ||
                !MyEntities.TryGetEntityById(userEntityId, out MyEntity user) || parent.MarkedForClose ||
                user.MarkedForClose)
            {
                return;
            }

            var usages = new List<MyUseObjectProxy>();
            // Parent-to-user distance, passed on as the direction argument. For a parent at (0, 0,
            // 0) and a user at (3, 4, 0) it is 5.
            float distance = (float)(parent.GetPosition() - user.GetPosition()).Length();

            var component = parent.Get<MyUseObjectsComponent>();
            if (component != null)
            {
                // Fills a list typed as proxies. The cast to IMyMedievalUseObject calls the
                // explicit UseInternal rather than the public one.
                component.GetInteractiveObjects(usages);
                foreach (var usage in usages)
                {
                    // The first proxy with the dummy name that reports handling ends the request;
                    // a false result lets the search continue.
                    if (usage.m_dummyName == dummyName && (usage as IMyMedievalUseObject).UseInternal(action, user,
                        distance))
                    {
                        return;
                    }
                }
            }

            // If nothing on the parent handled it, each child that is not closing is searched the
            // same way.
            foreach (var child in parent.Hierarchy.Children)
            {
                MyEntity childEntity = child.Entity;
                if (childEntity != null && !childEntity.MarkedForClose)
                {
                    component = childEntity.Get<MyUseObjectsComponent>();
                    if (component != null)
                    {
                        // The list is reused, so it is cleared before each child's objects are
                        // added.
                        usages.Clear();
                        component.GetInteractiveObjects(usages);
                        foreach (var usage in usages)
                        {
                            if (usage.m_dummyName == dummyName && (usage as IMyMedievalUseObject).UseInternal(action,
                                user, distance))
                            {
                                return;
                            }
                        }
                    }
                }
            }
        }

        public override MyActionDescription GetActionInfo(UseActionEnum actionEnum)
        {
            if (Interface != null)
            {
                return Interface.GetActionInfo(m_dummyName, actionEnum);
            }

            if (DummyOwner != null && DummyOwner.Parent != null)
            {
                MyUseObjectsComponent component = DummyOwner.Parent.Get<MyUseObjectsComponent>();
                if (component != null)
                {
                    IMyUseObject useObject = component.GetInteractiveObject(m_dummyName);
                    if (useObject != null)
                    {
                        return useObject.GetActionInfo(actionEnum);
                    }
                }
            }

            return new MyActionDescription();
        }

        /// <summary>
        /// Input and selection loss are forwarded only to a parent use object; a component
        /// interface receives neither.
        /// </summary>
        public override bool HandleInput()
        {
            if (Interface != null)
            {
                return false;
            }

            if (DummyOwner != null && DummyOwner.Parent != null)
            {
                MyUseObjectsComponent component = DummyOwner.Parent.Get<MyUseObjectsComponent>();
                if (component != null)
                {
                    IMyUseObject useObject = component.GetInteractiveObject(m_dummyName);
                    if (useObject != null)
                    {
                        return useObject.HandleInput();
                    }
                }
            }

            return false;
        }

        public override void OnSelectionLost()
        {
            if (Interface != null)
            {
                return;
            }

            if (DummyOwner != null && DummyOwner.Parent != null)
            {
                MyUseObjectsComponent component = DummyOwner.Parent.Get<MyUseObjectsComponent>();
                if (component != null)
                {
                    IMyUseObject useObject = component.GetInteractiveObject(m_dummyName);
                    useObject?.OnSelectionLost();
                }
            }
        }

        /// <summary>
        /// Sound is off when a component interface is the target, and on when there is no target at
        /// all.
        /// </summary>
        public override bool PlayIndicatorSound
        {
            get
            {
                if (Interface != null)
                {
                    return false;
                }

                if (DummyOwner != null && DummyOwner.Parent != null)
                {
                    MyUseObjectsComponent component = DummyOwner.Parent.Get<MyUseObjectsComponent>();
                    if (component != null)
                    {
                        IMyUseObject useObject = component.GetInteractiveObject(m_dummyName);
                        if (useObject != null)
                        {
                            return useObject.PlayIndicatorSound;
                        }
                    }
                }

                return true;
            }
        }

        /// <summary>
        /// Removes both event handlers, so neither the hierarchy nor the parent's use objects call
        /// back into the disposed proxy.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            DummyOwner.Hierarchy.ParentChanged -= HierarchyOnParentChanged;
            if (m_parentUseObjects != null)
            {
                m_parentUseObjects.UseObjectsChanged -= ParentOnUseObjectsChanged;
            }

            m_parentUseObjects = null;
        }
    }
}
