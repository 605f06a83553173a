/*
 * Writes a Playfield to a binary stream as a version number, the minimap and 3D flags, an Int16
 * layer count, and then each layer through the read/writer for its content type. Read expects the
 * stream to be positioned at the version field and builds the playfield with its parameterless
 * constructor. A heightmap is read only from version 1 data when the playfield is 3D. Write never
 * stores one, so for newer data it comes from GenerateHeightMap.
 */
using System;
using System.IO;
using CalteRia.BinaryContent;
using CalteRia.Physic;

namespace CalteRia.Graphics.Playfield
{
	public class PlayfieldReadWriter : BinaryReadWriter
	{
		public const int PLAYFIELDVERSION = 3;

		public override void Read(BinaryReader reader, ref Object obj)
		{
			Playfield playfield = new Playfield();

			int version = reader.ReadInt32();

			playfield.HasMiniMap	= reader.ReadBoolean();
			playfield.Is3D			= reader.ReadBoolean();

			short layerCount = reader.ReadInt16();

			for (int i = 0; i < layerCount; i++)
			{
				BinaryReadWriter contentReader = BinaryContentManager.Singleton.ReadTypeReader(reader);
				Object layerObj = null;
				contentReader.Read(reader, ref layerObj);
				// Only the first layer read is checked; if it is dropped, the next layer that is
				// read becomes entry 0.
				if (layerObj is TileLayer &&
					i == 0 &&
					((TileLayer)layerObj).TilesetFilename != Playfield.COLLISION_KIT)
				{
					//Skip a leading tile layer that does not use the collision kit.
				}
				else
				{
					//Reading either GameObject or Tile layer
					playfield.LayerList.Add((Layer)layerObj);
				}
			}

			if (playfield.Is3D)
			{
				if (version == 1)
				{
					int heightMapHeight = reader.ReadInt32();
					int heightMapWidth = reader.ReadInt32();

					if (heightMapHeight > 0)
					{
						playfield.Heightmap = new HeightmapInfo[heightMapHeight][];

						for (int h = 0; h < heightMapHeight; h++)
						{
							playfield.Heightmap[h] = new HeightmapInfo[heightMapWidth];
							for (int w = 0; w < heightMapWidth; w++)
								playfield.Heightmap[h][w] = HeightmapInfo.Read(reader, version);
						}
					}
				}
			}

			obj = playfield;
		}

		//-------------------------------------------------------------------------
		public override void Write(BinaryWriter writer, Object obj, bool writeType)
		{
			// The base header goes first, ahead of the version, which Read does not consume.
			base.Write(writer, obj, writeType);

			writer.Write((Int32)PLAYFIELDVERSION);

			Playfield info = (Playfield)obj;

			writer.Write(info.HasMiniMap);
			writer.Write(info.Is3D);

			writer.Write((Int16)info.LayerList.Count);

			foreach (var layer in info.LayerList)
			{
				BinaryContentManager.Singleton.FindCreateReadWriter(layer.ContentType).Write(writer, layer, writeType);
			}
		}
	}
}
