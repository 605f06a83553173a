// Stand-in for the EOS P2P interface: a packet sent is queued for its receiver in this process.
// As with the SDK, the first packet on a socket asks the receiver to accept the connection; both
// sides hear that it is established once each has accepted, and packets wait until then.
using System;
using System.Collections.Generic;
using System.Linq;
using Epic.OnlineServices.Platform;

namespace Epic.OnlineServices.P2P
{
	public enum PacketReliability
	{
		UnreliableUnordered = 0,
		ReliableUnordered = 1,
		ReliableOrdered = 2
	}

	public enum NetworkConnectionType
	{
		NoConnection = 0,
		DirectConnection = 1,
		RelayedConnection = 2
	}

	public enum ConnectionEstablishedType
	{
		NewConnection = 0,
		Reconnection = 1
	}

	public enum ConnectionClosedReason
	{
		Unknown = 0,
		ClosedByLocalUser = 1,
		ClosedByPeer = 2
	}

	public struct SocketId
	{
		public string SocketName { get; set; }
	}

	public struct SendPacketOptions
	{
		public ProductUserId LocalUserId { get; set; }
		public ProductUserId RemoteUserId { get; set; }
		public SocketId? SocketId { get; set; }
		public byte Channel { get; set; }
		public ArraySegment<byte> Data { get; set; }
		public bool AllowDelayedDelivery { get; set; }
		public PacketReliability Reliability { get; set; }
	}

	public struct ReceivePacketOptions
	{
		public ProductUserId LocalUserId { get; set; }
		public uint MaxDataSizeBytes { get; set; }
		public byte? RequestedChannel { get; set; }
	}

	public struct AcceptConnectionOptions { public ProductUserId LocalUserId { get; set; } public ProductUserId RemoteUserId { get; set; } public SocketId? SocketId { get; set; } }
	public struct CloseConnectionOptions { public ProductUserId LocalUserId { get; set; } public ProductUserId RemoteUserId { get; set; } public SocketId? SocketId { get; set; } }
	public struct AddNotifyPeerConnectionRequestOptions { public ProductUserId LocalUserId { get; set; } public SocketId? SocketId { get; set; } }
	public struct AddNotifyPeerConnectionClosedOptions { public ProductUserId LocalUserId { get; set; } public SocketId? SocketId { get; set; } }
	public struct AddNotifyPeerConnectionInterruptedOptions { public ProductUserId LocalUserId { get; set; } public SocketId? SocketId { get; set; } }
	public struct AddNotifyPeerConnectionEstablishedOptions { public ProductUserId LocalUserId { get; set; } public SocketId? SocketId { get; set; } }
	public struct OnIncomingConnectionRequestInfo { public object ClientData { get; set; } public ProductUserId LocalUserId { get; set; } public ProductUserId RemoteUserId { get; set; } public SocketId? SocketId { get; set; } }
	public struct OnRemoteConnectionClosedInfo { public object ClientData { get; set; } public ProductUserId LocalUserId { get; set; } public ProductUserId RemoteUserId { get; set; } public SocketId? SocketId { get; set; } public ConnectionClosedReason Reason { get; set; } }
	public struct OnPeerConnectionInterruptedInfo { public object ClientData { get; set; } public ProductUserId LocalUserId { get; set; } public ProductUserId RemoteUserId { get; set; } public SocketId? SocketId { get; set; } }
	public struct OnPeerConnectionEstablishedInfo { public object ClientData { get; set; } public ProductUserId LocalUserId { get; set; } public ProductUserId RemoteUserId { get; set; } public SocketId? SocketId { get; set; } public ConnectionEstablishedType ConnectionType { get; set; } public NetworkConnectionType NetworkType { get; set; } }

	public delegate void OnIncomingConnectionRequestCallback(ref OnIncomingConnectionRequestInfo data);
	public delegate void OnRemoteConnectionClosedCallback(ref OnRemoteConnectionClosedInfo data);
	public delegate void OnPeerConnectionInterruptedCallback(ref OnPeerConnectionInterruptedInfo data);
	public delegate void OnPeerConnectionEstablishedCallback(ref OnPeerConnectionEstablishedInfo data);

	public sealed class P2PInterface
	{
		class Packet
		{
			public ProductUserId From;
			public string Socket;
			public byte Channel;
			public byte[] Data;
		}

