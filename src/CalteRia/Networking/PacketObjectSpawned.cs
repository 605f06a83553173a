/*
 * Announces that an object was taken from a pool: it sends the actor template name, the position
 * and a Guid. On receipt, the same template is spawned from the local pool with that Guid. When no
 * object is free, or no pool exists for the template, Fail.Throw is called with a message that
 * tells the two cases apart.
 */
using Microsoft.Xna.Framework;
using CalteRia.Helper;
using CalteRia.Scene;
using CalteRia.Utilities;
using System.IO;

namespace CalteRia.Networking;

/// <summary>
/// Holds the three values PacketObjectSpawned writes in this order: template, position, id.
/// </summary>
public struct PooledGameObjectInfo
{
    public PooledGameObjectInfo(string actorTemplate, Vector3 position, System.Guid objectID)
    {
        ActorTemplate = actorTemplate;
        Position = position;
        ObjectID = objectID;
    }

    public string ActorTemplate { get; private set; }
    public Vector3 Position { get; private set; }
    public System.Guid ObjectID { get; private set; }
}

internal class PacketObjectSpawned : PacketBase
{
    public override bool IsChannelSensitive => true;

    public override void Write(BinaryWriter packetWriter, object data)
    {
        base.Write(packetWriter, data);

        PooledGameObjectInfo info = (PooledGameObjectInfo)data;
        packetWriter.Write(info.ActorTemplate);
        NetworkHelper.Write(packetWriter, info.Position);
        NetworkHelper.Write(packetWriter, info.ObjectID);
    }

    static byte[] GuidBytesBuffer = new byte[16];

    public override bool Read(BinaryReader packetReader)
    {
        string actorTemplate = packetReader.ReadString();
        Vector3 position = NetworkHelper.ReadVector3(packetReader);
        // The fields are read in the same order Write sent them: template string, Vector3, Guid.
        System.Guid id = NetworkHelper.ReadGuid(packetReader);

        // A spawn happens only when the pool for this template has a free object.
        if (GameObjectPoolManager.Singleton.ObjectAvailable(actorTemplate))
        {
            GameObjectPoolManager.Singleton.SpawnObject(actorTemplate, position, id);
        }
        else if (GameObjectPoolManager.Singleton.HasPool(actorTemplate))
        {
            Fail.Throw("PacketObjectSpawned.Read could not find available object in pool to spawn '{0}'; aborted.", actorTemplate);
        }
        else
        {
            Fail.Throw("PacketObjectSpawned.Read could not find pool to spawn '{0}'; aborted.", actorTemplate);
        }

        return true;
    }
}
