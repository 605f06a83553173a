/*
 * Converts a scene to and from binary, covering each game object instance, elite variants, groups,
 * and HUD and music settings. Read and Write set SyrirenObject.SerializingInstances for their
 * whole run so the per-object read-writers use their instance layouts, then clear it. Write merges
 * base scenes in, fills instance options from class JSON files through a path-keyed cache, and
 * records dependencies in editor mode. Read rebuilds GameObjectData entries and links each normal
 * object to its elite copy.
 */
using CalteRia.BinaryContent;
using System;
using System.IO;
using Newtonsoft;
using Newtonsoft.Json;
using System.Collections.Generic;
using Syriren;
using CalteRia;
using CalteRia.Helper;
using CalteRia.Scene;
using CalteRia.Physic;
using CalteRia.Graphics.Playfield;
using CalteRia.GameObject;

namespace SyrirenSerializer
{
    public class Scene2dReadWriter : BinaryReadWriter
    {
        /// <summary>
        /// Filled by Write only in editor mode and appended by GetDendencies, so the dependency
        /// list reflects the last scene written until Reset or the next Write clears it.
        /// </summary>
        private List<string> lastSceneDependencies = new List<string>();

        public override string LinkedClass()
        {
            return "CalteRia.Scene.Scene2d";
        }

        public override List<string> GetDendencies(object obj)
        {
            List<string> dependencies = base.GetDendencies(obj);

            dependencies.Add("SyrirenSerializer.Scene2dReadWriter");
            dependencies.Add(@"Engine\System\Serializer\Scene2dSerializer.cs");
            dependencies.Add("CalteRia.Scene.Scene2d+LevelType");
            dependencies.Add("CalteRia.Scene.GameObjectGroup+GroupType");
            dependencies.Add("CalteRia.Scene.SpecialLayerType");
            dependencies.Add("CalteRia.Scene.EnvironmentTypeFlags");

            dependencies.AddRange(lastSceneDependencies);

            return dependencies;
        }

        public override void Reset()
        {
            lastSceneDependencies.Clear();
            classPropertyDataCache.Clear();
        }

