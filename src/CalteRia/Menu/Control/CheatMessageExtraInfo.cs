/*
 * Carries a cheat request as two 32-bit integers, an ID and a value, in a network message's extra
 * info.
 */
using CalteRia.Messaging;
using System;
using System.IO;

namespace CalteRia.Menu.Control
{
    public class CheatMessageExtraInfo : NetworkMessageExtraInfo
    {
        public int ID;
        public int Value;

        /// <summary>
        /// Leaves both fields at zero until ReadPacket fills them.
        /// </summary>
        public CheatMessageExtraInfo()
        {

        }
        public CheatMessageExtraInfo(int id, int value)
        {
            this.ID = id;
            this.Value = value;
        }

        public override byte ExtraInfoType => (byte)NetworkMessageExtraInfoType.Cheat;

        /// <summary>
        /// Writes 8 bytes, ID first and then Value. ReadPacket must read them in this same order.
        /// </summary>
        public override void WritePacket(BinaryWriter packetWriter)
        {
            packetWriter.Write(this.ID);
            packetWriter.Write(this.Value);
        }

        public override void ReadPacket(BinaryReader packetReader)
        {
            this.ID = packetReader.ReadInt32();
            this.Value = packetReader.ReadInt32();
        }
    }
}