		/// <summary>Who has accepted whom on which socket: "local|remote|socket".</summary>
		static readonly HashSet<string> _accepted = new HashSet<string>();
		static readonly HashSet<string> _requested = new HashSet<string>();
		static readonly Dictionary<string, List<Packet>> _waiting = new Dictionary<string, List<Packet>>();
		static readonly Dictionary<ProductUserId, List<Packet>> _inboxes = new Dictionary<ProductUserId, List<Packet>>();
		readonly PlatformInterface _platform;
		readonly NotificationList _notifications = new NotificationList();

		internal P2PInterface(PlatformInterface platform)
		{
			_platform = platform;
		}

		static string Key(ProductUserId local, ProductUserId remote, string socket)
		{
			return local + "|" + remote + "|" + socket;
		}

		/// <summary>Calls, at the user's platform's next Tick, the notifications of type T for that user and socket.</summary>
		static void Notify<T>(ProductUserId user, string socket, Action<T> call) where T : Delegate
		{
			P2PInterface p2p = EosBackend.FindUser(user)?.Platform?.GetP2PInterface();
			if (p2p == null)
				return;
			T[] listeners = p2p._notifications.Of<T>(user, socket);
			p2p._platform.Post(() =>
			{
				foreach (T listener in listeners)
					call(listener);
			});
		}

		/// <summary>
		/// The clientData given to the AddNotify methods is not stored, so ClientData is null in
		/// every notification from this stub. The SDK hands back the object given at registration.
		/// </summary>
		ulong AddNotify(ProductUserId localUserId, SocketId? socket, Delegate callback)
		{
			return _notifications.Add(callback, localUserId, socket?.SocketName);
		}

		static void Deliver(ProductUserId to, Packet packet)
		{
			if (!_inboxes.TryGetValue(to, out List<Packet> inbox))
				_inboxes[to] = inbox = new List<Packet>();
			inbox.Add(packet);
		}

		/// <summary>
		/// Reliability is ignored in this stub, so every packet arrives in the order it was sent,
		/// even the UnreliableUnordered ones that the SDK may drop or reorder. AllowDelayedDelivery
		/// is also ignored: a packet sent before both sides accept is always held. The SDK drops
		/// such a packet when that flag is false. Data of any length is accepted here, while the
		/// SDK rejects packets above its maximum packet size.
		/// </summary>
		public Result SendPacket(ref SendPacketOptions options)
		{
			if (options.LocalUserId == null || options.RemoteUserId == null || options.SocketId == null || options.Data.Array == null)
				return Result.InvalidParameters;
			string socket = options.SocketId.Value.SocketName;
			ProductUserId local = options.LocalUserId;
			ProductUserId remote = options.RemoteUserId;
			var packet = new Packet { From = local, Socket = socket, Channel = options.Channel, Data = options.Data.ToArray() };
			lock (EosBackend.Lock)
			{
				if (EosBackend.FindUser(remote) == null)
					return Result.InvalidUser;
				AcceptLocally(local, remote, socket);
				if (_accepted.Contains(Key(remote, local, socket)))
				{
					Deliver(remote, packet);
				}
				else
				{
					string key = Key(remote, local, socket);
					if (!_waiting.TryGetValue(key, out List<Packet> waiting))
						_waiting[key] = waiting = new List<Packet>();
					waiting.Add(packet);
					if (_requested.Add(key))
					{
						var request = new OnIncomingConnectionRequestInfo { LocalUserId = remote, RemoteUserId = local, SocketId = options.SocketId };
						Notify<OnIncomingConnectionRequestCallback>(remote, socket, listener => listener(ref request));
					}
				}
			}
			return Result.Success;
		}

		/// <summary>Marks local as accepting remote; when both have, tells both and hands over the waiting packets.</summary>
		static void AcceptLocally(ProductUserId local, ProductUserId remote, string socket)
		{
			if (!_accepted.Add(Key(local, remote, socket)) || !_accepted.Contains(Key(remote, local, socket)))
				return;

			foreach (var pair in new[] { (local, remote), (remote, local) })
			{
				string key = Key(pair.Item1, pair.Item2, socket);
				_requested.Remove(key);
				if (_waiting.TryGetValue(key, out List<Packet> waiting))
				{
					waiting.ForEach(p => Deliver(pair.Item1, p));
					_waiting.Remove(key);
				}
				// This stub always reports a new, direct connection, with no relayed connections
				// and no reconnections.
				var established = new OnPeerConnectionEstablishedInfo
				{
					LocalUserId = pair.Item1, RemoteUserId = pair.Item2, SocketId = new SocketId { SocketName = socket },
					ConnectionType = ConnectionEstablishedType.NewConnection, NetworkType = NetworkConnectionType.DirectConnection
				};
				Notify<OnPeerConnectionEstablishedCallback>(pair.Item1, socket, listener => listener(ref established));
			}
		}

