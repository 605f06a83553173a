/*
 * Wraps a Texture2D that the context manager loads by file name, and records when it was loaded so
 * this can be compared against the raw PNG's write time on disk. The path constructor loads the
 * texture before calling Init.
 */
using Microsoft.Xna.Framework.Graphics;
using CalteRia.Context;
using CalteRia.Messaging;
using System;
using System.IO;

namespace CalteRia.Graphics
{
    public class ReloadableTexture : SyrirenObject
    {
        public Texture2D Texture { get; private set; }

        protected override void AddMessageLinks()
        {
            base.AddMessageLinks();
        }

        private string _filename = "";
        private DateTime _lastUpdate = DateTime.Now;

        public ReloadableTexture()
        {
        }

        public ReloadableTexture(string path)
        {
            _filename = path;
            LoadTexture();
            Init();
        }

        private void LoadTexture()
        {
            Texture = ContextManager.Singleton.LoadContent<Texture2D>(_filename);
            _lastUpdate = DateTime.Now;
        }

        public override void ProcessMessage(SyrirenObject sender, int messageType, MessageExtraInfo param)
        {
            base.ProcessMessage(sender, messageType, param);
        }

        private bool NeedsRefresh()
        {
            if (SyrirenContentManager.RawDataMode)
            {
                // In raw data mode the source is RawDataPath, a separator, the file name and
                // ".png", so "hero" resolves to RawDataPath/hero.png.
                string path = SyrirenContentManager.RawDataPath + Path.DirectorySeparatorChar + _filename + ".png";
                if (File.Exists(path))
                {
                    FileInfo fileInfo = new FileInfo(path);
                    // A refresh is reported only when the file was written after the last load;
                    // outside raw mode, or with no file, the result is false.
                    return fileInfo.LastWriteTime > _lastUpdate;
                }
            }
            return false;
        }
    }
}
