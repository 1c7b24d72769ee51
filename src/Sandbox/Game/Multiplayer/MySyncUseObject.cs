/*
 * Keeps a use-object action in step between a client and the server. A client calls RequestUse,
 * which sends a reliable request to the server. UseRequestCallback resolves the target, runs the
 * use on the server if the object's HandleFlags include SERVER, and then relays a success or
 * failure message to other clients and/or the requester as the flags allow. On receiving peers,
 * UseSuccessCallback runs the same use locally and UseFailureCallback raises the object's Failed
 * event. The static constructor registers all three handlers.
 */
using System;
using Sandbox.Engine.Multiplayer;
using Sandbox.Game.Components;
using Sandbox.Game.Entities;
using Sandbox.Game.World;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using VRage;
using VRage.Game;
using VRage.Game.Components;
using VRage.Game.Entity;
using VRage.Game.Entity.UseObject;
using VRage.Library.Utils;
using VRage.Network;
using VRage.Utils;
using VRage.GameServices;
using VRage.Serialization;
using VRage.Library.Collections;
using VRage.ModAPI;
using Medieval.Entities.Cube;

namespace Sandbox.Game.Multiplayer
{
    [PreloadRequired]
    class MySyncUseObject
    {
        #region Messages

        [MessageId(4175, MyP2PMessageEnum.Reliable)]
        struct UseObject_UseMsg
        {
            /// <summary>
            /// Use object parent entity.
            /// </summary>
            public long EntityId;
            /// <summary>
            /// Use object's parent entity, if the use object is part of a hierarchy (in certain cases).
            /// </summary>
            public long ParentEntityId;
            /// <summary>
            /// The entity performing the use. A receiver drops the message when it cannot find this
            /// entity.
            /// </summary>
            public long UsedByEntityId;
            /// <summary>
            /// Key passed to GetInteractiveObject to pick one use object on the resolved entity.
            /// </summary>
            public uint UseObjectKey;
            /// <summary>
            /// Passed through unchanged to UseInternal.
            /// </summary>
            public float Direction;
            public UseActionEnum UseAction;
        }

        [MessageId(4176, MyP2PMessageEnum.Reliable)]
        struct UseObject_UseFailureMsg
        {
            /// <summary>
            /// Resolved directly with TryGetEntityById. Unlike the use message, no parent id is
            /// carried.
            /// </summary>
            public long EntityId;
            public uint UseObjectKey;
            /// <summary>
            /// When the server's failed use left no code, the failure message goes out with every
            /// field at its default.
            /// </summary>
            public MyStringHash FailureCode;
        }

        #endregion

        /// <summary>
        /// Bit flags choosing where a use runs and who hears of the result. EVERYONE is 0x07 and
        /// SERVER_AND_REQUESTING_CLIENT is 0x03.
        /// </summary>
        public enum HandleFlags : byte
        {
            SERVER = 0x01,
            REQUESTING_CLIENT = 0x02,
            OTHER_CLIENTS = 0x04,
            EVERYONE = SERVER | OTHER_CLIENTS | REQUESTING_CLIENT,
            SERVER_AND_REQUESTING_CLIENT = SERVER | REQUESTING_CLIENT,
        };

        private uint m_useObjectKey;
        private long m_entityId;

        /// <summary>
        /// Returned by GetHandleFlags. The server reads it from the target object's sync object,
        /// not from the sender's.
        /// </summary>
        private HandleFlags m_successHandleFlags;

        /// <summary>
        /// Requests may only travel to the server, and success and failure replies only from it.
        /// Each message type is paired with its handler here.
        /// </summary>
        static MySyncUseObject()
        {
            MySyncLayer.RegisterMessage<UseObject_UseMsg>(UseRequestCallback, MyMessagePermissions.ToServer,
                MyTransportMessageEnum.Request);
            MySyncLayer.RegisterMessage<UseObject_UseMsg>(UseSuccessCallback, MyMessagePermissions.FromServer,
                MyTransportMessageEnum.Success);
            MySyncLayer.RegisterMessage<UseObject_UseFailureMsg>(UseFailureCallback, MyMessagePermissions.FromServer,
                MyTransportMessageEnum.Failure);
        }