        public override void Read(BinaryReader reader, ref object obj)
        {
            // This is set before any object data is read so that every nested read-writer uses its
            // instance layout.
            SyrirenObject.SerializingInstances = true;

            if (obj == null) obj = new Scene2d();
            Scene2d scene2d = (Scene2d)obj;
            // Cleared first so elite links from a previously loaded scene do not remain on this
            // object.
            scene2d.normalToEliteMap.Clear();

            scene2d.PlayfieldPath = reader.ReadString();
            scene2d.TypeOfLevel = (Scene2d.LevelType)reader.ReadInt32();
            float offsetX = reader.ReadSingle(), offsetY = reader.ReadSingle();
            scene2d.Offset = new Microsoft.Xna.Framework.Vector2(offsetX, offsetY);
            // The color is stored as four bytes in R, G, B, A order, matching Write.
            byte r = reader.ReadByte(), g = reader.ReadByte(), b = reader.ReadByte(), a = reader.ReadByte();
            scene2d.BackgroundColor = new Microsoft.Xna.Framework.Color(r, g, b ,a);
            int count = reader.ReadInt32();

            //Read GameObject Data
            Scene2d.GOPropertyList tempList = new Scene2d.GOPropertyList();
            // The first pass reads only the class name and GUID of every object, because all the
            // object data follows afterwards in the same order. tempList keeps the full list,
            // while GameObjectPropertyList gains only ids the scene lacks.
            for (int i = 0; i < count; i++)
            {
                Scene2d.GameObjectInfo giTemp = new Scene2d.GameObjectInfo();
                giTemp.ClassName = reader.ReadString();
                giTemp.Id = new Guid(reader.ReadString());

                tempList.Items.Add(giTemp);

                if (scene2d.GetGameObjectDataByID(giTemp.Id) == null) 
                    scene2d.GameObjectPropertyList.Items.Add(giTemp);
            }

            // Maps each GUID in the file to the Id of the object actually read for it, so elite
            // records, which carry the normal object's GUID, can find that object. A repeated GUID
            // makes Dictionary.Add throw.
            Dictionary<Guid, Guid> guidNormalEliteMap = new Dictionary<Guid, Guid>();

            foreach (Scene2d.GameObjectInfo gi in tempList.Items)
            {
                Guid tempGuid = gi.Id;
                GameObjectData gData = ReadGameObjectData(reader, scene2d, gi);
                guidNormalEliteMap.Add(tempGuid, gData.GameObject.Id);
            }


            //Read Normal GameObject Elite Data
            int index = reader.ReadInt32();
            for (int i = 0; i < index; i++)
            {
                Scene2d.GameObjectInfo giTemp = new Scene2d.GameObjectInfo();
                giTemp.ClassName = reader.ReadString();
                giTemp.Id = new Guid(reader.ReadString());

                Guid originalGuid = giTemp.Id;
                giTemp.Id = Guid.Empty; //Dont bother adding GameObject with the same ID

                // The elite object is added to the scene only when Scene2d.HasElite is set, but
                // its data is read either way so the stream stays aligned for the fields that
                // follow.
                GameObjectData gData = ReadGameObjectData(reader, scene2d, giTemp, Scene2d.HasElite);
                    
                if (Scene2d.HasElite)
                {
                    // The elite GUID must be one of the normal GUIDs read above, or this lookup
                    // throws KeyNotFoundException.
                    scene2d.normalToEliteMap[guidNormalEliteMap[originalGuid]] = gData.GameObject.Id;
                }
                else
                {
                    gData = null;
                }
                
            }


            // Each group is a name, Difficulty as Int32, Type as a byte, ValidEnvironments as
            // Int32 and SpecialLayer as a byte, followed by a member count and, for each member, a
            // GUID string and an optional flag.
            int groupCount = reader.ReadInt32();
            for (int i = 0; i < groupCount; i++)
            {
                GameObjectGroup group = new GameObjectGroup();
                group.Name = reader.ReadString();
                group.Difficulty = reader.ReadInt32();
                group.Type = (GameObjectGroup.GroupType)reader.ReadByte();
                group.ValidEnvironments = (EnvironmentTypeFlags)reader.ReadInt32();
                group.SpecialLayer = (SpecialLayerType)reader.ReadByte();
                int memberCount = reader.ReadInt32();
                for (int j = 0; j < memberCount; j++)
                {
                    Guid id = new Guid(reader.ReadString());
                    bool optional = reader.ReadBoolean();

                    group.Members.Add(id, new GameObjectGroup.GroupMembership(optional));
                }

                scene2d.Groups.Add(group);
            }

            // The trailing scene settings, read in the order Write emits them.
            scene2d.HUDType = reader.ReadString();
            scene2d.CustomRoomMusic = reader.ReadString();
            scene2d.CustomBattleMusic = reader.ReadString();
            scene2d.NoRoomMusic = reader.ReadBoolean();
            scene2d.NoBattleClearMusic = reader.ReadBoolean();
            scene2d.EnvironmentType = (EnvironmentTypes)reader.ReadByte();

            SyrirenObject.SerializingInstances = false;
        }

