using System;
using System.Xml.Serialization;
using System.ComponentModel;
using CalteRia.Attributes;

namespace CalteRia
{
	/// <summary>
	///  CollectionIDGuid wraps Guid as a CollectionId
	/// </summary>
	[SyrirenSerializable]
	public abstract class CollectionIDGuid : CollectionID<Guid>
	{
		/// <summary>
		/// Hidden from serialization and property grids; it is a constant, not data.
		/// </summary>
		[XmlIgnore]
		[Browsable(false)]
		public override Guid DefaultValue
		{
			get
			{
				return Guid.Empty;
			}
		}

		/// <summary>
		///  Constructor.
		/// </summary>
		public CollectionIDGuid()
		{
		}

		public CollectionIDGuid(Guid id) : base(id)
		{
		}

		/// <summary>
		/// The name is not used; the ID keeps its base default.
		/// </summary>
		public CollectionIDGuid(string name)
		{
		}
	}
}