        /// <summary>
        /// Raised on a peer that receives a failure message for this object, carrying the server's
        /// failure code.
        /// </summary>
        public event Action<MyStringHash> Failed;

        #region Use

        /// <summary>
        /// Read by UseRequestCallback after a failed server-side use and reset to null once copied,
        /// so an old code is not sent again with a later failure.
        /// </summary>
        private MyStringHash? FailureMessageCode { get; set; }

        /// <summary>
        /// The default flags are SERVER only: the use runs on the server and no success or failure
        /// is relayed to any client.
        /// </summary>
        public MySyncUseObject(long entityId, uint useObjectKey, HandleFlags handleFlags = HandleFlags.SERVER)
        {
            m_entityId = entityId;
            m_useObjectKey = useObjectKey;
            this.m_successHandleFlags = handleFlags;

            FailureMessageCode = null;
        }

        /// <summary>
        /// The target comes from the entityId argument. Only the use-object key is taken from this
        /// instance.
        /// </summary>
        public void RequestUse(long entityId, long usedBy, UseActionEnum actionEnum, float direction = 0f, long parentEntityId = 0)
        {
            var msg = new UseObject_UseMsg();
            msg.EntityId = entityId;
            msg.ParentEntityId = parentEntityId;
            msg.UseObjectKey = m_useObjectKey;
            msg.UseAction = actionEnum;
            msg.UsedByEntityId = usedBy;
            msg.Direction = direction;

            MySession.Static.SyncLayer.SendMessageToServer(ref msg, MyTransportMessageEnum.Request);
        }

        // With a parent id, the parent's child of the message's entity id; else the entity of that id.
        static MyEntity GetUsedEntity(ref UseObject_UseMsg msg)
        {
            MyEntity entity;
            if (msg.ParentEntityId != 0)
            {
                MyEntities.TryGetEntityById(msg.ParentEntityId, out entity);
                if (entity != null)
                {
                    // If no child has the message's entity id, entity stays the parent, and the
                    // use is applied to the parent. If the parent is missing, the result is null.
                    foreach (var child in entity.Components.Get<MyHierarchyComponent>().Children)
                    {
                        if (child.Entity.EntityId == msg.EntityId)
                        {
                            entity = child.Entity;
                            break;
                        }
                    }
                }
            }
            else
            {
                MyEntities.TryGetEntityById(msg.EntityId, out entity);
            }
            return entity;
        }

