/*
 * Reads and writes an AnimatedObjectControl to a binary stream after its MenuObject base data, and
 * lists the files it depends on. Its own fields are handled only while
 * SyrirenObject.SerializingInstances is set, so reader and writer must see the same flag.
 */
namespace SyrirenSerializer {
	
	using CalteRia.Menu;
	using System.Collections.Generic;
	using System.IO;
	using CalteRia;
	using CalteRia.Menu.Control;

	public class AnimatedObjectControlReadWriter : MenuObjectReadWriter {

		public override string LinkedClass() {
			return "CalteRia.Menu.Control.AnimatedObjectControl";
		}

		/// <summary>
		/// A null obj gets a new AnimatedObjectControl so that base.Read fills the subclass. Fields
		/// are read by position, so this order must match Write exactly: path, scale, start
		/// animation, RGBA bytes, then flip.
		/// </summary>
		public override void Read(BinaryReader reader, ref object obj) {
			if (obj == null) obj = new AnimatedObjectControl();
			base.Read(reader, ref obj);
			AnimatedObjectControl targ = (AnimatedObjectControl)obj;
			if (SyrirenObject.SerializingInstances) {
				targ.AnimationPath = reader.ReadString();
				targ.Scale = reader.ReadSingle();
				targ.StartAnimation = reader.ReadInt32();
				{
					byte r = reader.ReadByte();
					byte g = reader.ReadByte();
					byte b = reader.ReadByte();
					byte a = reader.ReadByte();

					targ.StartAnimColor = new Microsoft.Xna.Framework.Color((int)r, (int)g, (int)b, (int)a);
				}
				targ.StartHorizontalFlipped = reader.ReadBoolean();
			}
		}
		
		public override void Write(BinaryWriter writer, object obj) {
			base.Write(writer, obj);
			AnimatedObjectControl targ = (AnimatedObjectControl)obj;
			if (SyrirenObject.SerializingInstances) {
				// A null path is written as an empty string, so it reads back as "" rather than
				// null.
				writer.Write(targ.AnimationPath == null ? "" : targ.AnimationPath);
				writer.Write((System.Single)targ.Scale);
				writer.Write((System.Int32)targ.StartAnimation);
				writer.Write((byte)(targ.StartAnimColor.R));
				writer.Write((byte)(targ.StartAnimColor.G));
				writer.Write((byte)(targ.StartAnimColor.B));
				writer.Write((byte)(targ.StartAnimColor.A));
				writer.Write((System.Boolean)targ.StartHorizontalFlipped);
			}
		}

		public override List<string> GetDendencies(object obj) {
			AnimatedObjectControl targ = (AnimatedObjectControl)obj;
			List<string> used = base.GetDendencies(obj); 
			used.Add("SyrirenSerializer.AnimatedObjectControlReadWriter");
			used.Add("Engine\\SyrirenSerializer\\Syriren\\Engine\\Menu\\Control\\AnimatedObjectControlSerializer.cs");
			// The animation file is listed under Data\ only when a path is set.
			if (targ.AnimationPath != null && targ.AnimationPath.Length > 0) used.Add("Data\\" + targ.AnimationPath);
			return used;
		}
	}
}
