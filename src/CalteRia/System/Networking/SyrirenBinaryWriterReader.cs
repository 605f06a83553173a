/*
 * Wraps BinaryWriter and BinaryReader so that, while the static LogMode is on, every overridden
 * call first logs its kind and the stream position and length, then does the normal base work.
 * Positions are logged before the base call, so each log line marks where a value starts.
 * Comparing the writer and reader logs for one packet shows where reading and writing drift apart.
 * PacketBase asserts that its streams are these types. With LogMode off the overrides only forward
 * to the base, and the bytes are the same either way.
 */
using System.IO;

namespace CalteRia.Networking
{
	/// <summary>
	/// LogMode turns on per-call tracing in SyrirenBinaryWriter and SyrirenBinaryReader. It is static,
	/// so it applies to every stream at once.
	/// </summary>
	public class SyrirenBinaryReadWrite
	{
		/// <summary>
		/// Defaults to off and is checked on every call rather than at construction.
		/// </summary>
		public static bool LogMode = false;
		public static NLog.Logger Log = NLog.LogManager.GetCurrentClassLogger();
	}

	// Wrapper for BinaryWriter for better debugging.
	// If another class uses BinaryWriter other than PacketBase, 
	// you need to check that this writer works and keep it consistent.
	public class SyrirenBinaryWriter : BinaryWriter
	{
		/// <summary>
		/// Takes the stream as it is. Logging reads BaseStream.Position and Length, so a stream
		/// used with LogMode on must support both, or the log call throws.
		/// </summary>
		public SyrirenBinaryWriter(Stream output)
			: base(output)
		{
		}

		/// <summary>
		/// With LogMode on, a null value throws in the log call itself, before base.Write. The base
		/// writes a 7-bit encoded length prefix and then the encoded characters.
		/// </summary>
		public override void Write(string value)
		{
			if (SyrirenBinaryReadWrite.LogMode)
			{
				SyrirenBinaryReadWrite.Log.Debug(string.Format("[WRITER] Write {0} \"{1}\" @ {2} (Length={3})",
					value.GetTypeCode(), value, BaseStream.Position, BaseStream.Length));
			}

			base.Write(value);
		}

		/// <summary>
		/// GetTypeCode logs the CLR type name, here Single; the base writes 4 bytes.
		/// </summary>
		public override void Write(float value)
		{
			if (SyrirenBinaryReadWrite.LogMode)
			{
				SyrirenBinaryReadWrite.Log.Debug(string.Format("[WRITER] Write {0} {1} @ {2} (Length={3})",
					value.GetTypeCode(), value, BaseStream.Position, BaseStream.Length));
			}

			base.Write(value);
		}

		/// <summary>
		/// Writes 8 bytes, logged as UInt64.
		/// </summary>
		public override void Write(ulong value)
		{
			if (SyrirenBinaryReadWrite.LogMode)
			{
				SyrirenBinaryReadWrite.Log.Debug(string.Format("[WRITER] Write {0} {1} @ {2} (Length={3})",
					value.GetTypeCode(), value, BaseStream.Position, BaseStream.Length));
			}

			base.Write(value);
		}

		/// <summary>
		/// Writes 8 bytes, logged as Int64.
		/// </summary>
		public override void Write(long value)
		{
			if (SyrirenBinaryReadWrite.LogMode)
			{
				SyrirenBinaryReadWrite.Log.Debug(string.Format("[WRITER] Write {0} {1} @ {2} (Length={3})",
					value.GetTypeCode(), value, BaseStream.Position, BaseStream.Length));
			}

			base.Write(value);
		}

		/// <summary>
		/// Writes 4 bytes, logged as UInt32.
		/// </summary>
		public override void Write(uint value)
		{
			if (SyrirenBinaryReadWrite.LogMode)
			{
				SyrirenBinaryReadWrite.Log.Debug(string.Format("[WRITER] Write {0} {1} @ {2} (Length={3})",
					value.GetTypeCode(), value, BaseStream.Position, BaseStream.Length));
			}

			base.Write(value);
		}

