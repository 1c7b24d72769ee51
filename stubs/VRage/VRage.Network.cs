// Stand-in for the engine's VRage.Network: event attributes and MyMultiplayer, which calls a raised [Event] method in place as a single-player game where this machine is the server, a server method getting copies of the object builders in its arguments (as a network delivers them).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Sandbox.Game.Multiplayer;
using VRage.GameServices;
using VRage.ObjectBuilders;
using VRageMath;

namespace VRage.Network
{
    [AttributeUsage(AttributeTargets.Method)]
    public class EventAttribute : Attribute
    {
        public EventAttribute(string serializationMethod = null, int order = 0) { }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ReliableAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Method)]
    public class ServerAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Method)]
    public class ClientAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Method)]
    public class BroadcastAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Method)]
    public class BroadcastExceptAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Method)]
    public class BlockingAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Method)]
    public class TrustedAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
    public class StaticEventOwnerAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public class ReplicatedComponentAttribute : Attribute
    {
        public ReplicatedComponentAttribute(Type replicableType = null) { }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
    public class RpcSerializableAttribute : Attribute { }

    public interface IMyEventOwner { }

    public interface IMyEventProxy { }

    public struct EndpointId : IEquatable<EndpointId>
    {
        public readonly ulong Value;

        public EndpointId(ulong value) { Value = value; }

        public bool IsNull => Value == 0;
        public bool IsValid => Value != 0;

        public bool Equals(EndpointId other) => Value == other.Value;
        public override bool Equals(object obj) => obj is EndpointId other && Equals(other);
        public override int GetHashCode() => Value.GetHashCode();
        public override string ToString() => Value.ToString();
        public static bool operator ==(EndpointId a, EndpointId b) => a.Value == b.Value;
        public static bool operator !=(EndpointId a, EndpointId b) => a.Value != b.Value;
    }

    public struct MyEventContext
    {
        public EndpointId Sender;
        public bool IsLocallyInvoked;

        public static MyEventContext Current => new MyEventContext { Sender = new EndpointId(Sync.MyId), IsLocallyInvoked = true };

        public static void ValidationFailed() { }
    }

    public class MyReplicationLayer
    {
        /// <summary>
        /// Always false in this stub, so no object counts as replicated. In the engine, the
        /// replication layer reports whether the object is tracked for replication to clients.
        /// </summary>
        public bool IsReplicated(object obj) => false;
    }

    public interface IMyReplicable { }

    public class MyReplicationServer : MyReplicationLayer
    {
        public object GetProxyTarget(object obj) => obj;

        public void PushChildren(IMyReplicable replicable) { }
    }

    public class MyMultiplayerBase
    {
        public event Action<ulong> ClientJoined;
        public event Action<ulong, MyChatMemberStateChangeEnum> ClientLeft;
        public event Action<ulong> ClientReady;

        public string HostName { get; set; } = string.Empty;
        public int MemberLimit { get; private set; } = 1;
        public int MaxPlayers => MemberLimit;
        /// <summary>
        /// Fixed to true in this stub, so calling code always takes the host's path. The engine's
        /// multiplayer reports whether this machine actually hosts the session.
        /// </summary>
        public bool IsServer => true;
        public MyReplicationLayer ReplicationLayer { get; } = new MyReplicationLayer();

        private ulong m_owner;
        private MyLobbyType m_lobbyType = MyLobbyType.Private;

        public ulong GetOwner() => m_owner;
        public void SetOwner(ulong owner) { m_owner = owner; }
        public MyLobbyType GetLobbyType() => m_lobbyType;
        public void SetLobbyType(MyLobbyType type) { m_lobbyType = type; }
        public void SetMemberLimit(int limit) { MemberLimit = limit; }
        /// <summary>
        /// Only raises ClientLeft with Kicked. No connection exists to drop, whereas the engine
        /// disconnects the client.
        /// </summary>
        public void KickClient(ulong client) { ClientLeft?.Invoke(client, MyChatMemberStateChangeEnum.Kicked); }
    }

    public static class MyMultiplayer
    {
        public static MyMultiplayerBase Static { get; set; }

        public static MyReplicationLayer ReplicationLayer { get; } = new MyReplicationLayer();

        /// <summary>
        /// Does nothing in this stub, since there are no clients. The engine sends the replicable
        /// to clients at once.
        /// </summary>
        public static void ReplicateImmediately(object replicable, object dependency = null) { }

        public static void UpdateClientPosition(object player, Vector3D position) { }

        // A raised event runs here when it would run on this machine: [Server] events always (this
        // machine is the server), [Client] events when aimed at the local player. Broadcasts go to
        // other clients only, and there are none.
        private static void Invoke(Delegate handler, EndpointId target, params object[] args)
        {
            if (handler == null)
                return;
            MethodInfo method = handler.Method;
            bool run = method.IsDefined(typeof(ServerAttribute), false)
                || (method.IsDefined(typeof(ClientAttribute), false) && target.Value == Sync.MyId);
            if (!run)
                return;
            try
            {
                handler.DynamicInvoke(method.IsDefined(typeof(ServerAttribute), false) ? args.Select(Delivered).ToArray() : args);
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }

        // What a network delivers to a server method: a list of object builders (as an argument or a struct argument's field) as a copy.
        private static object Delivered(object arg)
        {
            if (arg is IEnumerable<MyObjectBuilder_Base> builders)
            {
                var copy = (System.Collections.IList)Activator.CreateInstance(arg.GetType());
                foreach (var item in builders)
                    copy.Add(item.Clone());
                return copy;
            }
            foreach (var field in arg?.GetType().IsValueType == true ? arg.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public).Where(f => !f.FieldType.IsValueType) : [])
                field.SetValue(arg, Delivered(field.GetValue(arg)));
            return arg;
        }

        /// <summary>
        /// Calls the handler in place through Invoke instead of sending the event over the network
        /// as the engine does. The position argument is ignored.
        /// </summary>
        public static void RaiseStaticEvent(Func<IMyEventOwner, Action> action, EndpointId targetEndpoint = default, Vector3D? position = null)
            => Invoke(action(null), targetEndpoint);

        public static void RaiseStaticEvent<T2>(Func<IMyEventOwner, Action<T2>> action, T2 arg2, EndpointId targetEndpoint = default, Vector3D? position = null)
            => Invoke(action(null), targetEndpoint, arg2);

        public static void RaiseStaticEvent<T2, T3>(Func<IMyEventOwner, Action<T2, T3>> action, T2 arg2, T3 arg3, EndpointId targetEndpoint = default, Vector3D? position = null)
            => Invoke(action(null), targetEndpoint, arg2, arg3);

        public static void RaiseStaticEvent<T2, T3, T4>(Func<IMyEventOwner, Action<T2, T3, T4>> action, T2 arg2, T3 arg3, T4 arg4, EndpointId targetEndpoint = default, Vector3D? position = null)
            => Invoke(action(null), targetEndpoint, arg2, arg3, arg4);

        public static void RaiseStaticEvent<T2, T3, T4, T5>(Func<IMyEventOwner, Action<T2, T3, T4, T5>> action, T2 arg2, T3 arg3, T4 arg4, T5 arg5, EndpointId targetEndpoint = default, Vector3D? position = null)
            => Invoke(action(null), targetEndpoint, arg2, arg3, arg4, arg5);

        public static void RaiseStaticEvent<T2, T3, T4, T5, T6>(Func<IMyEventOwner, Action<T2, T3, T4, T5, T6>> action, T2 arg2, T3 arg3, T4 arg4, T5 arg5, T6 arg6, EndpointId targetEndpoint = default, Vector3D? position = null)
            => Invoke(action(null), targetEndpoint, arg2, arg3, arg4, arg5, arg6);

        public static void RaiseStaticEvent<T2, T3, T4, T5, T6, T7>(Func<IMyEventOwner, Action<T2, T3, T4, T5, T6, T7>> action, T2 arg2, T3 arg3, T4 arg4, T5 arg5, T6 arg6, T7 arg7, EndpointId targetEndpoint = default, Vector3D? position = null)
            => Invoke(action(null), targetEndpoint, arg2, arg3, arg4, arg5, arg6, arg7);

        public static void RaiseEvent<T1>(this T1 arg1, Func<T1, Action> action, EndpointId targetEndpoint = default)
            => Invoke(action(arg1), targetEndpoint);

        public static void RaiseEvent<T1, T2>(this T1 arg1, Func<T1, Action<T2>> action, T2 arg2, EndpointId targetEndpoint = default)
            => Invoke(action(arg1), targetEndpoint, arg2);

        public static void RaiseEvent<T1, T2, T3>(this T1 arg1, Func<T1, Action<T2, T3>> action, T2 arg2, T3 arg3, EndpointId targetEndpoint = default)
            => Invoke(action(arg1), targetEndpoint, arg2, arg3);

        public static void RaiseEvent<T1, T2, T3, T4>(this T1 arg1, Func<T1, Action<T2, T3, T4>> action, T2 arg2, T3 arg3, T4 arg4, EndpointId targetEndpoint = default)
            => Invoke(action(arg1), targetEndpoint, arg2, arg3, arg4);

        public static void RaiseEvent<T1, T2, T3, T4, T5>(this T1 arg1, Func<T1, Action<T2, T3, T4, T5>> action, T2 arg2, T3 arg3, T4 arg4, T5 arg5, EndpointId targetEndpoint = default)
            => Invoke(action(arg1), targetEndpoint, arg2, arg3, arg4, arg5);

        public static void RaiseEvent<T1, T2, T3, T4, T5, T6>(this T1 arg1, Func<T1, Action<T2, T3, T4, T5, T6>> action, T2 arg2, T3 arg3, T4 arg4, T5 arg5, T6 arg6, EndpointId targetEndpoint = default)
            => Invoke(action(arg1), targetEndpoint, arg2, arg3, arg4, arg5, arg6);

        public static void RaiseEvent<T1, T2, T3, T4, T5, T6, T7>(this T1 arg1, Func<T1, Action<T2, T3, T4, T5, T6, T7>> action, T2 arg2, T3 arg3, T4 arg4, T5 arg5, T6 arg6, T7 arg7, EndpointId targetEndpoint = default)
            => Invoke(action(arg1), targetEndpoint, arg2, arg3, arg4, arg5, arg6, arg7);

        public static void RaiseEvent<T1>(T1 arg1, Func<T1, Action<T1>> action, EndpointId targetEndpoint = default)
            => Invoke(action(arg1), targetEndpoint, arg1);

        public static void RaiseEvent<T1, T2>(T1 arg1, Func<T1, Action<T1, T2>> action, T2 arg2, EndpointId targetEndpoint = default)
            => Invoke(action(arg1), targetEndpoint, arg1, arg2);

        public static void RaiseEvent<T1, T2, T3>(T1 arg1, Func<T1, Action<T1, T2, T3>> action, T2 arg2, T3 arg3, EndpointId targetEndpoint = default)
            => Invoke(action(arg1), targetEndpoint, arg1, arg2, arg3);

        public static void RaiseEvent<T1, T2, T3, T4>(T1 arg1, Func<T1, Action<T1, T2, T3, T4>> action, T2 arg2, T3 arg3, T4 arg4, EndpointId targetEndpoint = default)
            => Invoke(action(arg1), targetEndpoint, arg1, arg2, arg3, arg4);

        /// <summary>
        /// The blocking argument is ignored and the event runs at once. The engine holds a blocking
        /// event back until that object has been replicated.
        /// </summary>
        public static void RaiseBlockingEvent<T1, TB>(T1 arg1, TB blocking, Func<T1, Action> action, EndpointId targetEndpoint = default)
            => Invoke(action(arg1), targetEndpoint);

        public static void RaiseBlockingEvent<T1, TB, T2>(T1 arg1, TB blocking, Func<T1, Action<T2>> action, T2 arg2, EndpointId targetEndpoint = default)
            => Invoke(action(arg1), targetEndpoint, arg2);

        public static void RaiseBlockingEvent<T1, TB, T2, T3>(T1 arg1, TB blocking, Func<T1, Action<T2, T3>> action, T2 arg2, T3 arg3, EndpointId targetEndpoint = default)
            => Invoke(action(arg1), targetEndpoint, arg2, arg3);

        public static void RaiseBlockingEvent<T1, TB, T2, T3, T4>(T1 arg1, TB blocking, Func<T1, Action<T2, T3, T4>> action, T2 arg2, T3 arg3, T4 arg4, EndpointId targetEndpoint = default)
            => Invoke(action(arg1), targetEndpoint, arg2, arg3, arg4);
    }
}
