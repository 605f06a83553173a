/*
 * Holds the shared state of a save record: volatile request flags (load, save, merge, delete) set
 * for a save system to act on, and status flags such as loaded, merged, corrupt and updated. Ready
 * holds only when no request is pending. The Read, Write, Merge and packet hooks do little or
 * nothing here, and subclasses extend them, calling the base first. XmlIgnore keeps every one of
 * these runtime properties out of XML serialisation.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using CalteRia.Networking;
using CalteRia.Player;
using CalteRia.Messaging;

namespace CalteRia.Save
{
	[Serializable]
	public class SaveBase
	{
		[XmlIgnore]
		public bool Ready
		{
			get
			{
				// For example, a pending save alone makes Ready false until RequestSave is
				// cleared.
				return !this.RequestLoad && !this.RequestSave && !this.RequestMerge && !this.RequestDelete;
			}
		}

		[XmlIgnore]
		public bool Corrupt
		{
			get
			{
				return this._corrupt;
			}
			set
			{
				this._corrupt = value;
			}
		}

		[XmlIgnore]
		public int PlayerIndex { get; protected set; } = int.MaxValue;

		[XmlIgnore]
		public bool HasOwner
		{
			get
			{
				return this.PlayerIndex != int.MaxValue;
			}
		}

		[XmlIgnore]
		public virtual bool Used
		{
			get
			{
				return this._used;
			}
			set
			{
				this._used = value;
			}
		}

		[XmlIgnore]
		public bool RequestDelete
		{
			get
			{
				return this._requestDelete;
			}
			set
			{
				this._requestDelete = value;
			}
		}

		[XmlIgnore]
		public bool RequestSave
		{
			get
			{
				return this._requestSave;
			}
			set
			{
				// While saving is disabled, any assignment is ignored, whether it sets or clears
				// the flag.
				if (!this.SaveDisabled)
				{
					this._requestSave = value;
				}
			}
		}

		[XmlIgnore]
		public virtual bool RequestLoad
		{
			get
			{
				return this._requestLoad;
			}
			set
			{
				this._requestLoad = value;
			}
		}

		[XmlIgnore]
		public virtual bool RequestMerge
		{
			get
			{
				return this._requestMerge;
			}
			set
			{
				this._requestMerge = value;
			}
		}

		[XmlIgnore]
		public bool IsLocal { get; set; } = true;

		[XmlIgnore]
		public bool Loaded
		{
			get
			{
				return this._loaded;
			}
			set
			{
				this._loaded = value;
			}
		}

		[XmlIgnore]
		public bool Merged
		{
			get
			{
				return this._isMerged;
			}
			set
			{
				this._isMerged = value;
			}
		}

		[XmlIgnore]
		public virtual string Filename
		{
			get
			{
				return this._filename;
			}
		}

		[XmlIgnore]
		public virtual bool CloudSave
		{
			get
			{
				// Cloud saving follows whether the Steam helper is initialised, unless a subclass
				// overrides it.
				return SteamHelper.Initialized;
			}
		}

		[XmlIgnore]
		public virtual bool SaveDisabled
		{
			get
			{
				// Saving is off if this is a network save, if it was disabled on this record, or
				// if the save system's master switch is set.
				return this._networkSave || this._saveDisabled || SaveSystemBase.Singleton.MasterSaveDisabled;
			}
			set
			{
				this._saveDisabled = value;
			}
		}

		[XmlIgnore]
		public bool NetworkSave
		{
			get
			{
				return this._networkSave;
			}
			set
			{
				this._networkSave = value;
			}
		}

		[XmlIgnore]
		public bool SaveUpdated
		{
			get
			{
				return this._saveUpdated;
			}
			set
			{
				this._saveUpdated = value;
			}
		}

		[XmlIgnore]
		public virtual SaveWriteType WriteType
		{
			get
			{
				return SaveWriteType.Binary;
			}
		}

		public virtual void Reset()
		{
			this._saveUpdated = false;
		}

		public virtual void Write(BinaryWriter writer)
		{
		}

		public virtual bool Read(BinaryReader reader, int version)
		{
			// Read marks the save as not loaded. Loaded is set again by ReadPacket or by callers
			// of the setter.
			this._loaded = false;
			return true;
		}

		public virtual void Merge(BinaryReader reader)
		{
		}

		public virtual void DoneLoading()
		{
			MessageSystem.Singleton.SendMessage(null, (int)MessageType.SaveLoaded, null, false, false);
		}

		public virtual void WritePacket(BinaryWriter writer, PlayerInfo playerInfo)
		{
		}

		public virtual void ReadPacket(BinaryReader reader)
		{
			// Receiving a packet counts as a finished load: the pending load is cleared, and the
			// save is marked loaded and updated.
			this._requestLoad = false;
			this._loaded = true;
			this._saveUpdated = true;
		}

		public SaveBase()
		{
		}

		/// <summary>
		/// The fields are volatile so that each read sees the latest write from any thread.
		/// </summary>
		protected volatile bool _loaded;

		private volatile bool _saveDisabled;

		private volatile bool _requestSave;

		private volatile bool _requestLoad;

		private volatile bool _requestMerge;

		private volatile bool _saveUpdated;

		private volatile bool _networkSave;

		private volatile bool _corrupt;

		private volatile bool _requestDelete;

		private volatile bool _used;

		protected volatile bool _isMerged;

		private string _filename = "";
	}
}