		/// <summary>
		/// Writes 4 bytes, logged as Int32.
		/// </summary>
		public override void Write(int value)
		{
			if (SyrirenBinaryReadWrite.LogMode)
			{
				SyrirenBinaryReadWrite.Log.Debug(string.Format("[WRITER] Write {0} {1} @ {2} (Length={3})",
					value.GetTypeCode(), value, BaseStream.Position, BaseStream.Length));
			}

			base.Write(value);
		}

		/// <summary>
		/// Writes 2 bytes, logged as UInt16.
		/// </summary>
		public override void Write(ushort value)
		{
			if (SyrirenBinaryReadWrite.LogMode)
			{
				SyrirenBinaryReadWrite.Log.Debug(string.Format("[WRITER] Write {0} {1} @ {2} (Length={3})",
					value.GetTypeCode(), value, BaseStream.Position, BaseStream.Length));
			}

			base.Write(value);
		}

		/// <summary>
		/// Writes 2 bytes, logged as Int16. PacketBase writes its size placeholder and the final
		/// size through this overload.
		/// </summary>
		public override void Write(short value)
		{
			if (SyrirenBinaryReadWrite.LogMode)
			{
				SyrirenBinaryReadWrite.Log.Debug(string.Format("[WRITER] Write {0} {1} @ {2} (Length={3})",
					value.GetTypeCode(), value, BaseStream.Position, BaseStream.Length));
			}

			base.Write(value);
		}

		/// <summary>
		/// The buffer formats as its type name, not its contents, so the log shows only where the
		/// bytes go and how many.
		/// </summary>
		public override void Write(byte[] buffer, int index, int count)
		{
			if (SyrirenBinaryReadWrite.LogMode)
			{
				SyrirenBinaryReadWrite.Log.Debug(string.Format("[WRITER] Write ByteArray @ {0} buffer={1} index={2} count={3} (Length={4})", 
					BaseStream.Position, buffer, index, count, BaseStream.Length));
			}

			base.Write(buffer, index, count);
		}

		/// <summary>
		/// Writes 8 bytes, logged as Double.
		/// </summary>
		public override void Write(double value)
		{
			if (SyrirenBinaryReadWrite.LogMode)
			{
				SyrirenBinaryReadWrite.Log.Debug(string.Format("[WRITER] Write {0} {1} @ {2} (Length={3})",
					value.GetTypeCode(), value, BaseStream.Position, BaseStream.Length));
			}

			base.Write(value);
		}

		/// <summary>
		/// Logged as Char; the number of bytes written depends on the writer's encoding.
		/// </summary>
		public override void Write(char ch)
		{
			if (SyrirenBinaryReadWrite.LogMode)
			{
				SyrirenBinaryReadWrite.Log.Debug(string.Format("[WRITER] Write {0} {1} @ {2} (Length={3})",
					ch.GetTypeCode(), ch, BaseStream.Position, BaseStream.Length));
			}

			base.Write(ch);
		}

		/// <summary>
		/// Writes the whole array. As with the ranged overload, the log gives the array's type name
		/// rather than its bytes.
		/// </summary>
		public override void Write(byte[] buffer)
		{
			if (SyrirenBinaryReadWrite.LogMode)
			{
				SyrirenBinaryReadWrite.Log.Debug(string.Format("[WRITER] Write byte[] @ {0} {1} (Length={2})", 
					BaseStream.Position, buffer, BaseStream.Length));
			}

			base.Write(buffer);
		}

		/// <summary>
		/// Writes 1 byte, logged as SByte.
		/// </summary>
		public override void Write(sbyte value)
		{
			if (SyrirenBinaryReadWrite.LogMode)
			{
				SyrirenBinaryReadWrite.Log.Debug(string.Format("[WRITER] Write {0} {1} @ {2} (Length={3})",
					value.GetTypeCode(), value, BaseStream.Position, BaseStream.Length));
			}

			base.Write(value);
		}

