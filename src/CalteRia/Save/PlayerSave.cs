/*
 * Holds one player's save on top of the stats and achievements save: the last stage played, the
 * player index, the save slot and whether the EULA was accepted. It has two encodings. The disk
 * form writes the stage as its name. The network form writes a version string, which the receiver
 * checks, and then the stage as a byte index into StageList. Read rejects a file whose stored
 * player index differs from this instance's index.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using Microsoft.Xna.Framework.Input;
using CalteRia.Data;
using CalteRia.Input;
using CalteRia.Messaging;
using CalteRia.Networking;
using CalteRia.Player;
using CalteRia.Stages;
using CalteRia.Utilities;

namespace CalteRia.Save
{
	[Serializable]
	public class PlayerSave : StatsAchievementsSave
	{
		public override bool StatsAndAchievementEnabled
		{
			get
			{
				// Stats and achievements are on only when the engine has at most one save slot.
				return EngineSettings.Singleton.SaveSlots <= 1;
			}
		}

		public override bool RequestLoad
		{
			get
			{
				return base.RequestLoad;
			}
			set
			{
				base.RequestLoad = value;
			}
		}

		public override bool SaveDisabled
		{
			get
			{
				// A save that is not local is never saved, whatever the base flags say.
				return base.SaveDisabled || !this.IsLocal;
			}
			set
			{
				base.SaveDisabled = value;
			}
		}

		public int SaveSlot { get; set; }

		public string LastStagePlayed { get; set; }

		public bool AcceptedEULA { get; set; }

		public string PlayerName { get; set; } = "KING";

		public PlayerSave(int playerIndex)
		{
			this.PlayerIndex = playerIndex;
		}

		public override void Reset()
		{
			base.Reset();
			this.PlayerName = "KING";
			this.LastStagePlayed = "";
		}

		public virtual void SetLastStagePlayed(StageData stage)
		{
			this.LastStagePlayed = stage.Name;
		}

		public void WriteStageProperties(BinaryWriter writer, bool forNetwork)
		{
			if (forNetwork)
			{
				// The network form sends the stage's list position as one byte, with 255 meaning
				// the name was not found. For example, a stage at index 3 is sent as 3, and an
				// empty or unknown name (index -1) is sent as 255.
				int stageIndexByName = StageList.Singleton.GetStageIndexByName(this.LastStagePlayed);
				if (stageIndexByName >= 0)
				{
					writer.Write((byte)stageIndexByName);
					return;
				}
				writer.Write(byte.MaxValue);
				return;
			}
			else
			{
				writer.Write(this.LastStagePlayed);
			}
		}

		public void ReadStageProperties(BinaryReader reader, bool forNetwork)
		{
			if (!forNetwork)
			{
				this.LastStagePlayed = reader.ReadString();
				return;
			}
			// Both the 255 marker and an index with no stage in the list leave LastStagePlayed
			// empty.
			byte index = reader.ReadByte();
			if (index == 255)
			{
				this.LastStagePlayed = "";
				return;
			}
			StageData stageDataByIndex = StageList.Singleton.GetStageDataByIndex((int)index);
			if (stageDataByIndex != null)
			{
				this.LastStagePlayed = stageDataByIndex.Name;
				return;
			}
			this.LastStagePlayed = "";
		}

		public override void Write(BinaryWriter writer)
		{
			base.Write(writer);
			// Disk layout after the base data: stage name string, player index byte, slot byte,
			// EULA bool. Read must consume the fields in this same order.
			this.WriteStageProperties(writer, false);
			writer.Write((byte)this.PlayerIndex);
			writer.Write((byte)this.SaveSlot);
			writer.Write(this.AcceptedEULA);
		}

		public override bool Read(BinaryReader reader, int version)
		{
			if (!base.Read(reader, version))
			{
				return false;
			}
			this.ReadStageProperties(reader, false);
			byte b = reader.ReadByte();
			// The slot byte is consumed, but SaveSlot keeps its current value.
			reader.ReadByte();
			// The EULA flag exists only in format version 7 and later, so older files leave
			// AcceptedEULA unchanged.
			if (version >= 7)
			{
				this.AcceptedEULA = reader.ReadBoolean();
			}
			// Returns false when the file belongs to another player, for example a file written by
			// player 1 being read into player 0's save.
			return (int)b == this.PlayerIndex;
		}

		public override void WritePacket(BinaryWriter writer, PlayerInfo playerInfo)
		{
			base.WritePacket(writer, playerInfo);
			if (NetworkManagerBase.Singleton.SkipVersionCheck)
			{
				// The "skipversion" marker tells the receiver to skip the version comparison.
				writer.Write("skipversion");
			}
			else
			{
				writer.Write(Assembly.GetExecutingAssembly().GetName().Version.ToString());
			}
			this.WriteStageProperties(writer, true);
		}

		public override void ReadPacket(BinaryReader reader)
		{
			base.ReadPacket(reader);
			string a = reader.ReadString();
			if (a != "skipversion")
			{
				// Any other string must match this build's assembly version exactly, and the
				// result goes to Assert.Throw. The stage is read only after this check.
				global::CalteRia.Utilities.Assert.Throw(a == Assembly.GetExecutingAssembly().GetName().Version.ToString(), "Client is not running the same version.");
			}
			this.ReadStageProperties(reader, true);
		}

		public virtual void RenderDebug()
		{
		}

		public override string ToString()
		{
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.Append(this.StagePropertiesToString());
			return stringBuilder.ToString();
		}

		public string StagePropertiesToString()
		{
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.Append("\n LastStagePlayed: " + this.LastStagePlayed);
			return stringBuilder.ToString();
		}
	}
}
