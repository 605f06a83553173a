/*
 * Serializes a menu as a list of child headers followed by each child's body. Each header gives a
 * class name and an id string. Each body is written by the read-writer for that child's type, and
 * on reading, the reader for each body is picked from the stream. The static
 * SyrirenObject.SerializingInstances flag stays raised for the whole pass, so nested menu object
 * read-writers also handle their own children. In editor mode Write collects the children's
 * dependencies, and GetDendencies reports them until Reset clears them.
 */
using CalteRia.Menu;
using CalteRia.BinaryContent;
using System;
using System.IO;
using System.Collections.Generic;
using CalteRia;
using CalteRia.Graphics;
using CalteRia.Graphics.Animations;
using Microsoft.Xna.Framework;
using CalteRia.Context;

namespace SyrirenSerializer
{
    public class GameMenuReadWriter : BinaryReadWriter
    {
        /// <summary>
        /// Filled by Write in editor mode, and emptied both by Reset and at the start of each
        /// Write.
        /// </summary>
        private List<string> lastSceneDependencies = new List<string>();
        public override string LinkedClass()
        {
            return ("CalteRia.GameMenu");
        }

        public override List<string> GetDendencies(object obj)
        {
            List<string> dependencies = base.GetDendencies(obj);
            dependencies.Add("SyrirenSerializer.GameMenuReadWriter");
            dependencies.Add(@"Engine\System\Serializer\GameMenuSerializer.cs");
            dependencies.Add("SyrirenSerializer.MenuObjectReadWriter");
            dependencies.Add(@"Engine\System\Serializer\MenuObjectSerializer.cs");
            dependencies.AddRange(lastSceneDependencies);
            return (dependencies);
        }

        public override void Reset()
        {
            lastSceneDependencies.Clear();
        }

        public override void Read(BinaryReader reader, ref object obj)
        {
            SyrirenObject.SerializingInstances = true;

            if (obj == null)
                obj = new GameMenu();
            GameMenu data = (GameMenu)obj;

            // Create children
            int size = reader.ReadInt32();
            GameMenu.MenuObjectPropertyList childList = new GameMenu.MenuObjectPropertyList();
            for (int i = 0; i < size; ++i)
            {
                GameMenu.MenuObjectInfo objInfo = new GameMenu.MenuObjectInfo();
                objInfo.ClassName = reader.ReadString();
                // Ids are stored in string form, so the Guid constructor parses them back.
                objInfo.Id = new Guid(reader.ReadString());
                childList.Items.Add(objInfo);
            }
            // All headers are read before any body, matching Write, which emits every header and
            // then every body.
            foreach (GameMenu.MenuObjectInfo objInfo in childList.Items)
            {
                MenuObject child = (MenuObject)GameMenu.CreateObject(objInfo.ClassName, Vector2.Zero, false);
                data.Add(child);
                // The child is added to the menu and registered under its stored id before its
                // body is read.
                child.Register(objInfo.Id);
                // The reader for each body comes from the stream, not from the header's class
                // name.
                BinaryReadWriter readWriter = BinaryContentManager.Singleton.ReadTypeReader(reader);
                object readTarget = child;
                readWriter.Read(reader, ref readTarget);
                readWriter.EndRead(reader, ref readTarget);
            }

            SyrirenObject.SerializingInstances = false;
            
        }


        public override void Write(BinaryWriter writer, object obj)
        {
            lastSceneDependencies.Clear();
            SyrirenObject.SerializingInstances = true;
            base.Write(writer, obj);
            GameMenu data = (GameMenu)obj;

            // Create children
            writer.Write(data.GameObjectPropertyList.Items.Count);
            // Copies the entries in their original order, so the bodies written next line up with
            // the headers.
            GameMenu.MenuObjectPropertyList sortedList = new GameMenu.MenuObjectPropertyList();
            foreach (GameMenu.MenuObjectInfo objInfo in data.GameObjectPropertyList.Items)
            {
                writer.Write(objInfo.ClassName);
                writer.Write(objInfo.Id.ToString());
                sortedList.Items.Add(objInfo);
            }
            foreach (GameMenu.MenuObjectInfo objInfo in sortedList.Items)
            {
                // Children are rebuilt from the class name and stored Options rather than taken
                // from live instances.
                MenuObject childObj = (MenuObject)GameMenu.CreateObject(objInfo.ClassName, Vector2.Zero, false);
                childObj.InitProperties(objInfo.Options);
                BinaryReadWriter childReadWriter = BinaryContentManager.Singleton.FindReadWriterForClassType(childObj.GetType());
                object lastObj = childObj;
                childReadWriter.Write(writer, lastObj);
                childReadWriter.EndWrite(writer, lastObj);
                if(ContextManager.Singleton.EditorMode)
                    lastSceneDependencies.AddRange(childReadWriter.GetDendencies(lastObj));
            }
            SyrirenObject.SerializingInstances = false;
        }
    }
}
