// A plain stand-in for Unity's old networking (UNet), written for this project: host only, one process that
// is server and local client, so commands and RPCs run as direct calls. There are no remote players.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Networking
{
	public class CommandAttribute : Attribute { }
	public class ClientRpcAttribute : Attribute { }
	public class SyncVarAttribute : Attribute { }

	public record struct NetworkInstanceId(uint Value);

	public class NetworkBehaviour : MonoBehaviour
	{
		public bool isServer { get; internal set; }
		public bool isClient { get; internal set; }
		public bool isLocalPlayer { get; internal set; }
		public bool hasAuthority { get; internal set; }
		public NetworkInstanceId netId { get; internal set; }

		public virtual void OnStartServer() { }
		public virtual void OnStartClient() { }
	}

	public static class NetworkServer
	{
		internal static readonly Dictionary<NetworkInstanceId, GameObject> objects = new Dictionary<NetworkInstanceId, GameObject>();
		static uint lastId;

		public static void Spawn(GameObject obj) => Spawn(obj, false, false);
		public static void SpawnWithClientAuthority(GameObject obj, GameObject player) => Spawn(obj, true, false);

		// The stand-in's own: what the NetworkManager does with the host's player.
		public static void AddPlayer(GameObject player) => Spawn(player, true, true);

		static void Spawn(GameObject obj, bool authority, bool localPlayer)
		{
			var id = new NetworkInstanceId(++lastId);
			objects[id] = obj;
			List<NetworkBehaviour> parts = obj.components.OfType<NetworkBehaviour>().ToList();
			foreach (NetworkBehaviour b in parts)
			{
				b.netId = id;
				b.isServer = b.isClient = true;
				b.hasAuthority = authority;
				b.isLocalPlayer = localPlayer;
			}
			foreach (NetworkBehaviour b in parts) b.OnStartServer();
			foreach (NetworkBehaviour b in parts) b.OnStartClient();
		}
	}

	public static class ClientScene
	{
		public static GameObject FindLocalObject(NetworkInstanceId netId) => NetworkServer.objects.GetValueOrDefault(netId);
	}

	public class NetworkWriter
	{
		readonly List<byte> bytes = new List<byte>();

		public void Write(ushort value)
		{
			bytes.Add((byte)value);
			bytes.Add((byte)(value >> 8));
		}

		// Seven bits a byte, the high bit set while more follow: values under 128 take one byte.
		public void WritePackedUInt32(uint value)
		{
			for (; value >= 0x80; value >>= 7) bytes.Add((byte)(value | 0x80));
			bytes.Add((byte)value);
		}

		public byte[] ToArray() => bytes.ToArray();
	}

	public class NetworkReader
	{
		readonly byte[] bytes;
		int next;

		public NetworkReader(byte[] buffer) => bytes = buffer;

		public ushort ReadUInt16() => (ushort)(bytes[next++] | bytes[next++] << 8);

		public uint ReadPackedUInt32()
		{
			uint value = 0;
			for (int shift = 0; ; shift += 7)
			{
				byte b = bytes[next++];
				value |= (uint)(b & 0x7f) << shift;
				if (b < 0x80) return value;
			}
		}
	}
}
