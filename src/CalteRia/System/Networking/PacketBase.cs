using CalteRia.Utilities;
using NLog;
using CalteRia.Menu;
using System;
using System.IO;

namespace CalteRia.Networking
{
	// Base class to implement a packet
	public abstract class PacketBase
	{
		// ==============================
		protected static NLog.Logger _log = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// On the wire, each packet is a 16-bit size followed by its data. The size counts from
		/// _dataStartPos, so it includes the 2-byte size field itself.
		/// </summary>
		private int _dataStartPos		= 0;
		protected int _dataEndPos		= 0;
		private float _delayNextRequest	= 0.0f;
		private bool _isInUse			= false;

		public bool InUse
		{
			get
			{
				return _isInUse;
			}
		}

		// Override this if you need the message to be sent in a channel
		public virtual bool IsChannelSensitive
		{
			get
			{
				return false;
			}
		}

		// Override this to slow down the sending of this packet
		protected virtual float DelayNextRequestTime
		{
			get
			{
				return 0.0f;
			}
		}

		public bool CanSend
		{
			get
			{
				return _delayNextRequest <= 0.0f;
			}
		}

		public virtual string DebugDisplayName
		{
			get
			{
				return GetType().Name.Replace("Packet", "");
			}
		}

		public virtual void Tick(float deltaTime)
		{
			if (_delayNextRequest > 0.0f)
			{
				_delayNextRequest -= deltaTime;
			}
		}

		/// <summary>
		/// Only valid after BeginRead has set _dataEndPos for the current packet.
		/// </summary>
		public bool IsAtEndOfPacket(BinaryReader packetReader)
		{
			// Confirm that our current position in the packet is not past the end of the packet
			Assert.Throw(packetReader.BaseStream.Position <= _dataEndPos, "Invalid stream position: " + packetReader.BaseStream.Position + " dataEndPos: " + _dataEndPos);

			// Return True if our current position == the end of the packet
			return packetReader.BaseStream.Position == _dataEndPos;
		}

		/// <summary>
		/// Returns false while the packet is already in use for a read or write. EndWrite must be
		/// called to release it.
		/// </summary>
		public bool BeginWrite()
		{
			// Check if this message is in use
			if (_isInUse)
			{
				return false;
			}

			// Mark message is in use
			_isInUse = true;
			return true;
		}

		public void EndWrite()
		{
			// Mark message as no longer in use
			_isInUse = false;
		}

		public virtual void Write(BinaryWriter packetWriter, object data)
		{
			// SyrirenBinaryWriter is for debug purposes, and is not needed on non debug builds.
			Assert.Throw(packetWriter is SyrirenBinaryWriter, "packetWriter is not SyrirenBinaryWriter");

			// Check if the packet is in use
			Assert.Throw(_isInUse, "Not in use; BeginWrite must be checked first.");

			// Start delay before next request
			_delayNextRequest = DelayNextRequestTime;

			// Store the position of our data in the packet.
			// Position is also where the packet size will be written later.
			_dataStartPos = (int)packetWriter.BaseStream.Position; 

			// Write a placeholder 16-bit value for the packet size, which we will overwrite later.
			// We just want it to skip 16 bits so that our data can start at the right place
			packetWriter.Write((short)0);           
		}

		// Need to call this after all the data is written
		public void WritePacketSize(BinaryWriter packetWriter)
		{
			Assert.Throw(_isInUse, "Not in use; BeginWrite must be checked first.");

			// Record the packet ending position
			_dataEndPos				= (int)packetWriter.BaseStream.Position;

			Assert.Throw(_dataEndPos >= 0, "Invalid value for dataEndPos: " + _dataEndPos);

			// Overwrite the placeholder 16-bit value with the actual packet size
			short packetSize		= (short)(_dataEndPos - _dataStartPos);     

			//// move to the old spot in the writer
			packetWriter.BaseStream.Seek(_dataStartPos, SeekOrigin.Begin);
			packetWriter.Write(packetSize);

			// move to the end of the data
			packetWriter.BaseStream.Seek(_dataEndPos, SeekOrigin.Begin);
			packetWriter.Write(0xDEADBEEF);
		}

		// Start reading a packet, and check if it is for the current channel
		public bool BeginRead(BinaryReader packetReader)
		{
			// Check if this packet is in use
			if (_isInUse)
			{
				return false;
			}

			// Mark packet as in use
			_isInUse				= true;

			// SyrirenBinaryReader is for debug purposes, and is not needed on non debug builds.
			Assert.Throw(packetReader is SyrirenBinaryReader, "packetReader is not SyrirenBinaryReader");

			// Check that packet is in use
			Assert.Throw(_isInUse, "Not in use; BeginRead must be checked first.");

			// Record position of packet's data
			_dataStartPos			= (int)packetReader.BaseStream.Position;

			// Get packet size
			int packetSize			= packetReader.ReadInt16();

			Assert.Throw(packetSize >= 0, "Invalid value for dataSize: " + packetSize);

			// Determined position of packet's end
			_dataEndPos				= _dataStartPos + packetSize;

			Assert.Throw(_dataEndPos >= 0, "Invalid value for dataEndPos: " + _dataEndPos);

			// If this packet is on a channel that we are not currently using, then we can skip and ignore it.
			if (IsChannelSensitive && 
				!CheatManager.Singleton.IsActive(Cheats.DevControllerInput) && 
				NetworkManagerBase.Singleton.CurrentSender.Channel != NetworkManagerBase.Singleton.Channel)
			{
				_log.Debug(string.Format("Skipping packet. Sender[{0}] in different channel than ours[{1}].", 
					NetworkManagerBase.Singleton.CurrentSender.Channel,
					NetworkManagerBase.Singleton.Channel));
				return false;
			}

			// If packet is on the right channel, or it's a channel agnostic packet, then we can read the packet
			return true;
		}

		public void EndRead()
		{
			// Mark packet as not in use
			_isInUse = false;
		}

		/// <summary>
		/// Seeks past the current packet using _dataEndPos from the last BeginRead. A seek error is
		/// printed and ignored, leaving the stream position where it was.
		/// </summary>
		public void Skip(BinaryReader packetReader)
		{
			try
			{
				// Jump to the end of the packet, ignoring the contents.
				packetReader.BaseStream.Seek(_dataEndPos, SeekOrigin.Begin);
			}
			catch(Exception ex)
			{	
				// Can happen when player reconnect.
				Console.WriteLine("Stacktrace:" + ex.StackTrace);
			}
		}

		// Render this packet as a debug packet
		// Could obviously output many details instead. Hours of fun.
		public virtual void RenderDebug(Microsoft.Xna.Framework.Vector2 pos)
		{
		}

		// Read a packet starting at the position of the packet's size value
		public abstract bool Read(BinaryReader packetReader);
	}
}
