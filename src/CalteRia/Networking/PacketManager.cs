/*
 * Routes packets in both directions. On send, Write selects a reader-writer by its type byte,
 * encodes through it into a shared or per-user PacketData, and submits the result. On receive,
 * Read walks a buffer one packet at a time and hands each packet to the same reader-writer. The
 * type byte is the index into _packetReadWriters on both sides, so registration order fixes every
 * id on the wire. For that reason Init must run exactly once, before AddGamePackets. Packets lists
 * every buffer: the shared reliable and regular pair, plus per-user buffers created on demand.
 */
using CalteRia.Context;
using CalteRia.Helper;
using CalteRia.Localisation;
using CalteRia.Messaging;
using CalteRia.Player;
using CalteRia.Scene;
using CalteRia.Utilities;
using Steamworks;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using NLog;

namespace CalteRia.Networking;

public class PacketManager
{
  private List<PacketBase> _packetReadWriters = new List<PacketBase>();
  private List<PacketData> _packets = new List<PacketData>();

  private PacketData _reliablePacket;
  private PacketData _regularPacket;
  
  private const int MAX_RELIABLE_QUEUE = 200;
  
  /// <summary>
  /// Read expects this value in the four bytes just before endPos; any other value stops processing
  /// of the whole buffer as truncated.
  /// </summary>
  public const uint DEADBEEF = 0xDEADBEEF;

  private static NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

  /// <summary>
  /// Keyed by user, with one buffer per user for each reliability. GetUserSpecificPacket fills
  /// these maps lazily and ResetAllPackets empties them.
  /// </summary>
  private Dictionary<NetworkUserInfo, PacketData> _userSpecificReliablePacket = new Dictionary<NetworkUserInfo, PacketData>();
  private Dictionary<NetworkUserInfo, PacketData> _userSpecificRegularPacket = new Dictionary<NetworkUserInfo, PacketData>();

  public List<PacketBase> PacketReadWriters => _packetReadWriters;
  public List<PacketData> Packets => _packets;

  /// <summary>
  /// Registers the 20 engine packets, whose ids are 0 to 19 in the order below. A second call, or
  /// game packets added beforehand, would change the count and fail the assert.
  /// </summary>
  public void Init()
  {
    _regularPacket = new PacketData(false, null);
    _reliablePacket = new PacketData(true, null);
    _packets.Add(_regularPacket);
    _packets.Add(_reliablePacket);
    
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
    _packetReadWriters.Add(new PacketSwitchToStage());
    _packetReadWriters.Add(new PacketFailSafeSpawnerDisabled());
    _packetReadWriters.Add(new PacketGameObjectAuthorityHandoff());
    
    // NOTE: If this assert fails, you've added a new packet class and need to up this
    Assert.Throw(_packetReadWriters.Count == 20, "Not all packet read writers are initialized.");
  }

  public void ResetAllPackets()
  {
    // Every buffer is reset first, then the per-user buffers are removed, so only the shared pair
    // stays in _packets.
    foreach (var packet in _packets)
    {
      packet.Reset();
    }

    foreach(var packet in _userSpecificRegularPacket.Values)
    {
      _packets.Remove(packet);
    }
    _userSpecificRegularPacket.Clear();

    foreach(var packet in _userSpecificReliablePacket.Values)
    {
      _packets.Remove(packet);
    }
    _userSpecificReliablePacket.Clear();
  }

  public void Tick(float deltaTime)
  {
    foreach (var packetReadWriter in _packetReadWriters)
    {
      packetReadWriter.Tick(deltaTime);
    }
    
    UpdateDebugPackets(deltaTime);
  }

  private void UpdateDebugPackets(float deltaTime)
  {

  }

  /// <summary>
  /// Game packets are numbered after the engine's 20 in array order; for example, the first element
  /// becomes type 20.
  /// </summary>
  public void AddGamePackets(PacketBase[] i_packets)
  {
    foreach (var packet in i_packets)
    {
      _packetReadWriters.Add(packet);
    }
  }

