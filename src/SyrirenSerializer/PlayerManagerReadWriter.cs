/*
 * Binds LinkedClass's name to a reader that creates a PlayerManager when Read gets null, leaves
 * all stream work to SyrirenObjectReadWriter, and extends its dependency list.
 */
namespace SyrirenSerializer {
	
	using CalteRia.Player;
	using System.Collections.Generic;
	using System.IO;
	using CalteRia;

	/// <summary>
	/// Only the SyrirenObject base data is stored; PlayerManager fields are not written.
	/// </summary>
	public class PlayerManagerReadWriter : SyrirenObjectReadWriter {

		public override string LinkedClass() {
			return "CalteRia.System.PlayerManager";
		}

		public override void Read(BinaryReader reader, ref object obj) {
			if (obj == null) obj = new PlayerManager();
			base.Read(reader, ref obj);
			PlayerManager targ = (PlayerManager)obj;
			if (SyrirenObject.SerializingInstances) {
			}
		}
		
		/// <summary>
		/// Write adds no bytes after base.Write, so Read reads none. A new field must be added to
		/// both methods at the same point.
		/// </summary>
		public override void Write(BinaryWriter writer, object obj) {
			base.Write(writer, obj);
			PlayerManager targ = (PlayerManager)obj;
			if (SyrirenObject.SerializingInstances) {
			}
		}

		public override List<string> GetDendencies(object obj) {
			PlayerManager targ = (PlayerManager)obj;
			List<string> used = base.GetDendencies(obj); 
			used.Add("SyrirenSerializer.PlayerManagerReadWriter");
			used.Add("Engine\\SyrirenSerializer\\Syriren\\Engine\\System\\PlayerManagerSerializer.cs");
			return used;
		}
	}
}
