/*
 * Stores a BorderedGroupControl as its GroupControl data followed, while
 * SyrirenObject.SerializingInstances is set, by four border ints and an RGBA colour. It reports
 * dependencies through the same base chain.
 */
namespace SyrirenSerializer {
	
	using System.Collections.Generic;
	using System.IO;
	using CalteRia;
	using CalteRia.Menu.Control;

	public class BorderedGroupControlReadWriter : GroupControlReadWriter {

		public override string LinkedClass() {
			return "CalteRia.Menu.Control.BorderedGroupControl";
		}

		/// <summary>
		/// Stream order must match Write: bottom, colour bytes R, G, B, A, then left, right, top.
		/// The colour sits between bottom and left, not after all the borders.
		/// </summary>
		public override void Read(BinaryReader reader, ref object obj) {
			if (obj == null) obj = new BorderedGroupControl();
			base.Read(reader, ref obj);
			BorderedGroupControl targ = (BorderedGroupControl)obj;
			if (SyrirenObject.SerializingInstances) {
				targ.BorderBottom = reader.ReadInt32();
				{
					byte r = reader.ReadByte();
					byte g = reader.ReadByte();
					byte b = reader.ReadByte();
					byte a = reader.ReadByte();

					// Each byte is widened to int for the XNA Color constructor, so every channel
					// stays within 0 to 255.
					targ.BorderColor = new Microsoft.Xna.Framework.Color((int)r, (int)g, (int)b, (int)a);
				}
				targ.BorderLeft = reader.ReadInt32();
				targ.BorderRight = reader.ReadInt32();
				targ.BorderTop = reader.ReadInt32();
			}
		}
		
		public override void Write(BinaryWriter writer, object obj) {
			base.Write(writer, obj);
			BorderedGroupControl targ = (BorderedGroupControl)obj;
			if (SyrirenObject.SerializingInstances) {
				writer.Write((System.Int32)targ.BorderBottom);
				writer.Write((byte)(targ.BorderColor.R));
				writer.Write((byte)(targ.BorderColor.G));
				writer.Write((byte)(targ.BorderColor.B));
				writer.Write((byte)(targ.BorderColor.A));
				writer.Write((System.Int32)targ.BorderLeft);
				writer.Write((System.Int32)targ.BorderRight);
				writer.Write((System.Int32)targ.BorderTop);
			}
		}

		public override List<string> GetDendencies(object obj) {
			BorderedGroupControl targ = (BorderedGroupControl)obj;
			List<string> used = base.GetDendencies(obj); 
			// Adds the reader class name and its serializer source path to the base list. No asset
			// file is listed because this type stores no paths.
			used.Add("SyrirenSerializer.BorderedGroupControlReadWriter");
			used.Add("Engine\\SyrirenSerializer\\Syriren\\Engine\\Menu\\Control\\BorderedGroupControlSerializer.cs");
			return used;
		}
	}
}
