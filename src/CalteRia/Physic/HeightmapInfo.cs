/*
 * Holds one heightmap cell's heights and playfield flag, and reads or writes them as binary.
 */
namespace CalteRia.Physic
{
    public class HeightmapInfo
    {
        public const short PIT_BOTTOM_HEIGHT = -768;

        public short Height { get; set; }
        public short PitDetectionHeight { get; set; }
        public short ScreenSpaceHeight { get; set; }

        public PlayfieldFlag Flag { get; set; } = PlayfieldFlag.FLOOR;

        /// <summary>
        /// Empty and Invalid are shared single instances that differ only in Flag, FLOOR versus
        /// NONE.
        /// </summary>
        public static readonly HeightmapInfo Empty = new HeightmapInfo() { Flag = PlayfieldFlag.FLOOR };

        public static readonly HeightmapInfo Invalid = new HeightmapInfo() { Flag = PlayfieldFlag.NONE };


        /// <summary>
        /// Reads an Int16 Height, then an Int16 PitDetectionHeight only when version is 3 or more
        /// (otherwise it stays 0), then an Int16 ScreenSpaceHeight and an Int32 flag.
        /// </summary>
        public static HeightmapInfo Read(System.IO.BinaryReader reader, int version)
        {
            HeightmapInfo hmInfo = new HeightmapInfo();
            hmInfo.Height = reader.ReadInt16();
            if (version >= 3)
                hmInfo.PitDetectionHeight = reader.ReadInt16();
            hmInfo.ScreenSpaceHeight = reader.ReadInt16();
            hmInfo.Flag = (PlayfieldFlag)reader.ReadInt32();
            return hmInfo;
        }
        /// <summary>
        /// Always writes all four fields, so the output follows the version 3 layout of 10 bytes.
        /// </summary>
        public void Write(System.IO.BinaryWriter writer)
        {
            writer.Write(this.Height);
            writer.Write(this.PitDetectionHeight);
            writer.Write(this.ScreenSpaceHeight);
            writer.Write((int)Flag);
        }

        public override string ToString()
        {
            // Gives screen-space height, height and flag, e.g. "12-4-FLOOR".
            return string.Format("{0}-{1}-{2}", ScreenSpaceHeight, Height, Flag.ToString());
        }
    }
}