		/// <summary>
		/// Writes 1 byte, logged as Byte.
		/// </summary>
		public override void Write(byte value)
		{
			if (SyrirenBinaryReadWrite.LogMode)
			{
				SyrirenBinaryReadWrite.Log.Debug(string.Format("[WRITER] Write {0} {1} @ {2} (Length={3})",
					value.GetTypeCode(), value, BaseStream.Position, BaseStream.Length));
			}

			base.Write(value);
		}

		/// <summary>
		/// Writes 1 byte, logged as Boolean.
		/// </summary>
		public override void Write(bool value)
		{
			if (SyrirenBinaryReadWrite.LogMode)
			{
				SyrirenBinaryReadWrite.Log.Debug(string.Format("[WRITER] Write {0} {1} @ {2} (Length={3})",
					value.GetTypeCode(), value, BaseStream.Position, BaseStream.Length));
			}

			base.Write(value);
		}

		/// <summary>
		/// Writes 16 bytes, logged as Decimal.
		/// </summary>
		public override void Write(decimal value)
		{
			if (SyrirenBinaryReadWrite.LogMode)
			{
				SyrirenBinaryReadWrite.Log.Debug(string.Format("[WRITER] Write {0} {1} @ {2} (Length={3})",
					value.GetTypeCode(), value, BaseStream.Position, BaseStream.Length));
			}

			base.Write(value);
		}
	}

	// Wrapper for BinaryReader for better debugging.
	// If another class uses BinaryReader other than PacketBase, 
	// you need to check that this writer works and keep it consistent.
	public class SyrirenBinaryReader : BinaryReader
	{
		/// <summary>
		/// As with the writer, logging needs a stream whose Position and Length can be read.
		/// </summary>
		public SyrirenBinaryReader(Stream input)
			: base(input)
		{
		}

		/// <summary>
		/// Logs under the same ReadBytes label as ReadBytes(int), so the two cannot be told apart
		/// in the log; index and count are not logged.
		/// </summary>
		public override int Read(byte[] buffer, int index, int count)
		{
			if (SyrirenBinaryReadWrite.LogMode)
			{
				SyrirenBinaryReadWrite.Log.Debug(string.Format("[READER] ReadBytes @ {0} (Length={1})",
					BaseStream.Position, BaseStream.Length));
			}

			// Returns how many bytes were actually read, which can be fewer than count.
			return base.Read(buffer, index, count);
		}

		public override bool ReadBoolean()
		{
			if (SyrirenBinaryReadWrite.LogMode)
			{
				SyrirenBinaryReadWrite.Log.Debug(string.Format("[READER] ReadBoolean @ {0} (Length={1})",
					BaseStream.Position, BaseStream.Length));
			}

			return base.ReadBoolean();
		}

		public override byte ReadByte()
		{
			if (SyrirenBinaryReadWrite.LogMode)
			{
				SyrirenBinaryReadWrite.Log.Debug(string.Format("[READER] ReadByte @ {0} (Length={1})",
					BaseStream.Position, BaseStream.Length));
			}

			return base.ReadByte();
		}

		/// <summary>
		/// The requested count is not part of the log line.
		/// </summary>
		public override byte[] ReadBytes(int count)
		{
			if (SyrirenBinaryReadWrite.LogMode)
			{
				SyrirenBinaryReadWrite.Log.Debug(string.Format("[READER] ReadBytes @ {0} (Length={1})",
					BaseStream.Position, BaseStream.Length));
			}

			return base.ReadBytes(count);
		}

		/// <summary>
		/// Decodes one character with the reader's encoding, which may consume more than one byte.
		/// </summary>
		public override char ReadChar()
		{
			if (SyrirenBinaryReadWrite.LogMode)
			{
				SyrirenBinaryReadWrite.Log.Debug(string.Format("[READER] ReadChar @ {0} (Length={1})",
					BaseStream.Position, BaseStream.Length));
			}

			return base.ReadChar();
		}