        /// <summary>
        /// Reuses the scene's GameObjectData for gi.Id when one exists; otherwise it creates one
        /// from the class name, and throws NotImplementedException if that type cannot be resolved.
        /// The read-writer that fills the object is chosen from type information in the stream, not
        /// from gi.ClassName.
        /// </summary>
        private GameObjectData ReadGameObjectData(BinaryReader reader, Scene2d _scene2d, Scene2d.GameObjectInfo gi, bool addGameObject = true)
        {
            GameObjectData gObjectData = _scene2d.GetGameObjectDataByID(gi.Id);
            bool existed = false;

            if (gObjectData == null)
            {
                Type type = Helpers.GetType(gi.ClassName);
                if (type != null)
                    gObjectData = new GameObjectData(type);
                else
                    throw new NotImplementedException("Cant find type");
            }
            else
                existed = true;

            if (gObjectData.GameObject != null)
            {
                gObjectData.GameObject.Scene = _scene2d;

                if (!existed && addGameObject)
                {
                    // Only a newly created object is registered under gi.Id and added to the
                    // scene; an object that already existed keeps its current registration.
                    gObjectData.GameObject.Unregister();
                    gObjectData.GameObject.Register(gi.Id);
                    _scene2d.AddGameObject(gObjectData);
                }

                BinaryReadWriter rw = CalteRia.BinaryContentManager.Singleton.ReadTypeReader(reader);
                object obj = gObjectData.GameObject;
                rw.Read(reader, ref obj);
                rw.EndRead(reader, ref obj);
                
                // Example: while loading "Town", a new object leaves this flag unset and gets
                // "Town" as its SceneOwner. A later read with an empty SceneBeingLoaded sets the
                // flag and keeps "Town" as the owner.
                if (Scene2d.SceneBeingLoaded == "" || (existed && gObjectData.SceneOwner == ""))
                    gObjectData.HasModifiedInstanceInThisScene = true;

                if (gObjectData.SceneOwner == "" || Scene2d.SceneBeingLoaded != "")
                    gObjectData.SceneOwner = Scene2d.SceneBeingLoaded;
            }

            return gObjectData;
        }

        /// <summary>
        /// Follows the BaseScene chain until it reaches an empty name, loading each base scene and
        /// folding its objects into this one. An object whose Id is already present keeps its own
        /// options and gains only option names it lacks, while an unknown object is appended.
        /// Example: if the scene has object A with Speed, and the base has A with Speed and Hp plus
        /// object B, the result is A with the scene's Speed and the base's Hp, plus B.
        /// </summary>
        private void MergeBaseScenes(Scene2d scene)
        {
            string baseScene = scene.BaseScene;
            while (baseScene.Length > 0)
            {
                Scene2d subScene = CalteRia.Context.ContextManager.Singleton.LoadContent<Scene2d>(baseScene);
                foreach (Scene2d.GameObjectInfo gi in subScene.GameObjectPropertyList.Items)
                {
                    bool existing = false;
                    
                    for (int i = 0; i < scene.GameObjectPropertyList.Items.Count && !existing; ++i)
                    {
                        if (scene.GameObjectPropertyList.Items[i].Id == gi.Id)
                        {
                            existing = true;
                            foreach (PropertyData p in gi.InstanceOptions)
                            {
                                bool foundOption = false;
                                for (int j = 0; j < scene.GameObjectPropertyList.Items[i].InstanceOptions.Count && !foundOption; ++j)
                                {
                                    if (p.Name == scene.GameObjectPropertyList.Items[i].InstanceOptions[j].Name)
                                        foundOption = true;
                                }
                                if (!foundOption)
                                    scene.GameObjectPropertyList.Items[i].InstanceOptions.Add(p);
                            }
                        }
                    }
                    if (!existing)
                        scene.GameObjectPropertyList.Items.Add(gi);
                }

                baseScene = subScene.BaseScene;
            }
        }

