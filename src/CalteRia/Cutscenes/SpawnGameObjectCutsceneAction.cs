/*
 * Spawns a game object given by its path. Outside editor mode, Init registers a pool for that path
 * with the cutscene. The inherited Start later calls Spawn with the resolved position, which takes
 * an object from the pool manager and binds it to the cast. ValidateSetup reports an empty path as
 * an error. The path and pool size are stored after the base spawn fields.
 */
using CalteRia.Attributes;
using CalteRia.Context;
using CalteRia.Scene;
using System;
using System.ComponentModel;
using System.IO;
using System.Xml.Serialization;
using CalteRia.Helper;

namespace CalteRia.Cutscenes
{
    [DisplayName("Spawn Game Object")]
    public class SpawnGameObjectCutsceneAction : BasicSpawnGameObjectCutsceneAction
    {
        string _gameObjectPath = "";
        [ActorPath]
        [Category("Specific")]
        public string GameObjectPath
        {
            get { return _gameObjectPath; }
            // SpawnDescription is built from the path, so it is notified together with the path.
            set { _gameObjectPath = value; OnPropertyChanged("SpawnDescription"); OnPropertyChanged("GameObjectPath"); updateUIDisplay(); }
        }

        /// <summary>
        /// Only used in Init to size the pool.
        /// </summary>
        int _gameObjectPoolSize = 1;
        [Category("Specific")]
        public int GameObjectPoolSize
        {
            get { return _gameObjectPoolSize; }
            set { _gameObjectPoolSize = value; OnPropertyChanged("GameObjectPoolSize"); }
        }

        protected override string SpawnDescription
        {
            get
            {
                return "'" + _gameObjectPath + "'";
            }
        }

        public override void Init()
        {
            base.Init();
            // Pools are not created in editor mode, which matches the base Start, since it never
            // spawns there either.
            if (!ContextManager.Singleton.EditorMode)
            {
                // This reads CutscenePlayer, so the player must be injected before Init runs.
                CutscenePlayer.Cutscene.AddGameObjectPool(GameObjectPath, GameObjectPoolSize);
            }
        }

        public override void ValidateSetup(ContextValidator validator)
        {
            validator.CheckCondition(!String.IsNullOrEmpty(GameObjectPath), ContextValidateLogSeverity.Error, "GameObjectPath is empty.", this);
        }

        protected override void Spawn(CutsceneCast cast, Microsoft.Xna.Framework.Vector3 spawnPosition)
        {
            GameObject2d gameObject = GameObjectPoolManager.Singleton.SpawnObject(GameObjectPath, spawnPosition);

            // The object is spawned even when the cast is not a GameObjectCutsceneCast; it is then
            // simply not attached to any cast.
            GameObjectCutsceneCast goCast = cast as GameObjectCutsceneCast;
            if (goCast != null)
            {
                goCast.SetGameObject(gameObject);
            }
        }

        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            // The read order mirrors Write: the path string, then the pool size as a 32-bit
            // integer.
            GameObjectPath = reader.ReadString();
            GameObjectPoolSize = reader.ReadInt32();
        }

        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            writer.Write(GameObjectPath);
            writer.Write(GameObjectPoolSize);
        }
    }
}
