/*
 * Registers the packet handlers and frames packets to and from the wire. A handler's index in the
 * registry is the one-byte packet type, so registration order must be the same on every peer. Init
 * must run before Write or Receive. Write looks up the handler, picks the shared reliable or
 * regular buffer or a per-user buffer, writes the type byte, the handler body and its size
 * trailer, and submits the result. Receive walks a buffer of back-to-back packets, checks the
 * buffer's final four bytes against DEADBEEF and dispatches each packet to its handler. Packets
 * lists every buffer that may hold outgoing data.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using NLog;
using Syriren.System.Utilities;
using Microsoft.Xna.Framework;
using CalteRia.Context;
using CalteRia.Scene;

namespace CalteRia.System.Networking
{
	public class PacketManager
	{
		/// <summary>
		/// With the order used in Init, PacketKeepAlive is type 0, PacketKickPlayer is type 12 and
		/// PacketRefreshGameInfo is type 16.
		/// </summary>
		private List<PacketBase> _packetReadWriters = new List<PacketBase>();
		public List<PacketBase> PacketReadWriters => _packetReadWriters;

		/// <summary>
		/// Holds the two shared buffers plus any per-user buffers added by GetUserSpecificPacket.
		/// </summary>
		private List<PacketData> _packets = new List<PacketData>();
		public List<PacketData> Packets => _packets;

		/// <summary>
		/// Per-user buffers are created on first use and dropped by ResetAllPackets.
		/// </summary>
		private Dictionary<NetworkUserInfo, PacketData> _userSpecificReliablePacket =
			new Dictionary<NetworkUserInfo, PacketData>();

		private Dictionary<NetworkUserInfo, PacketData> _userSpecificRegularPacket =
			new Dictionary<NetworkUserInfo, PacketData>();

		/// <summary>
		/// Read expects this value in the last four bytes of a received buffer.
		/// </summary>
		public const uint DEADBEEF = 0xdeadbeef;
		private static Logger log = LogManager.GetCurrentClassLogger();
		private const int MAX_RELIABLE_QUEUE = 200;
		private PacketData _reliablePacket;
		private PacketData _regularPacket;
		
		/// <summary>
		/// Creates the shared buffers, which have no user, and registers the built-in handlers.
		/// </summary>
		public void Init()
		{
			_regularPacket = new PacketData(false, null);
			_reliablePacket = new PacketData(true, null);

			_packets.Add(_regularPacket);
			_packets.Add(_reliablePacket);
			// packets
			_packetReadWriters.Add(new PacketKeepAlive());
			_packetReadWriters.Add(new PacketPing());
			_packetReadWriters.Add(new PacketPlayerReady());
			_packetReadWriters.Add(new PacketPrepareJoinGame());
			_packetReadWriters.Add(new PacketRequestSyncGame());
			_packetReadWriters.Add(new PacketSyncGame());
			_packetReadWriters.Add(new PacketGameObject());
			_packetReadWriters.Add(new PacketObjectSpawned());
			_packetReadWriters.Add(new PacketMessage());
			_packetReadWriters.Add(new PacketSavegame());
			_packetReadWriters.Add(new PacketPlayerInfo());
			_packetReadWriters.Add(new PacketSyncNetworkIDs());
			_packetReadWriters.Add(new PacketKickPlayer());
			_packetReadWriters.Add(new PacketVoiceChat());
			_packetReadWriters.Add(new PacketContextMessage());
			_packetReadWriters.Add(new PacketRequestGuestJoin());
			_packetReadWriters.Add(new PacketRefreshGameInfo());

			// The count check means that adding a built-in handler also requires raising this
			// number.
			Assert.Throw(_packetReadWriters.Count == 17, "Not all packet read writers are initialized.");
		}

		/// <summary>
		/// After every buffer is reset, the per-user ones are taken out of Packets and forgotten.
		/// The next user-targeted write therefore creates a fresh buffer, while the two shared
		/// buffers stay registered.
		/// </summary>
		public void ResetAllPackets()
		{
			foreach (var packet in _packets)
			{
				packet.Reset();
			}

			foreach (PacketData pd in _userSpecificRegularPacket.Values)
			{
				_packets.Remove(pd);
			}

			_userSpecificRegularPacket.Clear();

			foreach (PacketData pd in _userSpecificReliablePacket.Values)
			{
				_packets.Remove(pd);
			}

			_userSpecificReliablePacket.Clear();
		}

		public void Tick(float deltaTime)
		{
			foreach (PacketBase readWriter in _packetReadWriters)
			{
				readWriter.Tick(deltaTime);
			}

			UpdateDebugPackets(deltaTime);
		}

		private void UpdateDebugPackets(float deltaTime)
		{
		}
		
		/// <summary>
		/// Game packets are appended after the 17 built-ins, so the first one gets type 17.
		/// </summary>
		public void AddGamePackets(PacketBase[] i_packets)
		{
			foreach (PacketBase packet in i_packets)
			{
				_packetReadWriters.Add(packet);
			}
		}

		/// <summary>
		/// Receive expects i_end to be the absolute stream position where the received data stops.
		/// </summary>
		public void Receive(BinaryReader binaryReader, int i_end)
		{
			Assert.Throw(binaryReader is SyrirenBinaryReader, "Reader is not SyrirenBinaryWriter");
			if (SyrirenBinaryReadWrite.LogMode)
			{
				StringBuilder sb = new StringBuilder();
				for (int i = 0; i < binaryReader.BaseStream.Length; i++)
				{
					sb.Append(binaryReader.BaseStream.ReadByte().ToString("X2") + " ");
				}
				SyrirenBinaryReadWrite.Log.Debug(string.Format("[READ] Receive: {0}", sb));
				// The stream is rewound after the hex dump because Read parses from the current
				// position.
				binaryReader.BaseStream.Seek(0, SeekOrigin.Begin);
			}

			Read(binaryReader, i_end);
		}

		/// <summary>
		/// A packet is silently dropped when its handler's CanSend is false or there is no
		/// connection. A non-null user routes it to that user's own buffer instead of the shared
		/// one.
		/// </summary>
		public void Write(byte packetType, object data, bool reliable, NetworkUserInfo user = null)
		{
			Assert.Throw(packetType >= 0 && packetType < _packetReadWriters.Count, "Invalid packet type");

			PacketBase writer = _packetReadWriters[packetType];
			
			if (writer.CanSend && NetworkManagerBase.Singleton.IsConnected)
			{
				PacketData pd = null;
				if (user != null)
				{
					pd = GetUserSpecificPacket(reliable, user);
				}
				else
				{
					pd = reliable ? _reliablePacket : _regularPacket;
				}

				BinaryWriter stream = pd.Writer;
				Assert.Throw(stream is SyrirenBinaryWriter, "Writer is not SyrirenBinaryWriter");

				// Holding the buffer's lock keeps this write from interleaving with a Reset or
				// another write to the same buffer.
				lock (pd.InUseMutex)
				{
					var startPos = stream.BaseStream.Position;
					// Nothing is written or submitted unless the handler's BeginWrite accepts.
					if (writer.BeginWrite())
					{
						stream.Write(packetType);
						writer.Write(stream, data);
						writer.WritePacketSize(stream);
						writer.EndWrite();
						if (SyrirenBinaryReadWrite.LogMode)
						{
							SyrirenBinaryReadWrite.Log.Debug(string.Format("[WRITE] Submitting {0} ({1})", packetType, (PacketType)packetType));
						}
						pd.SubmitPacket();
					}
				}
			}
		}

		/// <summary>
		/// Looks up the buffer for this user and reliability, creating it if absent. New buffers
		/// are also added to Packets, so they are included in sends and in ResetAllPackets.
		/// </summary>
		private PacketData GetUserSpecificPacket(bool reliable, NetworkUserInfo user)
		{
			PacketData pd;
			var packetDict = reliable ? _userSpecificReliablePacket : _userSpecificRegularPacket;
			if (packetDict.ContainsKey(user))
			{
				pd = packetDict[user];
			}
			else
			{
				pd = new PacketData(reliable, user);
				packetDict.Add(user, pd);
				_packets.Add(pd);
			}

			return pd;
		}

		/// <summary>
		/// endPos is an absolute position, and every loop pass handles exactly one packet.
		/// </summary>
		private void Read(BinaryReader binaryReader, int endPos)
		{
			Assert.Throw(binaryReader is SyrirenBinaryReader, "Reader is not SyrirenBinaryReader");
			if (binaryReader.BaseStream.Position >= endPos)
			{
				return;
			}
			
			if (SyrirenBinaryReadWrite.LogMode)
			{
				SyrirenBinaryReadWrite.Log.Debug(string.Format("[READ] Receiving packet(s) size={0}", endPos));
			}
			while (binaryReader.BaseStream.Position < endPos)
			{
				byte type = binaryReader.ReadByte();
				if (SyrirenBinaryReadWrite.LogMode)
				{
					SyrirenBinaryReadWrite.Log.Debug($" Reading packet type={type} @ {binaryReader.BaseStream.Position}");
				}

				//Make sure the packet is okay, the next thing to read is the end packet hash (the size)
				// this avoids the packet reader reading past the end of our packet buffer.
				long pos = binaryReader.BaseStream.Position;
				int SIZE_OF_UINT = 4;
				// The check reads the last four bytes of the whole buffer, not of the current
				// packet, and repeats on each pass. For example, with endPos 40 it reads bytes 36
				// to 39 and then seeks back to just after the type byte.
				binaryReader.BaseStream.Seek((endPos - SIZE_OF_UINT), SeekOrigin.Begin);
				uint packetHashing = binaryReader.ReadUInt32();
				binaryReader.BaseStream.Seek((endPos - SIZE_OF_UINT), SeekOrigin.Begin);
				// On a mismatch the rest of the buffer is abandoned.
				if (packetHashing != DEADBEEF)
				{
					log.Error("Packet of type '{0}' has been truncated, magic number is {1}, packet will not be processed.", (PacketType) type, packetHashing.ToString("X8"));
					return;
				}
				binaryReader.BaseStream.Seek(pos, SeekOrigin.Begin);
				// An unknown type aborts the rest of the buffer, because the packet boundaries
				// after it cannot be found.
				if (type >= _packetReadWriters.Count)
				{
					//We have gotten a packet that has an invalid type.
					//we can't recover really..
					return;
				}
				PacketBase packetRW = _packetReadWriters[type];

				// Each stage runs only if the one before it succeeded: BeginRead, then Read, then
				// the end-of-packet check. A failure at any stage falls through to Skip, and
				// EndRead runs in every case.
				if (!packetRW.BeginRead(binaryReader))
				{
					packetRW.Skip(binaryReader);
				}
				else if (!packetRW.Read(binaryReader))
				{
					packetRW.Skip(binaryReader);
				}
				else if (!packetRW.IsAtEndOfPacket(binaryReader))
				{
					packetRW.Skip(binaryReader);
				}
				packetRW.EndRead();
				//read end of packet.
				binaryReader.ReadUInt32();
			}
		}

		/// <summary>
		/// Draws one debug row per handler, starting at (10, 10) and stepping down 24 units per
		/// row.
		/// </summary>
		public void RenderDebug()
		{
			Vector2 vPos = new Vector2(10, 10);
			foreach (PacketBase packetRW in _packetReadWriters)
			{
				packetRW.RenderDebug(vPos);
				vPos.Y += 24;
			}
		}

		public void KickPlayer(byte playerID)
		{
		}
	}
}
