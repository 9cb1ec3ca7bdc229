// Stand-in for MiniRpcLib (namespaces MiniRpcLib, MiniRpcLib.Action). Each call sends its message
// for real: written to bytes with Serialize, read into a fresh instance (no constructor run) with
// Deserialize, and handed on. A server action runs with the sending user given, or else the first
// local user; a client action on the target user, or on every user when the target is null. Each
// delivery is kept in Delivered.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using MiniRpcLib.Action;
using RoR2;
using UnityEngine.Networking;

namespace MiniRpcLib
{
    public enum Target { Server, Client }

    public static class MiniRpc
    {
        public static readonly List<(Target target, NetworkUser user, object message)> Delivered = new List<(Target, NetworkUser, object)>();

        public static MiniRpcInstance CreateInstance(string modGuid) => new MiniRpcInstance();
    }

    public class MiniRpcInstance
    {
        public IRpcAction<T> RegisterAction<T>(Target target, System.Action<NetworkUser, T> action) => new RpcAction<T>(target, action);
    }

    internal class RpcAction<T> : IRpcAction<T>
    {
        private readonly Target target;
        private readonly System.Action<NetworkUser, T> handler;

        internal RpcAction(Target target, System.Action<NetworkUser, T> handler)
        {
            this.target = target;
            this.handler = handler;
        }

        public void Invoke(T argument, NetworkUser target = null)
        {
            var writer = new NetworkWriter();
            ((MessageBase)(object)argument).Serialize(writer);
            var bytes = writer.ToArray();
            var users = target != null ? new[] { target }
                : this.target == Target.Server ? NetworkUser.readOnlyInstancesList.Where(u => u.isLocalPlayer).Take(1)
                : NetworkUser.readOnlyInstancesList;
            foreach (var user in users.ToArray())
            {
                var copy = (T)FormatterServices.GetUninitializedObject(typeof(T));
                ((MessageBase)(object)copy).Deserialize(new NetworkReader(bytes));
                MiniRpc.Delivered.Add((this.target, user, copy));
                handler(user, copy);
            }
        }
    }
}

namespace MiniRpcLib.Action
{
    public interface IRpcAction<in T>
    {
        void Invoke(T argument, NetworkUser target = null);
    }
}
