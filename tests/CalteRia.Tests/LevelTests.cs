/*
 * Tests for objects in a scene: a trigger zone notifying a listener, the object pool reusing and
 * growing, and JSON levels written into the build output's Content folder and then played as a
 * stage. The played levels cover a cutscene, an animation and a body falling onto a platform.
 * Other tests ray-cast the shipped collision layer and let an asset pack swap a texture. Each test
 * first makes sure the device exists, either directly or through MenuTests.Setup inside the
 * helpers, because the scene loads its own textures. WriteCrateTemplate is internal so that the
 * network tests can write the same crate template.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CalteRia.AssetPacks;
using CalteRia.Gameplay;
using CalteRia.Graphics.Playfield;
using CalteRia.Physic;
using CalteRia.Scene;
using CalteRia.Stages;
using Xunit;
using Assert = Xunit.Assert;

namespace CalteRia.Tests
{
    /// <summary>Objects in a scene (needs the device, for the scene's own textures).</summary>
    [Collection("Device")]
    public class LevelTests
    {
        /// <summary>
        /// Listener target for the trigger test; it does nothing on setup and counts each change it
        /// is told about.
        /// </summary>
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
            // The trigger names its targets by Id, so the door is reached through the scene rather
            // than held by the trigger.
            trigger.Targets.Add(door.Id);
            scene.AddGameObject(new GameObjectData(trigger, true));
            var walker = new Actor2d();
            walker.Init();
            walker.BodyComponent.CollisionType = CollisionFlag.PLAYER;
            walker.BodyComponent.CollisionRect = new Rectangle(0, 0, 8, 8);
            walker.Position = new Vector3(100, 8, 0);
            scene.AddGameObject(new GameObjectData(walker, true));
            walker.Active = true;

            // Only the x position changes. The 8-wide body overlaps the 32-wide zone at 20, 10, 0
            // and 16, and is outside it at 100, 40 and 60. That makes two separate entries (at 20
            // and at 16), which is the count asserted below.
            foreach (float x in new[] { 100f, 40f, 20f, 10f, 0f, 60f, 16f })
            {
                walker.Position = new Vector3(x, 8, 0);
                // Only the trigger is ticked, once per position, so each overlap check sees
                // exactly one walker position.
                trigger.Tick(1f / 60);
            }
            Assert.Equal(2, door.Opened);
        }

        /// <summary>An object template that pools can be made of, "Test\\Crate": a crate's texture.</summary>
        internal static void WriteCrateTemplate()
        {
            // The template lives under Content/Actor2d, with "Test/Crate" below it matching the
            // pool name "Test\\Crate" used by the pool tests.
            string template = System.IO.Path.Combine(System.AppContext.BaseDirectory, "Content", "Actor2d", "Test", "Crate.json");
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(template));
            // "$type" selects the class the template deserialises into; TexturePath is a content
            // path with escaped backslashes.
            System.IO.File.WriteAllText(template, "{ \"$type\": \"CalteRia.GameObject.TextureGameObject, CalteRia\", \"TexturePath\": \"Level\\\\Objects\\\\Crate\" }");
        }

        [Fact]
        public void PooledObject_ComesBackReset_AtItsNewPlace_AndTheFullPoolGrows()
        {
            DeviceTests.EnsureDevice();
            WriteCrateTemplate();
            // The scene is created only for what its constructor sets up; the reference itself is
            // not kept.
            new Scene2d();
            var pools = GameObjectPoolManager.Singleton;
            // The pool starts with one crate, so the third spawn below has to make a new object.
            pools.AddPool("Test\\Crate", 1);

            GameObject2d crate = pools.SpawnObject("Test\\Crate", new Vector3(10, 20, 0));
            Assert.Equal(new Vector3(10, 20, 0), crate.Position);
            // The crate is moved away before it is unspawned, so the check on the next spawn shows
            // the position is set anew rather than kept.
            crate.Position = new Vector3(99, 99, 0);
            crate.Unspawn();
            Assert.True(crate.Disposed);

            GameObject2d again = pools.SpawnObject("Test\\Crate", new Vector3(30, 40, 0));
            Assert.Same(crate, again);
            Assert.Equal(new Vector3(30, 40, 0), again.Position);
            Assert.True(again.Active);
            Assert.False(again.Disposed);

            // The single pooled crate is in use again, so this spawn grows the pool with a fresh
            // object that is still flagged as a pool object.
            GameObject2d another = pools.SpawnObject("Test\\Crate", new Vector3(0, 0, 0));
            Assert.NotSame(again, another);
            Assert.True(another.PoolObject);
        }

        /// <summary>A level of the test stage on the shipped playfield, with a camera and the objects given, played as a stage.</summary>
        static Scene2d PlayTestLevel(string name, string objects)
        {
            // The file name equals the level name, inside the "Test" stage directory that the
            // StageData below points to.
            string level = System.IO.Path.Combine(System.AppContext.BaseDirectory, "Content", "Test", name + ".json");
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(level));
            // The camera entry is always first and is followed by ", " before objects. The objects
            // argument must therefore hold at least one JSON entry, or the list ends with a
            // dangling comma.
            System.IO.File.WriteAllText(level, "{ \"$type\": \"CalteRia.Scene.Scene2d, CalteRia\", \"PlayfieldPath\": \"Level\\\\Playfield\\\\Stage1\\\\Level1\", \"GameObject2dList\": [ "
                + "{ \"GameObject\": { \"$type\": \"CalteRia.Scene.GameCamera2d, CalteRia\", \"Name\": \"Camera\" } }, " + objects + " ] }");
            MenuTests.Setup();
            StageList.Singleton.SwitchToStage(new StageData { Name = "Test", Directory = "Test", Levels = { name } }, true);
            // Settle's result must be a Stage; its loaded level is what callers search by object
            // name.
            return Assert.IsType<Stage>(ContextTests.Settle()).Level;
        }

        /// <summary>
        /// A level on the shipped playfield with one actor, "Hero", above the platform, whose
        /// animation set has two animations (Idle, Attack); played as the program plays a stage.
        /// </summary>
        static Actor2d PlayHeroLevel()
        {
            // Idle is listed first and Attack second, which is why the animation test expects
            // Attack to have the id 1.
            System.IO.File.WriteAllText(System.IO.Path.Combine(System.AppContext.BaseDirectory, "Content", "2d", "Animations", "Menu", "Common", "Icons", "Hero.json"),
                "{ \"TextureFilenames\": [ \"IconsTexture\" ], \"Animations\": [ { \"Name\": \"Idle\", \"Frames\": [ { \"Rect\": \"0 0 12 12\", \"Duration\": 1.0 } ] }, { \"Name\": \"Attack\", \"Frames\": [ { \"Rect\": \"0 0 12 12\", \"Duration\": 1.0 } ] } ] }");
            // Position is given as a string "x, y, z"; y 60 places the hero above the platform
            // that the ray-cast test finds at y 120.
            Scene2d level = PlayTestLevel("Actors", "{ \"GameObject\": { \"$type\": \"CalteRia.Actor2d, CalteRia\", \"Name\": \"Hero\", \"AnimationSet\": \"2d\\\\Animations\\\\Menu\\\\Common\\\\Icons\\\\Hero\", \"Position\": \"100, 60, 0\" } }");
            return (Actor2d)level.GameObject2dList.Find(o => o.GameObject.Name == "Hero").GameObject;
        }

        [Fact]
        public void Cutscene_OfALoadedLevel_ShowsItsDialogLine_ThenGoesOnToItsNextAction()
        {
            // Fixed GUIDs tie each action's "Cast" to an entry of "Casting": the first is the
            // dialog box, the second the hero.
            const string box = "11111111-1111-1111-1111-111111111111", hero = "22222222-2222-2222-2222-222222222222";
            Scene2d level = PlayTestLevel("Talk", "{ \"GameObject\": { \"$type\": \"CalteRia.Cutscenes.CutscenePlayer, CalteRia\", \"Name\": \"Talk\", \"PlayOnStart\": true, \"Cutscene\": { "
                + "\"Casting\": [ { \"$type\": \"CalteRia.Cutscenes.DialogCutsceneCast, CalteRia\", \"ID\": \"" + box + "\", \"Position\": \"40, 20, 0\", \"BoxSize\": \"240, 24\", \"TextOffset\": \"8, 6\", \"LineOffset\": \"0, 12\" }, "
                + "{ \"$type\": \"CalteRia.Cutscenes.CutsceneCast, CalteRia\", \"ID\": \"" + hero + "\" } ], "
                + "\"Actions\": [ { \"$type\": \"CalteRia.Cutscenes.DialogAction, CalteRia\", \"Cast\": \"" + box + "\", \"TextID\": { \"ID\": \"mnuNetworkGameFull\" }, \"Duration\": 0.5 }, "
                + "{ \"$type\": \"CalteRia.Cutscenes.SetHorizontalFlipCutsceneAction, CalteRia\", \"Cast\": \"" + hero + "\", \"IsFlipped\": true } ] } } }");
            var player = (CalteRia.Cutscenes.CutscenePlayer)level.GameObject2dList.Find(o => o.GameObject.Name == "Talk").GameObject;
            var dialog = (CalteRia.Cutscenes.DialogCutsceneCast)player.Cutscene.Casting[0];

            // After ten frames the 0.5-duration dialog action is expected to still be running, so
            // the flip has not happened yet.
            ContextTests.Frames(10);
            // The expected text is looked up from the same id, so the check does not depend on the
            // active language.
            Assert.Equal(new[] { new CalteRia.Localisation.LocID("mnuNetworkGameFull").GetString() }, dialog.Dialog.Lines);
            Assert.False(player.Cutscene.Casting[1].HorizontalFlipped);

            // The line's time is over: the next action runs, and the cutscene ends.
            ContextTests.Frames(40);
            Assert.True(player.Cutscene.Casting[1].HorizontalFlipped);
            Assert.False(player.IsPlaying);
        }

        [Fact]
        public void Actor_OfALoadedLevel_PlaysTheAnimationItNames()
        {
            Actor2d hero = PlayHeroLevel();
            hero.PlayAnimation("Attack");
            ContextTests.Frames(1);
            Assert.Equal("Attack", hero.Animator.CurrentAnimationName);
            // 1 is Attack's position in the animation set file written by PlayHeroLevel.
            Assert.Equal(1, hero.Animator.CurrentAnimationID);
        }

        [Fact]
        public void Actor_OfALoadedLevel_FallsOntoThePlatformBelow_AndStays()
        {
            Actor2d hero = PlayHeroLevel();
            // Gravity as game code gives it; the level does the rest.
            hero.BodyComponent.Displacement.Acceleration = new Vector3(0, 600, 0);
            hero.BodyComponent.Displacement.MaxSpeed = new Vector3(0, 300, 0);
            ContextTests.Frames(120);
            // The hero starts at y 60 and ends at y 120, the platform top that the ray cast at x
            // 100 reports, with x unchanged.
            Assert.Equal(new Vector3(100, 120, 0), hero.Position);
        }

        [Fact]
        public void RayCast_DownTheFirstLevel_StopsOnTheFirstSolidTile()
        {
            DeviceTests.EnsureDevice();
            var scene = new Scene2d();
            // The playfield is loaded on its own, without playing a stage, to reach its collision
            // layer.
            scene.Playfield = CalteRia.Context.ContextManager.Singleton.LoadContent<Playfield>("Level\\Playfield\\Stage1\\Level1");
            TileLayer collision = scene.Playfield.CollisionLayer;

            // At x 100 the first solid tile below y 0 is the platform at 120; at x 20 there is no
            // platform, so the ray reaches the ground at 160.
            Assert.True(collision.RayCast(new RayCastInfo { Start = new Vector2(100, 0), End = new Vector2(100, 179) }, out Vector2 onPlatform));
            Assert.Equal(120f, onPlatform.Y);
            Assert.True(collision.RayCast(new RayCastInfo { Start = new Vector2(20, 0), End = new Vector2(20, 179) }, out Vector2 onGround));
            Assert.Equal(160f, onGround.Y);
            // This ray stops at y 100, above the ground at x 20, so it finds nothing.
            Assert.False(collision.RayCast(new RayCastInfo { Start = new Vector2(20, 0), End = new Vector2(20, 100) }, out _));
        }

        [Fact]
        public void AssetPack_FromTheContentFolder_ReplacesContentOnlyWhenEnabledForContent()
        {
            DeviceTests.EnsureDevice();
            string file = System.IO.Path.Combine(System.AppContext.BaseDirectory, "Content", "AssetPacks", "Posts.json");
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(file));
            // The pack maps the 8-pixel-wide Post texture to the 16-pixel-wide Crate texture, and
            // the widths below tell which one loaded.
            System.IO.File.WriteAllText(file, "{ \"$type\": \"CalteRia.AssetPacks.AssetPack, CalteRia\", \"Items\": [ { \"OriginalPath\": \"Level\\\\Objects\\\\Post\", \"ReplacementPath\": \"Level\\\\Objects\\\\Crate\" } ] }");
            // Enabled is set before Create, and Create runs before the Singleton is read.
            AssetPackManager.Enabled = true;
            AssetPackManager.Create();
            var packs = AssetPackManager.Singleton;
            packs.LoadPacksFromDefaultFolder();
            // Exactly one pack must have been loaded from the folder; Single fails otherwise.
            AssetPack pack = Assert.Single(packs.PacksLoadedByPath.Values);
            var content = CalteRia.Context.ContextManager.Singleton;

            // Enabled only for sound, the pack leaves textures alone, so Post still loads at width
            // 8.
            packs.EnablePack(pack, AssetPackEnableFlags.Sound);
            Assert.Equal(8, content.LoadContent<Texture2D>("Level\\Objects\\Post").Width);
            packs.EnablePack(pack, AssetPackEnableFlags.Content);
            Assert.Equal(16, content.LoadContent<Texture2D>("Level\\Objects\\Post").Width);
            // Once disabled, Post loads as the original 8-wide texture again.
            packs.DisablePack(pack);
            Assert.Equal(8, content.LoadContent<Texture2D>("Level\\Objects\\Post").Width);
        }
    }
}
