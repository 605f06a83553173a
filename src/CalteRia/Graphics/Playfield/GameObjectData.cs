using System;
using System.IO;
using CalteRia.Context;
using CalteRia.Scene;
using CalteRia.Serializer;
using Newtonsoft.Json;

namespace CalteRia.Graphics.Playfield
{
    /// <summary>One object of a scene's object layer, with how the layer keeps it.</summary>
    public class GameObjectData
    {
        private const string SCENE_INSTANCE_PREFIX = "SceneInstance:";

        /// <summary>
        /// A new object from a template: an object file of the content, or "SceneInstance:" and the
        /// id of an object of the active scene, which is copied.
        /// </summary>
        public GameObjectData(string template)
        {
            GameObject2d source = template.StartsWith(SCENE_INSTANCE_PREFIX)
                ? Scene2d.Active.Registry.Resolve(Guid.Parse(template.Substring(SCENE_INSTANCE_PREFIX.Length)))
                : ContextManager.Singleton.LoadContent<GameObject2d>(template);
            GameObject = Copy(source);
            GameObject.Id = Guid.NewGuid();
            GameObject.Filename = template;
        }

        public GameObjectData(GameObject2d gameObject, bool saveable)
        {
            GameObject = gameObject;
            Saveable = saveable;
        }

        /// <summary>For a scene read from JSON, which sets the object and the flags written.</summary>
        [JsonConstructor]
        private GameObjectData()
        {
        }

        public GameObjectData(Type type)
        {
            GameObject = (GameObject2d)Activator.CreateInstance(type);
        }

        [JsonProperty]
        public GameObject2d GameObject { get; private set; }

        /// <summary>The base scene the object came from; empty for the scene's own objects.</summary>
        public string SceneOwner { get; set; } = "";

        /// <summary>Whether the object is written with the scene.</summary>
        public bool Saveable { get; set; } = true;

        /// <summary>Whether the object belongs to the pool manager.</summary>
        public bool PoolObject { get; set; }

        /// <summary>Set once the object is gone and not pooled: the layer then drops it.</summary>
        public bool ShouldBeRemoved => GameObject == null || (GameObject.Disposed && !PoolObject);

        private static GameObject2d Copy(GameObject2d source)
        {
            using (var stream = new MemoryStream())
            {
                JsonSerializerHelper.Serialize(source, stream);
                stream.Position = 0;
                JsonSerializerHelper.Deserialize(out object copy, stream, true);
                return (GameObject2d)copy;
            }
        }
    }
}
