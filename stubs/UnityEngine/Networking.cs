// Stand-in for the Unity engine's networking (UnityEngine.Networking, UNet). Not UNet: one process
// that hosts; messages are written to bytes and read back, a GameObject by its network id.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine.Networking
{
    [AttributeUsage(AttributeTargets.Method)]
    public class ServerAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Method)]
    public class ClientAttribute : Attribute { }

    public static class NetworkServer
    {
        /// <summary>
        /// Always true here, whereas in UNet it holds only while a server is running.
        /// </summary>
        public static bool active => true;
    }

    public struct NetworkInstanceId
    {
        public uint Value;
        public static bool operator ==(NetworkInstanceId a, NetworkInstanceId b) => a.Value == b.Value;
        public static bool operator !=(NetworkInstanceId a, NetworkInstanceId b) => a.Value != b.Value;
        public override bool Equals(object other) => other is NetworkInstanceId id && id == this;
        public override int GetHashCode() => (int)Value;
    }

    public class NetworkIdentity : MonoBehaviour
    {
        private static uint lastId;
        internal static readonly Dictionary<uint, NetworkIdentity> spawned = new Dictionary<uint, NetworkIdentity>();

        public NetworkInstanceId netId { get; private set; }
        /// <summary>
        /// Always true here, whereas UNet grants authority only to the owning side.
        /// </summary>
        public bool hasAuthority => true;

        /// <summary>
        /// Each identity gets the next id as soon as it wakes, whereas UNet assigns an id only when
        /// the object is spawned on the network.
        /// </summary>
        private void Awake()
        {
            netId = new NetworkInstanceId { Value = ++lastId };
            spawned[netId.Value] = this;
        }
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        public NetworkInstanceId netId => GetComponent<NetworkIdentity>().netId;
    }

    public abstract class MessageBase
    {
        public virtual void Serialize(NetworkWriter writer) { }
        public virtual void Deserialize(NetworkReader reader) { }
    }

    public class NetworkWriter
    {
        private readonly MemoryStream stream = new MemoryStream();
        private readonly BinaryWriter writer;

        public NetworkWriter() => writer = new BinaryWriter(stream);

        public byte[] ToArray() => stream.ToArray();
        public void Write(bool value) => writer.Write(value);
        public void Write(byte value) => writer.Write(value);
        public void Write(uint value) => writer.Write(value);
        public void Write(float value) => writer.Write(value);
        public void Write(string value) => writer.Write(value);

        public void Write(Vector3 value)
        {
            Write(value.x);
            Write(value.y);
            Write(value.z);
        }

        public void Write(Quaternion value)
        {
            Write(value.x);
            Write(value.y);
            Write(value.z);
            Write(value.w);
        }

        public void Write(GameObject value)
        {
            var identity = value ? value.GetComponent<NetworkIdentity>() : null;
            Write(identity ? identity.netId.Value : 0u);
        }
    }

    public class NetworkReader
    {
        private readonly BinaryReader reader;

        public NetworkReader(byte[] buffer) => reader = new BinaryReader(new MemoryStream(buffer));

        public bool ReadBoolean() => reader.ReadBoolean();
        public byte ReadByte() => reader.ReadByte();
        public uint ReadUInt32() => reader.ReadUInt32();
        public float ReadSingle() => reader.ReadSingle();
        public string ReadString() => reader.ReadString();
        public Vector3 ReadVector3() => new Vector3(ReadSingle(), ReadSingle(), ReadSingle());
        public Quaternion ReadQuaternion() => new Quaternion(ReadSingle(), ReadSingle(), ReadSingle(), ReadSingle());

        // The live object with that id, or null.
        public GameObject ReadGameObject() =>
            NetworkIdentity.spawned.TryGetValue(ReadUInt32(), out var identity) && identity ? identity.gameObject : null;
    }
}
