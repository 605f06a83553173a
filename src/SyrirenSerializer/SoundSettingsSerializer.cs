/*
 * Reads and writes the sound settings table: a master volume followed by a counted list of
 * per-sound entries. Each entry is stored as ID, volume, category, loop flag and pool size. Read
 * must consume exactly the fields Write emits, in that order, since nothing in the stream marks
 * where an entry ends. GetDendencies adds this read-writer, its source entry and the SoundCategory
 * enum name.
 */
using CalteRia.Audio;
using CalteRia.BinaryContent;
using System;
using System.IO;
using Newtonsoft;
using Newtonsoft.Json;
using System.Collections.Generic;
using Syriren;
using CalteRia;
using CalteRia.GameObject;
using CalteRia.Graphics;
using CalteRia.Graphics.Playfield;
using CalteRia.Physic;

using Microsoft.Xna.Framework;

namespace SyrirenSerializer
{
    public class SoundSettingsSerializer : BinaryReadWriter
    {
        public override string LinkedClass()
        {
            return "CalteRia.SoundSettings";
        }

        public override List<string> GetDendencies(object obj)
        {
            List<string> dependencies = base.GetDendencies(obj);

            dependencies.Add("SyrirenSerializer.SoundSettingsSerializer");
            dependencies.Add(@"Engine\System\Serializer\SoundSettingsSerializer.cs");
            dependencies.Add("CalteRia.SoundCategory");

            return dependencies;
        }

        public override void Read(BinaryReader reader, ref object obj)
        {
            if (obj == null) obj = new SoundSettings();
            SoundSettings settings = (SoundSettings)obj;

            settings.Settings.MasterVolume = reader.ReadSingle();
            // The count prefixes the entries, so a zero count leaves Sounds untouched.
            int count = reader.ReadInt32();

            for (int i = 0; i < count; ++i)
            {
                SoundSettings.SoundInfo newSoundInfo = new SoundSettings.SoundInfo();
                newSoundInfo.SoundID = reader.ReadString();
                newSoundInfo.Volume = reader.ReadSingle();
                // The category is the SoundCategory enum value stored as Int32, so renumbering its
                // members changes how existing data reads back.
                newSoundInfo.Category = (SoundCategory)reader.ReadInt32();
                newSoundInfo.Loop = reader.ReadBoolean();
                newSoundInfo.PoolSize = reader.ReadInt32();

                // Entries are appended rather than replacing the list, so reading into an object
                // that already holds sounds keeps the old entries ahead of the new ones.
                settings.Sounds.Add(newSoundInfo);
            }
        }

        public override void Write(BinaryWriter writer, object obj)
        {
            base.Write(writer, obj);

            SoundSettings settings = (SoundSettings)obj;

            writer.Write(settings.Settings.MasterVolume);
            writer.Write(settings.Sounds.Count);

            for (int i = 0; i < settings.Sounds.Count; ++i)
            {
                writer.Write(settings.Sounds[i].SoundID);
                writer.Write(settings.Sounds[i].Volume);
                writer.Write((int)settings.Sounds[i].Category);
                writer.Write(settings.Sounds[i].Loop);
                writer.Write(settings.Sounds[i].PoolSize);
            }
        }
    }
}