		public override decimal ReadDecimal()
		{
			if (SyrirenBinaryReadWrite.LogMode)
			{
				SyrirenBinaryReadWrite.Log.Debug(string.Format("[READER] ReadDecimal @ {0} (Length={1})",
					BaseStream.Position, BaseStream.Length));
			}

			return base.ReadDecimal();
		}

		public override double ReadDouble()
		{
			if (SyrirenBinaryReadWrite.LogMode)
			{
				SyrirenBinaryReadWrite.Log.Debug(string.Format("[READER] ReadDouble @ {0} (Length={1})",
					BaseStream.Position, BaseStream.Length));
			}

			return base.ReadDouble();
		}

		/// <summary>
		/// PacketBase.BeginRead reads the packet size through this overload, so with LogMode on
		/// each packet header shows up as a ReadInt16 line.
		/// </summary>
		public override short ReadInt16()
		{
			if (SyrirenBinaryReadWrite.LogMode)
			{
				SyrirenBinaryReadWrite.Log.Debug(string.Format("[READER] ReadInt16 @ {0} (Length={1})", 
					BaseStream.Position, BaseStream.Length));
			}

			return base.ReadInt16();
		}

		public override int ReadInt32()
		{
			if (SyrirenBinaryReadWrite.LogMode)
			{
				SyrirenBinaryReadWrite.Log.Debug(string.Format("[READER] ReadInt32 @ {0} (Length={1})",
					BaseStream.Position, BaseStream.Length));
			}

			return base.ReadInt32();
		}

		public override long ReadInt64()
		{
			if (SyrirenBinaryReadWrite.LogMode)
			{
				SyrirenBinaryReadWrite.Log.Debug(string.Format("[READER] ReadInt64 @ {0} (Length={1})",
					BaseStream.Position, BaseStream.Length));
			}

			return base.ReadInt64();
		}

		public override sbyte ReadSByte()
		{
			if (SyrirenBinaryReadWrite.LogMode)
			{
				SyrirenBinaryReadWrite.Log.Debug(string.Format("[READER] ReadSByte @ {0} (Length={1})",
					BaseStream.Position, BaseStream.Length));
			}

			return base.ReadSByte();
		}

		public override float ReadSingle()
		{
			if (SyrirenBinaryReadWrite.LogMode)
			{
				SyrirenBinaryReadWrite.Log.Debug(string.Format("[READER] ReadSingle @ {0} (Length={1})",
					BaseStream.Position, BaseStream.Length));
			}

			return base.ReadSingle();
		}

		/// <summary>
		/// Reads the length prefix and then that many encoded bytes, the reverse of
		/// SyrirenBinaryWriter.Write(string).
		/// </summary>
		public override string ReadString()
		{
			if (SyrirenBinaryReadWrite.LogMode)
			{
				SyrirenBinaryReadWrite.Log.Debug(string.Format("[READER] ReadString @ {0} (Length={1})",
					BaseStream.Position, BaseStream.Length));
			}

			return base.ReadString();
		}

		public override ushort ReadUInt16()
		{
			if (SyrirenBinaryReadWrite.LogMode)
			{
				SyrirenBinaryReadWrite.Log.Debug(string.Format("[READER] ReadUInt16 @ {0} (Length={1})",
					BaseStream.Position, BaseStream.Length));
			}

			return base.ReadUInt16();
		}

		public override uint ReadUInt32()
		{
			if (SyrirenBinaryReadWrite.LogMode)
			{
				SyrirenBinaryReadWrite.Log.Debug(string.Format("[READER] ReadUInt32 @ {0} (Length={1})",
					BaseStream.Position, BaseStream.Length));
			}

			return base.ReadUInt32();
		}

		/// <summary>
		/// Reader lines carry no value, since the value is not known until the base call returns;
		/// only the kind and the position are logged.
		/// </summary>
		public override ulong ReadUInt64()
		{
			if (SyrirenBinaryReadWrite.LogMode)
			{
				SyrirenBinaryReadWrite.Log.Debug(string.Format("[READER] ReadUInt64 @ {0} (Length={1})",
					BaseStream.Position, BaseStream.Length));
			}

			return base.ReadUInt64();
		}
	}
}
