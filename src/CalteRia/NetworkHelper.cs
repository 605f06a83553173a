/*
 * Provides BinaryWriter and BinaryReader extensions for vectors, rectangles, GUIDs and links to
 * game objects, plus the framing used to send whole game objects over the network. Each writer has
 * a reader that must consume the same fields in the same order. WriteGameObject and ReadGameObject
 * frame an object as scene byte, player flag, player network ID or pool data plus GUID, then the
 * object's own packet. On a full game sync they add a patched size prefix so the reader can skip
 * objects it cannot resolve. Readers resolve references through ContextManager scenes,
 * PlayerManager, the pool manager or GameObjectHandle.
 */
using CalteRia.Player;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using NLog;
using CalteRia.Context;
using CalteRia.GameObject;
using CalteRia.Scene;
using CalteRia.Utilities;

namespace CalteRia
{
    public static class NetworkHelper
    {
        public static bool DebugNetworkSync = false;

        private static NLog.Logger _log = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Extension method for writing vectors.
        /// </summary>
        /// <param name="bw"></param>
        /// <param name="v"></param>
        public static void Write(this BinaryWriter bw, Microsoft.Xna.Framework.Vector3 v)
        {
            // Each float takes 4 bytes, so a Vector3 takes 12; ReadVector3 reads the values back
            // in the same X, Y, Z order.
            bw.Write(v.X);
            bw.Write(v.Y);
            bw.Write(v.Z);
        }

        public static Microsoft.Xna.Framework.Vector3 ReadVector3(this BinaryReader br)
        {
            Microsoft.Xna.Framework.Vector3 v = new Microsoft.Xna.Framework.Vector3();
            v.X = br.ReadSingle();
            v.Y = br.ReadSingle();
            v.Z = br.ReadSingle();
            return v;
        }

        public static void Write(this BinaryWriter bw, Microsoft.Xna.Framework.Vector2 v)
        {
            bw.Write(v.X);
            bw.Write(v.Y);
        }

        public static Microsoft.Xna.Framework.Vector2 ReadVector2(this BinaryReader br)
        {
            Microsoft.Xna.Framework.Vector2 v = new Microsoft.Xna.Framework.Vector2();
            v.X = br.ReadSingle();
            v.Y = br.ReadSingle();
            return v;
        }

        public static void Write(this BinaryWriter bw, Microsoft.Xna.Framework.Rectangle r)
        {
            // A rectangle is four Int32 values, 16 bytes in total, read back in the same order by
            // ReadRectangle.
            bw.Write(r.X);
            bw.Write(r.Y);
            bw.Write(r.Width);
            bw.Write(r.Height);
        }

        public static Microsoft.Xna.Framework.Rectangle ReadRectangle(this BinaryReader br)
        {
            Microsoft.Xna.Framework.Rectangle r = new Microsoft.Xna.Framework.Rectangle();
            r.X = br.ReadInt32();
            r.Y = br.ReadInt32();
            r.Width = br.ReadInt32();
            r.Height = br.ReadInt32();
            return r;
        }

        /// <summary>
        /// Write a single object link.
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="obj"></param>
        public static void WriteObjectLink(this BinaryWriter writer, GameObject2d obj)
        {
            // A null object is written as Guid.Empty, so every link occupies exactly 16 bytes.
            writer.Write(obj != null ? obj.Id : Guid.Empty);
        }
        /// <summary>
        /// Read a single object link.
        /// </summary>
        /// <param name="reader"></param>
        public static GameObject2d ReadObjectLink(this BinaryReader reader)
        {
            // Exactly 16 bytes are consumed whatever the handle resolves to, which keeps the
            // stream aligned for the next field.
            CalteRia.GameObject.GameObjectHandle handle = new CalteRia.GameObject.GameObjectHandle(reader.ReadGuid());
            return handle.Object;
        }

        /// <summary>
        /// Write a list of object links.
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="objs"></param>
        public static void WriteObjectLinks<T>(this BinaryWriter writer, List<T> objs) where T : GameObject2d
        {
            // An Int32 count comes first, then one 16-byte link per entry, null entries included;
            // for example, a list of 3 takes 4 + 48 = 52 bytes.
            writer.Write(objs.Count);
            foreach (T go in objs)
            {
                WriteObjectLink(writer, go);
            }
        }