  public void Receive(BinaryReader binaryReader, int i_end)
  {
    Assert.Throw(binaryReader is SyrirenBinaryReader, "Reader is not SyrirenBinaryWriter");
    // The dump runs from the current position to Length and then seeks to 0, so in log mode Read
    // starts at the start of the stream.
    if (SyrirenBinaryReadWrite.LogMode)
    {
      StringBuilder s = new StringBuilder();
      for (int i = 0; i < binaryReader.BaseStream.Length; i++)
      {
        s.Append(binaryReader.BaseStream.ReadByte().ToString("X2") + " ");
      }
      SyrirenBinaryReadWrite.Log.Debug($"[READ] Receive: {s}");
      binaryReader.BaseStream.Seek(0, SeekOrigin.Begin);
    }
    Read(binaryReader, i_end);
  }

  /// <summary>The packet ids of the engine, under their names.</summary>
  public enum SYRIREN_PACKET
  {
    READY_UP = PacketType.PlayerReady,
    SEND_SAVE = PacketType.Savegame,
    SEND_PLAYER_SETTINGS = PacketType.PlayerInfo,
    /// <summary>
    /// This shares its value with SEND_PLAYER_SETTINGS, so both names select the same packet.
    /// </summary>
    PLAYER_INFO = PacketType.PlayerInfo,
    PLAYER_ID_SYNC = PacketType.SynchPlayerManager,
    REQUEST_SAVE = PacketType.Message,
    REQUEST_GUEST_JOIN = PacketType.RequestGuestJoin,
  }

  public void Write(PacketType packetType, object data, bool reliable, NetworkUserInfo user = null)
  {
    Write((byte)packetType, data, reliable, user);
  }

  public void Write(int packetType, object data, bool reliable, NetworkUserInfo user = null)
  {
    // The cast keeps only the low byte, so 256 would select type 0.
    Write((byte)packetType, data, reliable, user);
  }

  public void Write(byte packetType, object data, bool reliable, NetworkUserInfo user = null)
  {
    // A byte can never be negative, so only the upper bound matters here.
    Assert.Throw(packetType >= 0 && packetType < _packetReadWriters.Count, "Invalid packet type");

    var packetReadWriter = _packetReadWriters[packetType];
    // Both refusals, from the packet itself and for a lost connection, drop the data silently and
    // raise no error.
    if (!packetReadWriter.CanSend)
    {
      return;
    }

    if (!NetworkManagerBase.Singleton.IsConnected)
    {
      return;
    }
    
    PacketData packet = null;
    // With a target user, the data goes to that user's own buffer, kept apart from the shared
    // ones.
    if (user != null)
    {
      packet = GetUserSpecificPacket(reliable, user);
    }
    else
    {
      packet = reliable ? _reliablePacket : _regularPacket;
    }

    BinaryWriter writer = packet.Writer;
    Assert.Throw(writer is SyrirenBinaryWriter, "Writer is not SyrirenBinaryWriter");

    // SubmitPacket locks the same object again; C# locks are re-entrant on one thread, so this
    // does not block.
    lock (packet.InUseMutex)
    {
      // Packet can decide for itself if it should send (ie. it has nothing to send)
      if (packetReadWriter.BeginWrite())
      {
        // The order is the type byte, then the type's own data, then whatever WritePacketSize
        // appends; Read depends on this order.
        writer.Write(packetType);
        packetReadWriter.Write(writer, data);
        packetReadWriter.WritePacketSize(writer);
        packetReadWriter.EndWrite();

        if (SyrirenBinaryReadWrite.LogMode)
        {
          SyrirenBinaryReadWrite.Log.Debug($"[WRITE] Submitting {packetType} ({(PacketType)packetType})");
        }

        // Submit this packet
        packet.SubmitPacket();
      }
    }
  }

  /// <summary>
  /// A new buffer is also added to _packets, so it is reset along with the shared ones until
  /// ResetAllPackets removes it.
  /// </summary>
  private PacketData GetUserSpecificPacket(bool reliable, NetworkUserInfo user)
  {
    PacketData packet;
    var userSpecificPacketDict = reliable ? _userSpecificReliablePacket : _userSpecificRegularPacket;
    if (userSpecificPacketDict.ContainsKey(user))
    {
      packet = userSpecificPacketDict[user];
    }
    else
    {
      packet = new PacketData(reliable, user);
      userSpecificPacketDict.Add(user, packet);
      _packets.Add(packet);
    }

    return packet;
  }