        public override void Write(BinaryWriter writer, object obj)
        {
            // Cleared here so GetDendencies reports only this write.
            lastSceneDependencies.Clear();
            SyrirenObject.SerializingInstances = true;

            base.Write(writer, obj);
            Scene2d scene2d = (Scene2d)obj;

            writer.Write(scene2d.PlayfieldPath);
            writer.Write((int)scene2d.TypeOfLevel);
            writer.Write(scene2d.Offset.X);
            writer.Write(scene2d.Offset.Y);
            writer.Write(scene2d.BackgroundColor.R);
            writer.Write(scene2d.BackgroundColor.G);
            writer.Write(scene2d.BackgroundColor.B);
            writer.Write(scene2d.BackgroundColor.A);

            // Merged before the count is written so that objects inherited from base scenes are
            // counted and serialized with the rest.
            MergeBaseScenes(scene2d);

            writer.Write(scene2d.GameObjectPropertyList.Items.Count);

            //Write Normal GameObject Data
            List<Scene2d.GameObjectInfo> eliteGOs = new List<Scene2d.GameObjectInfo>();
            foreach (Scene2d.GameObjectInfo gi in scene2d.GameObjectPropertyList.Items)
            {
                writer.Write(gi.ClassName);
                writer.Write(gi.Id.ToString());

                // An object with no ObjectXML gets no class options and is written from its
                // instance options alone.
                if (gi.ObjectXML.Length > 0)
                {
                    String file;

                    //Load Elite Data
                    if (Scene2d.NormalToEliteGameObjects.ContainsKey(gi.ObjectXML))
                    {
                        // The elite copy shares the Id, class and instance options and takes
                        // missing class options from the elite JSON. It is built before gi is
                        // merged with its own class file, so it never picks up the normal class
                        // options.
                        String eliteFile = Path.GetFullPath(Environment.CurrentDirectory + @"..\..\..\..\..\Data\" + Scene2d.NormalToEliteGameObjects[gi.ObjectXML] + ".json");
                        
                        Scene2d.GameObjectInfo eliteGI = new Scene2d.GameObjectInfo();
                        eliteGI.Id = gi.Id;
                        eliteGI.ClassName = gi.ClassName;
                        eliteGI.InstanceOptions.AddRange(gi.InstanceOptions);
                        ReadGameObjectClassProperties(eliteGI, eliteFile);

                        if (CalteRia.Context.ContextManager.Singleton.EditorMode)
                            lastSceneDependencies.Add(Path.Combine("Data", Scene2d.NormalToEliteGameObjects[gi.ObjectXML]) + ".json");
                        eliteGOs.Add(eliteGI);
                    }

                    // The path is the current directory joined with a relative climb to Data, plus
                    // the name and ".json", then normalized by Path.GetFullPath. A missing file
                    // adds no options.
                    file = Path.GetFullPath(Environment.CurrentDirectory + @"..\..\..\..\..\Data\" + gi.ObjectXML + ".json");
                    ReadGameObjectClassProperties(gi, file);
                }
            }
            // All headers are written before any object data, which matches the two passes in
            // Read.
            foreach (Scene2d.GameObjectInfo gi in scene2d.GameObjectPropertyList.Items)
            {
                WriteGameObjectInfo(writer, gi);
            }

            // Unlike the normal list, elite records interleave the header and the data for each
            // object.
            writer.Write(eliteGOs.Count);

            //Write Elite GameObject Data
            foreach (Scene2d.GameObjectInfo gi in eliteGOs)
            {
                writer.Write(gi.ClassName);
                writer.Write(gi.Id.ToString());

                WriteGameObjectInfo(writer, gi);
            }

            writer.Write(scene2d.Groups.Count);
            foreach (GameObjectGroup group in scene2d.Groups)
            {
                writer.Write(group.Name);
                writer.Write(group.Difficulty);
                // Type and SpecialLayer are narrowed to a byte, so only values up to 255 survive a
                // round trip.
                writer.Write((byte)group.Type);
                writer.Write((int)group.ValidEnvironments);
                writer.Write((byte)group.SpecialLayer);
                writer.Write(group.Members.Count);
                foreach (KeyValuePair<Guid, GameObjectGroup.GroupMembership> member in group.Members)
                {
                    writer.Write(member.Key.ToString());
                    writer.Write(member.Value.optional);
                }
            }
            writer.Write(scene2d.HUDType);
            // Null music names are written as empty strings.
            writer.Write(scene2d.CustomRoomMusic != null ? scene2d.CustomRoomMusic : string.Empty);
            writer.Write(scene2d.CustomBattleMusic != null ? scene2d.CustomBattleMusic : string.Empty);
            writer.Write(scene2d.NoRoomMusic);
            writer.Write(scene2d.NoBattleClearMusic);
            writer.Write((byte)scene2d.EnvironmentType);

            SyrirenObject.SerializingInstances = false;
        }

        #region Util methods
        /// <summary>
        /// Keyed by full JSON path and holding the class options read from that file, so each file
        /// is parsed once until Reset clears the cache.
        /// </summary>
        private Dictionary<string, List<PropertyData>> classPropertyDataCache = new Dictionary<string,List<PropertyData>>();
        /// <summary>
        /// Must be assigned before any uncached JSON file is read, because
        /// ReadGameObjectClassProperties deserializes with it directly.
        /// </summary>
        public static JsonSerializer mSerializer = null;
        /// <summary>
        /// Appends the class options from the JSON at path to gi, skipping any whose name gi
        /// already has as an instance option. A missing file or a
        /// non-GameObject2d result adds nothing and is not cached.
        /// </summary>
        private void ReadGameObjectClassProperties(Scene2d.GameObjectInfo gi, string path)
        {
            if (classPropertyDataCache.ContainsKey(path))
            {
                AddClassOptions(gi, classPropertyDataCache[path]);
            }
            else
            {
                if (File.Exists(path))
                {
                    using (FileStream file = File.OpenRead(path))
                    {
                        StreamReader textfile = new StreamReader(file);
                        JsonReader reader = new JsonTextReader(textfile);
                        object tempGO = mSerializer.Deserialize(reader);
                        if (tempGO is GameObject2d)
                        {
                            AddClassOptions(gi, ((GameObject2d)tempGO).GameObjectPropertyList.ClassOptions);

                            List<PropertyData> cachedPropertyDataList = new List<PropertyData>();
                            cachedPropertyDataList.AddRange(((GameObject2d)tempGO).GameObjectPropertyList.ClassOptions);

                            // A separate list is cached, but its PropertyData items are the same
                            // objects already added to gi, and later cache hits hand those same
                            // items to other objects.
                            classPropertyDataCache.Add(path, cachedPropertyDataList); 
                        }
                        tempGO = null;
                    }
                }
            }
        }

        /// <summary>
        /// Only the instance options present on entry are compared, because instanceCount is taken
        /// before the loop; names repeated within options are all appended. Example: instance
        /// options {Speed} with class options {Speed, Hp} become {Speed, Hp}, and the instance's
        /// Speed is the one kept.
        /// </summary>
        private static void AddClassOptions(Scene2d.GameObjectInfo gi, IEnumerable<PropertyData> options)
        {
            int instanceCount = gi.InstanceOptions.Count;
            foreach (PropertyData p in options)
            {
                bool found = false;
                for (int i = 0; i < instanceCount && !found; ++i)
                {
                    if (gi.InstanceOptions[i].Name == p.Name)
                        found = true;
                }
                if (!found)
                    gi.InstanceOptions.Add(p);
            }
        }

        /// <summary>
        /// Sorts the options by name so the same set always produces the same bytes. It then builds
        /// a fresh object of gi's class, applies the options through InitProperties, and writes
        /// that object with the read-writer found for its runtime type. The state written therefore
        /// comes from gi's options, not from any live object in the scene.
        /// </summary>
        private void WriteGameObjectInfo(BinaryWriter writer, Scene2d.GameObjectInfo gi)
        {
            gi.InstanceOptions.Sort(delegate(PropertyData x, PropertyData y)
            {
                return string.Compare(x.Name, y.Name);
            });

            GameObjectData gData = null;
            Type type = Helpers.GetType(gi.ClassName);
            if (type != null)
                gData = new GameObjectData(type);
            else
                throw new NotImplementedException("Cant find type");

            if (gData.GameObject != null)
            {
                gData.GameObject.InitProperties(gi.InstanceOptions);
            }

            BinaryReadWriter rw = CalteRia.BinaryContentManager.Singleton.FindReadWriterForClassType(gData.GameObject.GetType());
            object obj = gData.GameObject;
            rw.Write(writer, obj);
            rw.EndWrite(writer, obj);

            // In editor mode each object's own dependencies, such as its animation set files, are
            // collected for GetDendencies.
            if (CalteRia.Context.ContextManager.Singleton.EditorMode)
                lastSceneDependencies.AddRange(rw.GetDendencies(obj));
        }
        #endregion
    }
}
