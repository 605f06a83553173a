/*
 * Replicates the spawn of a pooled object. Write sends the actor template name and the object's
 * Guid, taken from a PooledGameObjectInfo. Read spawns that template from the local pool with the
 * same Guid, and fails with a message when the template's pool is missing or has no free object.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;
using CalteRia.Scene;
using Syriren.System.Utilities;

namespace CalteRia.System.Networking
{
	public struct PooledGameObjectInfo
	{
		public PooledGameObjectInfo(string actorTemplate, Guid objectID)
		{
			ActorTemplate = actorTemplate;
			ObjectID = objectID;
		}

		public string ActorTemplate { get; private set; }

		public Guid ObjectID { get; private set; }
	}

	class PacketObjectSpawned : PacketBase
	{
		public override bool IsChannelSensitive => true;

		private static byte[] GuidBytesBuffer = new byte[16];

		public override void Write(BinaryWriter packetWriter, object data)
		{
			base.Write(packetWriter, data);
			PooledGameObjectInfo pgoInfo = (PooledGameObjectInfo) data;
			packetWriter.Write(pgoInfo.ActorTemplate);
			NetworkHelper.Write(packetWriter, pgoInfo.ObjectID);
		}

		public override bool Read(BinaryReader packetReader)
		{
			string actor = packetReader.ReadString();
			Guid guid = NetworkHelper.ReadGuid(packetReader);
			if (GameObjectPoolManager.Singleton.ObjectAvailable(actor))
			{
				// The object is spawned at the origin, and passing the received Guid gives it the
				// ID chosen by the sender.
				GameObjectPoolManager.Singleton.SpawnObject(actor, Vector3.Zero, guid);
			}
			else if (GameObjectPoolManager.Singleton.HasPool(actor))
			{
				// The two failure messages tell an exhausted pool apart from a pool that does not
				// exist.
				Fail.Throw("PacketObjectSpawned.Read could not find available object in pool to spawn '{0}'; aborted.", actor);
			}
			else
			{
				Fail.Throw("PacketObjectSpawned.Read could not find pool to spawn '{0}'; aborted.", actor);
			}
			return true;
		}
	}
}
