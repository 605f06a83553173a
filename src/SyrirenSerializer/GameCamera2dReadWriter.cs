/*
 * Serializes a GameCamera2d using only the GameObject2d base data, since both SerializingInstances
 * blocks are empty. It adds its own reader name and source path to the dependency list.
 */
namespace SyrirenSerializer {
	
	using System.Collections.Generic;
	using System.IO;
	using CalteRia;
	using CalteRia.Scene;

	public class GameCamera2dReadWriter : GameObject2dReadWriter {

		public override string LinkedClass() {
			return "CalteRia.Scene.GameCamera2d";
		}

		public override void Read(BinaryReader reader, ref object obj) {
			// A null obj is replaced with a new GameCamera2d so the base reader fills a camera
			// instance.
			if (obj == null) obj = new GameCamera2d();
			base.Read(reader, ref obj);
			GameCamera2d targ = (GameCamera2d)obj;
			if (SyrirenObject.SerializingInstances) {
			}
		}
		
		public override void Write(BinaryWriter writer, object obj) {
			base.Write(writer, obj);
			GameCamera2d targ = (GameCamera2d)obj;
			if (SyrirenObject.SerializingInstances) {
			}
		}

		public override List<string> GetDendencies(object obj) {
			GameCamera2d targ = (GameCamera2d)obj;
			List<string> used = base.GetDendencies(obj); 
			used.Add("SyrirenSerializer.GameCamera2dReadWriter");
			used.Add("Engine\\SyrirenSerializer\\Syriren\\Engine\\Scene\\GameCamera2dSerializer.cs");
			return used;
		}
	}
}