		public Result AcceptConnection(ref AcceptConnectionOptions options)
		{
			if (options.LocalUserId == null || options.RemoteUserId == null || options.SocketId == null)
				return Result.InvalidParameters;
			lock (EosBackend.Lock)
			{
				AcceptLocally(options.LocalUserId, options.RemoteUserId, options.SocketId.Value.SocketName);
			}
			return Result.Success;
		}

		public Result CloseConnection(ref CloseConnectionOptions options)
		{
			if (options.LocalUserId == null || options.RemoteUserId == null || options.SocketId == null)
				return Result.InvalidParameters;
			string socket = options.SocketId.Value.SocketName;
			lock (EosBackend.Lock)
			{
				bool wasOpen = _accepted.Remove(Key(options.LocalUserId, options.RemoteUserId, socket)) & _accepted.Remove(Key(options.RemoteUserId, options.LocalUserId, socket));
				if (wasOpen)
				{
					var closed = new OnRemoteConnectionClosedInfo { LocalUserId = options.RemoteUserId, RemoteUserId = options.LocalUserId, SocketId = options.SocketId, Reason = ConnectionClosedReason.ClosedByPeer };
					Notify<OnRemoteConnectionClosedCallback>(options.RemoteUserId, socket, listener => listener(ref closed));
				}
			}
			return Result.Success;
		}

		/// <summary>Takes the oldest packet for the user (on the requested channel, if one is named).</summary>
		public Result ReceivePacket(ref ReceivePacketOptions options, ref ProductUserId outPeerId, ref SocketId outSocketId, out byte outChannel, ArraySegment<byte> outData, out uint outBytesWritten)
		{
			outChannel = 0;
			outBytesWritten = 0;
			if (options.LocalUserId == null)
				return Result.InvalidParameters;
			byte? channel = options.RequestedChannel;
			lock (EosBackend.Lock)
			{
				if (!_inboxes.TryGetValue(options.LocalUserId, out List<Packet> inbox))
					return Result.NotFound;
				int index = inbox.FindIndex(p => channel == null || p.Channel == channel);
				if (index < 0)
					return Result.NotFound;
				Packet packet = inbox[index];
				if (packet.Data.Length > options.MaxDataSizeBytes || packet.Data.Length > outData.Count)
					return Result.LimitExceeded;
				inbox.RemoveAt(index);
				Buffer.BlockCopy(packet.Data, 0, outData.Array, outData.Offset, packet.Data.Length);
				outPeerId = packet.From;
				outSocketId = new SocketId { SocketName = packet.Socket };
				outChannel = packet.Channel;
				outBytesWritten = (uint)packet.Data.Length;
				return Result.Success;
			}
		}

		public ulong AddNotifyPeerConnectionRequest(ref AddNotifyPeerConnectionRequestOptions options, object clientData, OnIncomingConnectionRequestCallback connectionRequestHandler) { return AddNotify(options.LocalUserId, options.SocketId, connectionRequestHandler); }
		public ulong AddNotifyPeerConnectionClosed(ref AddNotifyPeerConnectionClosedOptions options, object clientData, OnRemoteConnectionClosedCallback connectionClosedHandler) { return AddNotify(options.LocalUserId, options.SocketId, connectionClosedHandler); }
		/// <summary>
		/// This stub registers the handler but never calls it, because no connection is ever
		/// interrupted here.
		/// </summary>
		public ulong AddNotifyPeerConnectionInterrupted(ref AddNotifyPeerConnectionInterruptedOptions options, object clientData, OnPeerConnectionInterruptedCallback connectionInterruptedHandler) { return AddNotify(options.LocalUserId, options.SocketId, connectionInterruptedHandler); }
		public ulong AddNotifyPeerConnectionEstablished(ref AddNotifyPeerConnectionEstablishedOptions options, object clientData, OnPeerConnectionEstablishedCallback connectionEstablishedHandler) { return AddNotify(options.LocalUserId, options.SocketId, connectionEstablishedHandler); }

		void RemoveNotify(ulong id)
		{
			_notifications.Remove(id);
		}

		public void RemoveNotifyPeerConnectionRequest(ulong notificationId) { RemoveNotify(notificationId); }
		public void RemoveNotifyPeerConnectionClosed(ulong notificationId) { RemoveNotify(notificationId); }
		public void RemoveNotifyPeerConnectionInterrupted(ulong notificationId) { RemoveNotify(notificationId); }
		public void RemoveNotifyPeerConnectionEstablished(ulong notificationId) { RemoveNotify(notificationId); }
	}
}