        /// <summary>
        /// Runs on the server. Any missing entity, use object or user ends handling silently, with
        /// no reply.
        /// </summary>
        static void UseRequestCallback(ref UseObject_UseMsg msg, MyNetworkClient sender)
        {
            MyEntity entity = GetUsedEntity(ref msg);

            if (entity != null)
            {
                IMyMedievalUseObject useObject = null;
                MyUseObjectsComponentBase useObjectsComponent;
                if (entity.Components.TryGet(out useObjectsComponent))
                    useObject = useObjectsComponent.GetInteractiveObject(msg.UseObjectKey) as IMyMedievalUseObject;

                MyEntity usedBy;

                if (useObject != null && MyEntities.TryGetEntityById(msg.UsedByEntityId, out usedBy))
                {
                    HandleFlags handleFlags = useObject.SyncObject.GetHandleFlags();

                    UseObject_UseFailureMsg failure = new UseObject_UseFailureMsg();

                    // Starts as true, so without the SERVER bit the use is not run here and is
                    // relayed as a success.
                    bool useSuccess = true;

                    if ((handleFlags & HandleFlags.SERVER) == HandleFlags.SERVER)
                    {
                        // The return value decides whether success or failure messages are sent
                        // below.
                        useSuccess = useObject.UseInternal(msg.UseAction, usedBy, msg.Direction);

                        if (!useSuccess)
                        {
                            MyStringHash? code = useObject.SyncObject.FailureMessageCode;

                            if (code != null)
                            {
                                failure.EntityId = msg.EntityId;
                                failure.UseObjectKey = msg.UseObjectKey;
                                failure.FailureCode = (MyStringHash)useObject.SyncObject.FailureMessageCode;
                                // Clears the code after copying it into the failure message.
                                useObject.SyncObject.FailureMessageCode = null;
                            }
                        }
                    }

                    // Sends the result to every client except the requester.
                    if ((handleFlags & HandleFlags.OTHER_CLIENTS) == HandleFlags.OTHER_CLIENTS)
                    {
                        if (useSuccess)
                            MySession.Static.SyncLayer.SendMessageToAllButOne(ref msg, sender.SteamUserId, MyTransportMessageEnum.Success);
                        else
                            MySession.Static.SyncLayer.SendMessageToAllButOne(ref failure, sender.SteamUserId, MyTransportMessageEnum.Failure);
                    }

                    // Skipped when the request came from the local peer itself, since the use
                    // already ran here. For example, with flags 0x03 a remote requester gets the
                    // reply and other clients hear nothing.
                    if ((handleFlags & HandleFlags.REQUESTING_CLIENT) == HandleFlags.REQUESTING_CLIENT && sender.SteamUserId != Sync.MyId)
                    {
                        if (useSuccess)
                            MySession.Static.SyncLayer.SendMessage(ref msg, sender.SteamUserId, MyTransportMessageEnum.Success);
                        else
                            MySession.Static.SyncLayer.SendMessage(ref failure, sender.SteamUserId, MyTransportMessageEnum.Failure);
                    }
                }
            }
        }

        /// <summary>
        /// Runs on a client receiving a server failure and forwards the code to the matching use
        /// object's Failed listeners.
        /// </summary>
        static void UseFailureCallback(ref UseObject_UseFailureMsg msg, MyNetworkClient sender)
        {
            MyEntity entity;
            if (MyEntities.TryGetEntityById(msg.EntityId, out entity))
            {
                IMyMedievalUseObject useObject = null;
                MyUseObjectsComponentBase useObjectsComponent;
                if (entity.Components.TryGet(out useObjectsComponent))
                    useObject = useObjectsComponent.GetInteractiveObject(msg.UseObjectKey) as IMyMedievalUseObject;

                if (useObject != null)
                {
                    useObject.SyncObject.RaiseUseFailure(msg.FailureCode);
                }
            }
        }

        private void RaiseUseFailure(MyStringHash failureCode)
        {
            // Without subscribers, the failure is ignored.
            if (Failed != null)
            {
                Failed.Invoke(failureCode);
            }
        }

        /// <summary>
        /// Runs on a client and repeats the use locally. The result is ignored, because the server
        /// has already accepted the use.
        /// </summary>
        static void UseSuccessCallback(ref UseObject_UseMsg msg, MyNetworkClient sender)
        {
            MyEntity entity = GetUsedEntity(ref msg);

            if (entity != null)
            {
                IMyMedievalUseObject useObject = null;
                MyUseObjectsComponentBase useObjectsComponent;
                if (entity.Components.TryGet(out useObjectsComponent))
                    useObject = useObjectsComponent.GetInteractiveObject(msg.UseObjectKey) as IMyMedievalUseObject;

                MyEntity usedBy;
                if (useObject != null && MyEntities.TryGetEntityById(msg.UsedByEntityId, out usedBy))
                {
                    useObject.UseInternal(msg.UseAction, usedBy, msg.Direction);
                }
            }
        }

        /// <summary>
        /// Returns the flags given at construction.
        /// </summary>
        public HandleFlags GetHandleFlags()
        {
            return m_successHandleFlags;
        }

        #endregion
    }
}