  /// <summary>
  /// Reads packets until the position reaches endPos; a bad trailer or an unknown type abandons the
  /// rest of the buffer.
  /// </summary>
  private void Read(BinaryReader binaryReader, int endPos)
  {
    Assert.Throw(binaryReader is SyrirenBinaryReader, "Reader is not SyrirenBinaryReader");

    //Packet stream end exceeded
    if (binaryReader.BaseStream.Position >= endPos)
    {
      return;
    }

    if (SyrirenBinaryReadWrite.LogMode)
    {
      SyrirenBinaryReadWrite.Log.Debug($"[READ] Receiving packet(s) size={endPos}");
    }

    while (binaryReader.BaseStream.Position < endPos)
    {
      byte packetType = binaryReader.ReadByte();

      if (SyrirenBinaryReadWrite.LogMode)
      {
        SyrirenBinaryReadWrite.Log.Debug($" Reading packet type={packetType} @ {binaryReader.BaseStream.Position}");
      }

      // Check that the packet has all expected data by seeking to the end minus the size of the magic number
      // If found, continue reading, otherwise abort reading
      long PositionAtStart = binaryReader.BaseStream.Position;
      const int MAGIC_NUMBER_SIZE = sizeof(uint);
      // The trailer is always read at endPos minus 4. The reader then seeks back to just after the
      // type byte.
      binaryReader.BaseStream.Seek(endPos - MAGIC_NUMBER_SIZE, SeekOrigin.Begin);
      uint magicNumberRead = binaryReader.ReadUInt32();
      binaryReader.BaseStream.Seek(endPos - MAGIC_NUMBER_SIZE, SeekOrigin.Begin);

      if (magicNumberRead != DEADBEEF)
      {
        log.Error("Packet of type '{0}' has been truncated, magic number is {1}, packet will not be processed.", (PacketType)packetType, magicNumberRead.ToString("X8"));
        return;
      }

      binaryReader.BaseStream.Seek(PositionAtStart, SeekOrigin.Begin);

      // No reader-writer exists for an unknown type to skip it by, so reading stops here.
      if (packetType >= _packetReadWriters.Count)
      {
        return;
      }

      var packetReadWriter = _packetReadWriters[packetType];

      // If BeginRead, Read, or the end-of-packet check fails, Skip is used to move past the
      // packet. EndRead runs in every case.
      if (!packetReadWriter.BeginRead(binaryReader))
      {
        packetReadWriter.Skip(binaryReader);
      }
      else if (!packetReadWriter.Read(binaryReader))
      {
        packetReadWriter.Skip(binaryReader);
      }
      else if (!packetReadWriter.IsAtEndOfPacket(binaryReader))
      {
        packetReadWriter.Skip(binaryReader);
      }
      packetReadWriter.EndRead();

      // Takes four bytes after each packet so that the next loop pass begins at a type byte.
      binaryReader.ReadUInt32();
    }
  }

  public void RenderDebug()
  {
    Vector2 position = new Vector2(10, 10);

    foreach (var packetReadWriter in _packetReadWriters)
    {
      packetReadWriter.RenderDebug(position);
      position.Y += 24;
    }
  }

  /// <summary>A local player kicked by the host leaves the game, as a kick from the lobby makes it leave.</summary>
  public void KickPlayer(byte playerID)
  {
    // An unknown id and a remote player's id both return here, so a kick affects only the machine
    // of the kicked player.
    if (PlayerManager.Singleton.GetPlayerByID(playerID)?.IsLocalPlayer != true)
      return;
    ContextManager.Singleton.Popup.Show(Popup.PopupPriority.Regular, LocManager.Singleton.GetString("mnuNetworkKickedFromGame"), Popup.PopupType.Warning, Popup.PopupInputType.Ok, PlayerManager.Singleton.LocalHostPlayer?.Controller);
    NetworkManagerBase.Singleton.Disconnect();
  }
}