        /// <summary>
        /// Read a list of object links, not including null links.
        /// </summary>
        /// <param name="reader"></param>
        public static List<T> ReadObjectLinks<T>(this BinaryReader reader) where T : GameObject2d
        {
            List<T> objs = new List<T>();
            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                // The as T cast drops links that resolve to null or to another type, so the result
                // can be shorter than count, but all count GUIDs are still consumed.
                T obj = reader.ReadObjectLink() as T;
                if (obj != null)
                    objs.Add(obj);
            }
            return objs;
        }
        /// <summary>
        /// Write a GUID.
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="guid"></param>
        public static void Write(this BinaryWriter writer, Guid guid)
        {
            // ToByteArray yields 16 bytes, which matches the ReadBytes(16) in ReadGuid; if the
            // stream ends early, fewer bytes come back and the Guid constructor throws.
            writer.Write(guid.ToByteArray());
        }
        /// <summary>
        /// Read a GUID.
        /// </summary>
        /// <param name="reader"></param>
        public static Guid ReadGuid(this BinaryReader reader)
        {
            return new Guid(reader.ReadBytes(16));
        }

        /// <summary>
        /// Records what ReadGORef found in the stream, for diagnostics; PlayerID is set only for
        /// players without the sender error, and ID only for non-players.
        /// </summary>
        public class GORefInfo
        {
            public bool HasGameObject;
            public bool IsPlayer;
            public bool SenderPlayerError;
            public int? PlayerID;
            public Guid? ID;

            public override string ToString()
            {
                if (!HasGameObject)
                    return "HasGameObject=FALSE";

                if (SenderPlayerError)
                {
                    return "IsPlayer=" + IsPlayer + " SenderPlayerError";
                }
                else
                {
                    return "IsPlayer=" + IsPlayer + " ID=" + (IsPlayer ? PlayerID.Value.ToString() : ID.Value.ToString());
                }
            }
        }

        /// <summary>
        /// The layout is a bool for presence; if present, a scene ID byte (0 when the object has no
        /// scene) and a player flag. A player gets an error bool, followed by its network unique ID
        /// when there is no error; any other object gets its 16-byte GUID.
        /// </summary>
        public static void WriteGORef(this BinaryWriter bw, GameObject2d go)
        {
            bool hasGO = go != null;

            bw.Write(hasGO);

            if (hasGO)
            {
                bool isplayer = go is IPlayer;
                bw.Write((byte)(go.Scene != null ? go.Scene.SceneID : 0));

                bw.Write(isplayer);
                if (isplayer)
                {
                    // The error flag stays true unless the whole PlayerInfo.NetInfo chain exists;
                    // in that case no ID follows, and ReadGORef returns null for it.
                    bool senderPlayerError = true;
                    IPlayer p = go as IPlayer;
                    if (p != null && p.PlayerInfo != null && p.PlayerInfo.NetInfo != null)
                        senderPlayerError = false;

                    bw.Write(senderPlayerError);
                    if (!senderPlayerError)
                    {
                        bw.Write(p.PlayerInfo.NetInfo.GetUniqueID());
                    }
                }
                else
                {
                    WriteObjectLink(bw, go);
                }
            }
        }

        /// <summary>
        /// Mirrors WriteGORef field by field. Players are looked up by network unique ID in the
        /// scene named by the scene byte, while other objects go through GameObjectHandle and
        /// ignore that byte. The optional info object receives each flag as it is read.
        /// </summary>
        public static GameObject2d ReadGORef(this BinaryReader br, GORefInfo info = null)
        {
            bool hasGO = br.ReadBoolean();
            if (info != null)
                info.HasGameObject = hasGO;

            if (hasGO)
            {
                byte sceneIndex = br.ReadByte();
                bool isplayer = br.ReadBoolean();
                if (info != null)
                    info.IsPlayer = isplayer;

                if (isplayer)
                {
                    bool senderPlayerError = br.ReadBoolean();
                    if (info != null)
                        info.SenderPlayerError = senderPlayerError;

                    if (senderPlayerError)
                    {
                        return null;
                    }

                    int id = br.ReadInt32();

                    if (info != null)
                        info.PlayerID = id;

                    // The ID has already been consumed, so if the scene is not found the stream
                    // stays aligned and the method falls through to return null.
                    Scene2d scene = ContextManager.Singleton.GetSceneByID(sceneIndex);
                    if (scene != null)
                    {
                        IPlayer player = scene.GetPlayerByNetInfoUniqueID(id, 0);
                        return player as GameObject2d;
                    }
                }
                else
                {
                    //read regular instance
                    Guid id = br.ReadGuid();
                    if (info != null)
                        info.ID = id;

                    GameObjectHandle handle = new GameObjectHandle(id);
                    return handle.Object;
                }
            }
            return null;
        }

