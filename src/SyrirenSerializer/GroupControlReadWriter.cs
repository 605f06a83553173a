/*
 * Serializes a GroupControl with nothing beyond its MenuObject data. It is also the base of
 * BorderedGroupControlReadWriter, whose own fields follow whatever this class reads and writes.
 */
namespace SyrirenSerializer {
	
	using CalteRia.Menu;
	using System.Collections.Generic;
	using System.IO;
	using CalteRia;
	using CalteRia.Menu.Control;

	public class GroupControlReadWriter : MenuObjectReadWriter {

		public override string LinkedClass() {
			return "CalteRia.Menu.Control.GroupControl";
		}

		public override void Read(BinaryReader reader, ref object obj) {
			if (obj == null) obj = new GroupControl();
			base.Read(reader, ref obj);
			GroupControl targ = (GroupControl)obj;
			// Anything added to this empty block would also shift BorderedGroupControl's fields,
			// so its reader and writer would have to change in step.
			if (SyrirenObject.SerializingInstances) {
			}
		}
		
		public override void Write(BinaryWriter writer, object obj) {
			base.Write(writer, obj);
			GroupControl targ = (GroupControl)obj;
			if (SyrirenObject.SerializingInstances) {
			}
		}

		public override List<string> GetDendencies(object obj) {
			GroupControl targ = (GroupControl)obj;
			List<string> used = base.GetDendencies(obj); 
			used.Add("SyrirenSerializer.GroupControlReadWriter");
			used.Add("Engine\\SyrirenSerializer\\Syriren\\Engine\\Menu\\Control\\GroupControlSerializer.cs");
			return used;
		}
	}
}
