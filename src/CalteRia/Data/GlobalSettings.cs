using System.IO;
using System.ComponentModel;
using System.Xml.Serialization;

using CalteRia.Context;
using CalteRia.Attributes;
using CalteRia.Helper;

namespace CalteRia.Data
{
    [SyrirenSerializable]
    public abstract class GlobalSettings
    {
        [Browsable(false)]
        [XmlIgnore]
        protected string Filename { get; set; }

        public virtual void GameLoaded()
        { }

        public virtual void EditorLoaded()
        { }

        /// <summary>
        /// Loads the settings asset by bare name from the Global folder, then runs game setup.
        /// ContextManager.Singleton must exist. The return type is the base class, so callers cast
        /// to T.
        /// </summary>
        public static GlobalSettings CreateOrLoad<T>(string filename) where T : GlobalSettings, new()
        {
            // Loads global content like settings through the global content manager.
            string filepath = PathManager.AddContentManagerPath(Path.Combine("Global", filename)) + ".zjson";

            /* Use global context instead of level specific */
            ContextManager.Singleton.UseGlobalContentManager = true;
            T obj = ContextManager.Singleton.LoadContent<T>("Global" + Path.DirectorySeparatorChar + filename);
            // The flag is on only around this load, so later content goes through the level
            // context again.
            ContextManager.Singleton.UseGlobalContentManager = false;
            // Filename is hidden and XmlIgnore rather than loaded data, so it is set here.
            obj.Filename = filename;

            // Run game-specific setup when not in the editor.
            if (!ContextManager.Singleton.EditorMode)
            {
                // Only outside the editor; EditorLoaded is not called from here.
                obj.GameLoaded();
            }

            return obj;
        }
    }


}
