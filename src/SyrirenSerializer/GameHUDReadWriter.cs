/*
 * Links GameHUD to a reader that creates the instance when needed, leaves all stream work to
 * SyrirenObjectReadWriter, and extends the base dependency list.
 */
namespace SyrirenSerializer {
	
	using System.Collections.Generic;
	using System.IO;
	using CalteRia;
	using CalteRia.Scene.HUD;

	/// <summary>
	/// Serializes only the SyrirenObject base data; GameHUD has no fields of its own in the stream.
	/// </summary>
	public class GameHUDReadWriter : SyrirenObjectReadWriter {

		public override string LinkedClass() {
			return "CalteRia.Scene.HUD.GameHUD";
		}

		public override void Read(BinaryReader reader, ref object obj) {
			// Creating the GameHUD before base.Read means the base reader fills this instance. The
			// empty SerializingInstances blocks add no bytes, so the stream layout equals the
			// base's.
			if (obj == null) obj = new GameHUD();
			base.Read(reader, ref obj);
			GameHUD targ = (GameHUD)obj;
			if (SyrirenObject.SerializingInstances) {
			}
		}
		
		public override void Write(BinaryWriter writer, object obj) {
			base.Write(writer, obj);
			GameHUD targ = (GameHUD)obj;
			if (SyrirenObject.SerializingInstances) {
			}
		}

		public override List<string> GetDendencies(object obj) {
			GameHUD targ = (GameHUD)obj;
			List<string> used = base.GetDendencies(obj); 
			used.Add("SyrirenSerializer.GameHUDReadWriter");
			used.Add("Engine\\SyrirenSerializer\\Syriren\\Engine\\Scene\\HUD\\GameHUDSerializer.cs");
			return used;
		}
	}
}
