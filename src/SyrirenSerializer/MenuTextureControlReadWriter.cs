/*
 * Serializes a MenuTextureControl after its MenuObject data. While
 * SyrirenObject.SerializingInstances is set, it stores colour, offset, path, scale and vertical
 * flip in one fixed order, and it lists the path's file as a dependency.
 */
namespace SyrirenSerializer {
	
	using CalteRia.Menu;
	using System.Collections.Generic;
	using System.IO;
	using CalteRia;
	using CalteRia.Menu.Control;

	public class MenuTextureControlReadWriter : MenuObjectReadWriter {

		public override string LinkedClass() {
			return "CalteRia.Menu.Control.MenuTextureControl";
		}

		/// <summary>
		/// Fields are read by position, so this order must equal Write's: four colour bytes, two
		/// offset floats, the path string, the scale float, then the flip bool.
		/// </summary>
		public override void Read(BinaryReader reader, ref object obj) {
			if (obj == null) obj = new MenuTextureControl();
			base.Read(reader, ref obj);
			MenuTextureControl targ = (MenuTextureControl)obj;
			if (SyrirenObject.SerializingInstances) {
				{
					byte r = reader.ReadByte();
					byte g = reader.ReadByte();
					byte b = reader.ReadByte();
					byte a = reader.ReadByte();

					targ.Color = new Microsoft.Xna.Framework.Color((int)r, (int)g, (int)b, (int)a);
				}
				{
					float x = reader.ReadSingle();
					float y = reader.ReadSingle();

					targ.Offset = new Microsoft.Xna.Framework.Vector2(x, y);
				}
				targ.Path = reader.ReadString();
				targ.Scale = reader.ReadSingle();
				targ.VerticalFlip = reader.ReadBoolean();
			}
		}
		
		public override void Write(BinaryWriter writer, object obj) {
			base.Write(writer, obj);
			MenuTextureControl targ = (MenuTextureControl)obj;
			if (SyrirenObject.SerializingInstances) {
				writer.Write((byte)(targ.Color.R));
				writer.Write((byte)(targ.Color.G));
				writer.Write((byte)(targ.Color.B));
				writer.Write((byte)(targ.Color.A));
				writer.Write((System.Single)(targ.Offset.X));
				writer.Write((System.Single)(targ.Offset.Y));
				// A null path is written as "" and so reads back as an empty string.
				writer.Write(targ.Path == null ? "" : targ.Path);
				writer.Write((System.Single)targ.Scale);
				writer.Write((System.Boolean)targ.VerticalFlip);
			}
		}

		public override List<string> GetDendencies(object obj) {
			MenuTextureControl targ = (MenuTextureControl)obj;
			List<string> used = base.GetDendencies(obj); 
			used.Add("SyrirenSerializer.MenuTextureControlReadWriter");
			used.Add("Engine\\SyrirenSerializer\\Syriren\\Engine\\Menu\\Control\\MenuTextureControlSerializer.cs");
			// The Data\ entry is added only for a non-empty path, so an empty path read back from
			// the stream adds no dependency.
			if (targ.Path != null && targ.Path.Length > 0) used.Add("Data\\" + targ.Path);
			return used;
		}
	}
}
