/*
 * Serializes a SelectionMenuControl after its MenuObject data. While
 * SyrirenObject.SerializingInstances is set, it stores three bools, three offsets as float pairs,
 * two ints and two path strings in one fixed order. GetDendencies lists each non-empty path as a
 * Data\ file.
 */
namespace SyrirenSerializer {
	
	using CalteRia.Menu;
	using System.Collections.Generic;
	using System.IO;
	using CalteRia;
	using CalteRia.Menu.Control;

	public class SelectionMenuControlReadWriter : MenuObjectReadWriter {

		public override string LinkedClass() {
			return "CalteRia.Menu.Control.SelectionMenuControl";
		}

		/// <summary>
		/// Read order must equal Write's: AllowSelectingDisabled, ArrowOffset x and y, Centered,
		/// CursorAnim, CursorIsConfirmButton, CursorOffset x and y, MaxShownItems, MoveSound,
		/// Offset x and y, then ScrollArrowPath. A mismatch misreads every later field.
		/// </summary>
		public override void Read(BinaryReader reader, ref object obj) {
			if (obj == null) obj = new SelectionMenuControl();
			base.Read(reader, ref obj);
			SelectionMenuControl targ = (SelectionMenuControl)obj;
			if (SyrirenObject.SerializingInstances) {
				targ.AllowSelectingDisabled = reader.ReadBoolean();
				{
					float x = reader.ReadSingle();
					float y = reader.ReadSingle();

					targ.ArrowOffset = new Microsoft.Xna.Framework.Vector2(x, y);
				}
				targ.Centered = reader.ReadBoolean();
				// ReadString reads the length-prefixed string that BinaryWriter.Write(string)
				// produced, so a null name saved as "" comes back empty.
				targ.CursorAnim = reader.ReadString();
				targ.CursorIsConfirmButton = reader.ReadBoolean();
				{
					float x = reader.ReadSingle();
					float y = reader.ReadSingle();

					targ.CursorOffset = new Microsoft.Xna.Framework.Vector2(x, y);
				}
				targ.MaxShownItems = reader.ReadInt32();
				targ.MoveSound = reader.ReadInt32();
				{
					float x = reader.ReadSingle();
					float y = reader.ReadSingle();

					targ.Offset = new Microsoft.Xna.Framework.Vector2(x, y);
				}
				targ.ScrollArrowPath = reader.ReadString();
			}
		}
		
		public override void Write(BinaryWriter writer, object obj) {
			base.Write(writer, obj);
			SelectionMenuControl targ = (SelectionMenuControl)obj;
			if (SyrirenObject.SerializingInstances) {
				writer.Write((System.Boolean)targ.AllowSelectingDisabled);
				writer.Write((System.Single)(targ.ArrowOffset.X));
				writer.Write((System.Single)(targ.ArrowOffset.Y));
				writer.Write((System.Boolean)targ.Centered);
				// Both string fields swap null for "", because BinaryWriter throws when asked to
				// write a null string.
				writer.Write(targ.CursorAnim == null ? "" : targ.CursorAnim);
				writer.Write((System.Boolean)targ.CursorIsConfirmButton);
				writer.Write((System.Single)(targ.CursorOffset.X));
				writer.Write((System.Single)(targ.CursorOffset.Y));
				writer.Write((System.Int32)targ.MaxShownItems);
				writer.Write((System.Int32)targ.MoveSound);
				writer.Write((System.Single)(targ.Offset.X));
				writer.Write((System.Single)(targ.Offset.Y));
				writer.Write(targ.ScrollArrowPath == null ? "" : targ.ScrollArrowPath);
			}
		}

		public override List<string> GetDendencies(object obj) {
			SelectionMenuControl targ = (SelectionMenuControl)obj;
			List<string> used = base.GetDendencies(obj); 
			used.Add("SyrirenSerializer.SelectionMenuControlReadWriter");
			used.Add("Engine\\SyrirenSerializer\\Syriren\\Engine\\Menu\\Control\\SelectionMenuControlSerializer.cs");
			// The two asset entries are independent, so zero, one or both may be added.
			if (targ.CursorAnim != null && targ.CursorAnim.Length > 0) used.Add("Data\\" + targ.CursorAnim);
			if (targ.ScrollArrowPath != null && targ.ScrollArrowPath.Length > 0) used.Add("Data\\" + targ.ScrollArrowPath);
			return used;
		}
	}
}