        /// <summary>
        /// Write a GameObject2d which is valid.
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="obj"></param>
        /// <param name="forGameSync">Used to indicate if the object being serialized is being serialized for a game synchronize event</param>
        public static void WriteGameObject(BinaryWriter writer, GameObject2d obj, bool forGameSync)
        {
            bool isPlayer = obj is IPlayer;

            // pos marks the start of the size prefix, so the recorded size includes the prefix's
            // own 4 bytes.
            long pos = writer.BaseStream.Position;
            int size = 0;
            if (forGameSync)
            {
                // This 0 is a placeholder that is overwritten once the object's full length is
                // known.
                writer.Write(size);

                if (DebugNetworkSync)
                {
                    _log.Info("Obj start: " + pos);
                    _log.Info(obj.Id + " Name: " + obj.Name);
                }
            }

            writer.Write((byte)(obj.Scene != null ? obj.Scene.SceneID : 0));
            writer.Write(isPlayer);            
            if (isPlayer)
            {
                IPlayer player = obj as IPlayer;
                // If any link of the chain is null, -1 is written, so the field always takes 4
                // bytes, as ReadGameObject's ReadInt32 expects.
                writer.Write(player?.PlayerInfo?.NetInfo?.GetUniqueID() ?? -1);

                if (forGameSync)
                {
                    bool needs = player != null && player.PlayerInfo != null;
                    writer.Write(needs);

                    if (needs)
                    {
                        player.PlayerInfo.WritePacket(writer);
                    }
                }
            }
            else
            {
                if (forGameSync)
                {
                    // The pool flag and filename are sent only on full syncs; they let the reader
                    // spawn a pooled object it does not yet have.
                    writer.Write(obj.PoolObject);
                    if (obj.PoolObject)
                        writer.Write(obj.Filename);
                }

                writer.Write(obj.Id);
            }
            if (forGameSync)
            {
                // This is always indicative of the active state of the object, but during delta syncs we cannot guarantee the position
                // of this value remains constant, or even exists at all. So we need to specifically send it only during full syncs.
                writer.Write(obj.Active);
            }

            // The object's own payload comes last, and its length may differ between full and
            // delta syncs.
            obj.WritePacket(writer, forGameSync);

            if (forGameSync)
            {
                // Patches the prefix: starting at pos 100 and ending at 160 gives size 60; the
                // writer seeks to 100, writes 60 and returns to 160. This requires a seekable
                // stream.
                long p3 = writer.BaseStream.Position;
                size = (int)(p3 - pos);
                writer.BaseStream.Position = pos;
                writer.Write(size);
                writer.BaseStream.Position = p3;
            }

            if (forGameSync && DebugNetworkSync)
            {
                long p4 = writer.BaseStream.Position;
                _log.Info("Obj end: " + p4 + " size: " + size);
            }
        }

