/*
 * Extends the 2D game object read-writer for menu objects, adding their children while the static
 * SyrirenObject.SerializingInstances flag is set. The child section follows the menu format: a
 * count, then a class name and id string per child, then each child's body. Each body is written
 * by that child's read-writer and read back by the reader chosen from the stream. Both sides must
 * see the same flag value, or the child section is written but not read, or read but never
 * written.
 */
using CalteRia.Menu;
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
    public class MenuObjectReadWriter : GameObject2dReadWriter
    {
        public override string LinkedClass()
        {
            return ("CalteRia.MenuObject");
        }

        public override List<string> GetDendencies(object obj)
        {
            List<string> dependencies = base.GetDendencies(obj);
            dependencies.Add("SyrirenSerializer.MenuObjectReadWriter");
            dependencies.Add(@"Engine\System\Serializer\MenuObjectSerializer.cs");
            // Also reports the dependencies that Write has collected on the object in editor mode.
            dependencies.AddRange(((MenuObject)obj).Dependencies);
            return (dependencies);
        }

        public override void Read(BinaryReader reader, ref object obj)
        {
            if (obj == null)
                obj = new MenuObject();
            // The base fields come first in the stream, before any child section.
            base.Read(reader, ref obj);
            MenuObject data = (MenuObject)obj;

            if (SyrirenObject.SerializingInstances)
            {
                // Create children
                int size = reader.ReadInt32();
                GameMenu.MenuObjectPropertyList childList = new GameMenu.MenuObjectPropertyList();
                for (int i = 0; i < size; ++i)
                {
                    GameMenu.MenuObjectInfo objInfo = new GameMenu.MenuObjectInfo();
                    objInfo.ClassName = reader.ReadString();
                    objInfo.Id = new Guid(reader.ReadString());
                    childList.Items.Add(objInfo);
                }
                foreach (GameMenu.MenuObjectInfo objInfo in childList.Items)
                {
                    MenuObject child = (MenuObject)GameMenu.CreateObject(objInfo.ClassName, Vector2.Zero, false);
                    // Children are attached to this object as their parent, whereas the menu
                    // reader adds them to the menu. Each is registered under its stored id before
                    // its body is read.
                    child.SetParent(data);
                    child.Register(objInfo.Id);
                    BinaryReadWriter readWriter = BinaryContentManager.Singleton.ReadTypeReader(reader);
                    object readTarget = child;
                    readWriter.Read(reader, ref readTarget);
                    readWriter.EndRead(reader, ref readTarget);
                }
            }
            else
            {
            }
        }


        public override void Write(BinaryWriter writer, object obj)
        {
            base.Write(writer, obj);
            MenuObject data = (MenuObject)obj;
            if (SyrirenObject.SerializingInstances)
            {
                writer.Write(data.ChildPropertyList.Items.Count);
                for (int i = 0; i < data.ChildPropertyList.Items.Count; ++i)
                {
                    writer.Write(data.ChildPropertyList.Items[i].ClassName);
                    writer.Write(data.ChildPropertyList.Items[i].Id.ToString());
                }

                for (int i = 0; i < data.ChildPropertyList.Items.Count; ++i)
                {
                    MenuObject childObj;
                    // Without serialized data, children are rebuilt from their class names and
                    // Options. With it, live Children are used by index, which needs Children to
                    // match ChildPropertyList in order and to hold at least as many entries.
                    if (data.SerializedData == null)
                    {
                        childObj = (MenuObject)GameMenu.CreateObject(data.ChildPropertyList.Items[i].ClassName, Vector2.Zero, false);
                        childObj.InitProperties(data.ChildPropertyList.Items[i].Options);
                    }
                    else
                        childObj = (MenuObject)data.Children[i];
                    BinaryReadWriter childReadWriter = BinaryContentManager.Singleton.FindReadWriterForClassType(childObj.GetType());
                    object lastObj = childObj;
                    childReadWriter.Write(writer, lastObj);
                    childReadWriter.EndWrite(writer, lastObj);
                    // Dependencies are appended without clearing, so repeated writes in editor
                    // mode keep adding to the list.
                    if(ContextManager.Singleton.EditorMode)
                        data.Dependencies.AddRange(childReadWriter.GetDendencies(lastObj));
                }
            }
            else
            {
            }
        }
    }
}
