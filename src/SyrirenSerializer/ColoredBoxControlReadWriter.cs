/*
 * Serializes a ColoredBoxControl after its MenuObject data. While
 * SyrirenObject.SerializingInstances is set, it stores a colour as four bytes and a rectangle as
 * four ints, 20 bytes in all, in the same order both ways.
 */
namespace SyrirenSerializer {
	
	using CalteRia.Menu;
	using System.Collections.Generic;
	using System.IO;
	using CalteRia;
	using CalteRia.Menu.Control;

	public class ColoredBoxControlReadWriter : MenuObjectReadWriter {

		public override string LinkedClass() {
			return "CalteRia.Menu.Control.ColoredBoxControl";
		}

		/// <summary>
		/// Creates the control when obj is null, before base.Read, so the base fills the same
		/// instance. The colour block must come before the rectangle block to match Write.
		/// </summary>
		public override void Read(BinaryReader reader, ref object obj) {
			if (obj == null) obj = new ColoredBoxControl();
			base.Read(reader, ref obj);
			ColoredBoxControl targ = (ColoredBoxControl)obj;
			if (SyrirenObject.SerializingInstances) {
				{
					byte r = reader.ReadByte();
					byte g = reader.ReadByte();
					byte b = reader.ReadByte();
					byte a = reader.ReadByte();

					targ.Color = new Microsoft.Xna.Framework.Color((int)r, (int)g, (int)b, (int)a);
				}
				{
					int x = reader.ReadInt32();
					int y = reader.ReadInt32();
					int width = reader.ReadInt32();
					int height = reader.ReadInt32();

					// Rectangle values are read as x, y, width, height, matching Write's X, Y,
					// Width, Height order.
					targ.Dimensions = new Microsoft.Xna.Framework.Rectangle(x, y, width, height);
				}
			}
		}
		
		public override void Write(BinaryWriter writer, object obj) {
			base.Write(writer, obj);
			ColoredBoxControl targ = (ColoredBoxControl)obj;
			if (SyrirenObject.SerializingInstances) {
				writer.Write((byte)(targ.Color.R));
				writer.Write((byte)(targ.Color.G));
				writer.Write((byte)(targ.Color.B));
				writer.Write((byte)(targ.Color.A));
				writer.Write((System.Int32)(targ.Dimensions.X));
				writer.Write((System.Int32)(targ.Dimensions.Y));
				writer.Write((System.Int32)(targ.Dimensions.Width));
				writer.Write((System.Int32)(targ.Dimensions.Height));
			}
		}

		public override List<string> GetDendencies(object obj) {
			ColoredBoxControl targ = (ColoredBoxControl)obj;
			List<string> used = base.GetDendencies(obj); 
			// No asset is listed here, only the reader and its serializer source.
			used.Add("SyrirenSerializer.ColoredBoxControlReadWriter");
			used.Add("Engine\\SyrirenSerializer\\Syriren\\Engine\\Menu\\Control\\ColoredBoxControlSerializer.cs");
			return used;
		}
	}
}