        /// <summary>
        /// Read a GameObject2d which is valid. Returns true if it was successfully read.
        /// </summary>
        /// <param name="reader"></param>
        /// <returns></returns>
        public static bool ReadGameObject(BinaryReader reader, bool forGameSync)
        {
            // Returns false when the object cannot be resolved or read. On a full sync, a failed
            // or skipped object always leaves the stream at pos + size, so the next object's
            // prefix lines up.
            long pos = reader.BaseStream.Position;
            int size = 0;
            if (forGameSync)
            {
                size = reader.ReadInt32();
                // The size must be at least the 4-byte prefix and fit in the rest of the stream;
                // with pos 100 and length 150, a size of 60 is rejected because only 50 bytes
                // remain.
                if (size < sizeof(int) || size > reader.BaseStream.Length - pos)
                    throw new InvalidDataException("Invalid object size " + size + " at position " + pos + ".");
                if (DebugNetworkSync)
                    _log.Info("Obj start: " + pos);
            }

            bool skipPacket = false;

            byte sceneIndex = reader.ReadByte();
            bool isplayer = reader.ReadBoolean();

            GameObject2d obj = null;
            // When the scene is missing, no per-kind fields are read, obj stays null and the read
            // counts as failed.
            Scene2d scene = ContextManager.Singleton.GetSceneByID(sceneIndex);
            if (scene != null)
            {
                if (isplayer)
                {
                    int networkID = reader.ReadInt32();
                    obj = scene.GetPlayerByNetInfoUniqueID(networkID, 0) as GameObject2d;
                    if (forGameSync)
                    {
                        // The "needs" flag and any PlayerInfo packet are read whether or not the
                        // player is already in the scene, as WriteGameObject writes them; only a
                        // player that is not there yet is spawned.
                        bool needs = reader.ReadBoolean();
                        if (needs)
                        {
                            // The PlayerInfo packet is applied to the existing PlayerInfo for this
                            // network ID; if none is found, its bytes stay unread and skipPacket
                            // makes the final seek jump past them.
                            PlayerInfo playerInfo = PlayerManager.Singleton.GetPlayerByNetInfo(networkID);
                            Assert.Throw(playerInfo != null, "This should never happen; skipping.");
                            if (playerInfo != null)
                            {
                                playerInfo.ReadPacket(reader);
                                if (obj == null)
                                {
                                    // A player is spawned only when it is missing; a newly spawned
                                    // local player sets skipPacket, so its object packet is not
                                    // applied and the stream jumps to the object's end.
                                    scene.SpawnPlayer(playerInfo, false, Microsoft.Xna.Framework.Vector3.Zero, true);
                                    obj = (GameObject2d)scene.GetPlayerByNetInfoUniqueID(networkID, 0);
                                    if (playerInfo.IsLocalPlayer)
                                        skipPacket = true;
                                }
                            }
                            else
                                skipPacket = true;
                        }
                    }
                }
                else
                {
                    bool poolObject = false;
                    string filename = null;
                    if (forGameSync)
                    {
                        poolObject = reader.ReadBoolean();
                        if (poolObject)
                            filename = reader.ReadString();                        
                    }

                    Guid id = reader.ReadGuid();

                    if (poolObject)
                    {
                        // Filenames starting with the prefix in crap lose it before spawning, so
                        // that "2d\Actor2d\Tree" becomes "Tree".
                        const string crap = "2d\\Actor2d\\";
                        if (filename.StartsWith(crap))
                            filename = filename.Substring(crap.Length);

                        // The object is spawned with the sent GUID, so later links to that ID can
                        // resolve to it.
                        obj = GameObjectPoolManager.Singleton.SpawnObject(filename, Microsoft.Xna.Framework.Vector3.Zero, id);

                        //We can't Assert here because people may start the game with an existing lvl package/folder that has objects
                        //that no longer exist. This is not fatal and is a common occurrence.
                    }
                    else
                        obj = scene.Registry.Resolve(id);
                }

                if (obj != null && forGameSync)
                    if (DebugNetworkSync)
                        _log.Info(obj.Id + " Name: " + obj.Name);
            }

            bool wasSuccess = true;
            // Objects that are not initialized or are already disposed count as failures without
            // any of their payload being read.
            if (obj == null || !obj.Initialized || obj.Disposed)
            {
                wasSuccess = false;
            }
            else
            {
                try
                {
                    if (forGameSync)
                    {
                        // The active flag is read before the packet, matching the order in
                        // WriteGameObject.
                        obj.Active = reader.ReadBoolean();
                    }

                    if (!skipPacket)
                        wasSuccess = obj.ReadPacket(reader, forGameSync);
                }
                catch (Exception ex)
                {
                    // The exception's message and stack trace go to Fail.Throw, and the read is
                    // then marked as failed.
                    Fail.Throw("Caught exception:" + ex.Message + "\n" + ex.StackTrace);
                    wasSuccess = false;
                }
            }

            if (forGameSync)
            {
                if (DebugNetworkSync)
                {
                    long p4 = reader.BaseStream.Position;
                    _log.Info("Obj end: " + p4 + " size: " + size);
                }

                // A mismatch between the end position and pos + size marks the read as failed even
                // if ReadPacket returned true; for example, with size 60 from 100 and the reader
                // at 155, the result becomes false and the stream is moved to 160.
                if (pos + size != reader.BaseStream.Position && !skipPacket)
                {
                    string name = obj == null ? "" : obj.Name;
                    _log.Warn("Object " + name + " was wrongfully marked as successfuly read.");

                    wasSuccess = false;
                }

                // Resynchronises by jumping to the object's end after a failure or a skip, so the
                // following object is read from its own size prefix.
                if (!wasSuccess || skipPacket)
                    reader.BaseStream.Position = pos + size;
            }

            return wasSuccess;
        }
    }
}
