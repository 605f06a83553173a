using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CalteRia.AssetPacks;
using CalteRia.Gameplay;
using CalteRia.Graphics.Playfield;
using CalteRia.Physic;
using CalteRia.Scene;
using Xunit;
using Assert = Xunit.Assert;

namespace CalteRia.Tests
{
    /// <summary>Objects in a scene (needs the device, for the scene's own textures).</summary>
    [Collection("Device")]
    public class LevelTests
    {
        class Door : GameObject2d, ITriggerListener
        {
            public int Opened;
            public void OnTriggerSetup(Trigger trigger) { }
            public void OnTriggerChange(Trigger trigger, GameObject2d activator) => Opened++;
        }

        [Fact]
        public void Trigger_TellsItsTargetsOnce_EachTimeABodyEntersIt()
        {
            DeviceTests.EnsureDevice();
            var scene = new Scene2d();
            var door = new Door();
            scene.AddGameObject(new GameObjectData(door, true));
            var trigger = new Trigger { Zone = new Rectangle(0, 0, 32, 32) };
            trigger.Targets.Add(door.Id);
            scene.AddGameObject(new GameObjectData(trigger, true));
            var walker = new Actor2d();
            walker.Init();
            walker.BodyComponent.CollisionType = CollisionFlag.PLAYER;
            walker.BodyComponent.CollisionRect = new Rectangle(0, 0, 8, 8);
            walker.Position = new Vector3(100, 8, 0);
            scene.AddGameObject(new GameObjectData(walker, true));
            walker.Active = true;

            foreach (float x in new[] { 100f, 40f, 20f, 10f, 0f, 60f, 16f })
            {
                walker.Position = new Vector3(x, 8, 0);
                trigger.Tick(1f / 60);
            }
            Assert.Equal(2, door.Opened);
        }

        /// <summary>An object template that pools can be made of, "Test\\Crate": a crate's texture.</summary>
        internal static void WriteCrateTemplate()
        {
            string template = System.IO.Path.Combine(System.AppContext.BaseDirectory, "Content", "Actor2d", "Test", "Crate.json");
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(template));
            System.IO.File.WriteAllText(template, "{ \"$type\": \"CalteRia.GameObject.TextureGameObject, CalteRia\", \"TexturePath\": \"Level\\\\Objects\\\\Crate\" }");
        }

        [Fact]
        public void PooledObject_ComesBackReset_AtItsNewPlace_AndTheFullPoolGrows()
        {
            DeviceTests.EnsureDevice();
            WriteCrateTemplate();
            new Scene2d();
            var pools = GameObjectPoolManager.Singleton;
            pools.AddPool("Test\\Crate", 1);

            GameObject2d crate = pools.SpawnObject("Test\\Crate", new Vector3(10, 20, 0));
            Assert.Equal(new Vector3(10, 20, 0), crate.Position);
            crate.Position = new Vector3(99, 99, 0);
            crate.Unspawn();
            Assert.True(crate.Disposed);

            GameObject2d again = pools.SpawnObject("Test\\Crate", new Vector3(30, 40, 0));
            Assert.Same(crate, again);
            Assert.Equal(new Vector3(30, 40, 0), again.Position);
            Assert.True(again.Active);
            Assert.False(again.Disposed);

            GameObject2d another = pools.SpawnObject("Test\\Crate", new Vector3(0, 0, 0));
            Assert.NotSame(again, another);
            Assert.True(another.PoolObject);
        }

        [Fact]
        public void RayCast_DownTheFirstLevel_StopsOnTheFirstSolidTile()
        {
            DeviceTests.EnsureDevice();
            var scene = new Scene2d();
            scene.Playfield = CalteRia.Context.ContextManager.Singleton.LoadContent<Playfield>("Level\\Playfield\\Stage1\\Level1");
            TileLayer collision = scene.Playfield.CollisionLayer;

            Assert.True(collision.RayCast(new RayCastInfo { Start = new Vector2(100, 0), End = new Vector2(100, 179) }, out Vector2 onPlatform));
            Assert.Equal(120f, onPlatform.Y);
            Assert.True(collision.RayCast(new RayCastInfo { Start = new Vector2(20, 0), End = new Vector2(20, 179) }, out Vector2 onGround));
            Assert.Equal(160f, onGround.Y);
            Assert.False(collision.RayCast(new RayCastInfo { Start = new Vector2(20, 0), End = new Vector2(20, 100) }, out _));
        }

        [Fact]
        public void AssetPack_FromTheContentFolder_ReplacesContentOnlyWhenEnabledForContent()
        {
            DeviceTests.EnsureDevice();
            string file = System.IO.Path.Combine(System.AppContext.BaseDirectory, "Content", "AssetPacks", "Posts.json");
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(file));
            System.IO.File.WriteAllText(file, "{ \"$type\": \"CalteRia.AssetPacks.AssetPack, CalteRia\", \"Items\": [ { \"OriginalPath\": \"Level\\\\Objects\\\\Post\", \"ReplacementPath\": \"Level\\\\Objects\\\\Crate\" } ] }");
            AssetPackManager.Enabled = true;
            AssetPackManager.Create();
            var packs = AssetPackManager.Singleton;
            packs.LoadPacksFromDefaultFolder();
            AssetPack pack = Assert.Single(packs.PacksLoadedByPath.Values);
            var content = CalteRia.Context.ContextManager.Singleton;

            packs.EnablePack(pack, AssetPackEnableFlags.Sound);
            Assert.Equal(8, content.LoadContent<Texture2D>("Level\\Objects\\Post").Width);
            packs.EnablePack(pack, AssetPackEnableFlags.Content);
            Assert.Equal(16, content.LoadContent<Texture2D>("Level\\Objects\\Post").Width);
            packs.DisablePack(pack);
            Assert.Equal(8, content.LoadContent<Texture2D>("Level\\Objects\\Post").Width);
        }
    }
}
