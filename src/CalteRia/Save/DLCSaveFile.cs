/*
 * Stores one downloadable content pack as a local save file named after the pack with a ".dlc"
 * extension, and keeps it out of cloud saving. Read takes the base header, then hands every
 * remaining byte to BinaryContentManager to rebuild the pack. Write emits the base data followed
 * by the pack, serialised through DLCPackReadWriter.
 */
using System.IO;
using CalteRia.BinaryContent;
using CalteRia.DLC;
using CalteRia.Networking;

namespace CalteRia.Save
{
	public class DLCSaveFile : SaveBase
	{
		public DLCSaveFile(string packName, string webPath)
		{
			this.dlcName = packName;
			this.dlcWebPath = webPath;
		}

		public override string Filename
		{
			get
			{
				return this.dlcName + ".dlc";
			}
		}

		public override bool CloudSave
		{
			get
			{
				return false;
			}
		}

		public override bool Read(BinaryReader reader, int version)
		{
			base.Read(reader, version);
			// Any pack loaded earlier is passed to RemoveDLCPack before the new one replaces the
			// field.
			if (this.dlc != null)
			{
				SyrirenContentManager.RemoveDLCPack(this.dlc);
			}
			// Takes everything from the current position to the end of the stream, so the pack
			// must be the last thing in the file.
			byte[] array = reader.ReadBytes((int)(reader.BaseStream.Length - reader.BaseStream.Position));
			MemoryStream stream = new MemoryStream(array);
			this.dlc = (DLCPack)BinaryContentManager.Singleton.Load(stream);
			return true;
		}

		public override void Write(BinaryWriter i_writer)
		{
			base.Write(i_writer);
			BinaryContentManager.Singleton.Save(i_writer, this.dlc, typeof(DLCPackReadWriter));
		}

		public override void DoneLoading()
		{
			base.DoneLoading();
		}

		private const string UPDATE_NAME = "Update.nfo";

		private const string DLC_FILENAME = "Steam.zpbn";

		private DLCPack dlc;

		private string dlcName = "";

		private string dlcWebPath = "";
	}
}
