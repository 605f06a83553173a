/*
 * Tests the content manager and the binary content format. Each test gets its own content manager
 * over a fresh temp folder with a Global subfolder. The first test loads zlib-packed JSON settings
 * and checks caching, reload and unload. The second loads a file that exists only inside a pack
 * read back from bytes. The last two check that objects saved through
 * BinaryContentManager.Singleton read back with their values, and that an unknown reader name is
 * refused. A static constructor creates the graphics device before any test runs.
 */
using System;
using System.IO;
using System.Text;
using Ionic.Zlib;
using Microsoft.Xna.Framework;
using CalteRia.BinaryContent;
using CalteRia.Data;
using CalteRia.DLC;
using Xunit;
using Assert = Xunit.Assert;

namespace CalteRia.Tests
{
    public class ContentTests
    {
        static ContentTests()
        {
            // Content types such as fonts may need a device, so the shared engine is started
            // before any manager is made.
            DeviceTests.EnsureDevice();
        }

        static SyrirenContentManager Manager(out string root)
        {
            // A new GUID per call gives every test its own root, so files written by one test
            // never satisfy a Load in another.
            root = Path.Combine(Path.GetTempPath(), "calteria-content-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(root, "Global"));
            return new SyrirenContentManager(new GameServiceContainer(), root);
        }

        [Fact]
        public void ZjsonSettings_LoadIntoTheirType_OnceWhateverTheSeparator_AndReloadFresh()
        {
            var content = Manager(out string root);
            // The C# literal yields the JSON text "Global\\MyFonts", which parses to the
            // one-backslash path Global\MyFonts checked below.
            byte[] json = Encoding.UTF8.GetBytes("{\"MaxPlayers\": 3, \"GameFontList\": \"Global\\\\MyFonts\"}");
            File.WriteAllBytes(Path.Combine(root, "Global", "EngineSettings.zjson"), ZlibStream.CompressBuffer(json));

            var settings = content.Load<EngineSettings>("Global\\EngineSettings");
            Assert.Equal(3, settings.MaxPlayers);
            Assert.Equal("Global\\MyFonts", settings.GameFontList);
            // The same instance comes back for either separator, so the cache treats "Global\" and
            // "Global/" as one asset name.
            Assert.Same(settings, content.Load<EngineSettings>("Global/EngineSettings"));
            Assert.True(content.IsAssetLoaded("Global/EngineSettings"));

            // After ForceReload the next Load returns a new object rather than the cached one.
            content.ForceReload("Global\\EngineSettings");
            Assert.NotSame(settings, content.Load<EngineSettings>("Global/EngineSettings"));
            content.UnloadAsset("Global/EngineSettings");
            Assert.False(content.IsAssetLoaded("Global\\EngineSettings"));
            // A name with no file behind it throws ContentLoadException instead of returning null.
            Assert.Throws<Microsoft.Xna.Framework.Content.ContentLoadException>(() => content.Load<EngineSettings>("Global/Missing"));
        }

        [Fact]
        public void PackedFiles_LoadWhenNotOnDisk_UntilThePackIsRemoved()
        {
            var content = Manager(out string root);
            var pack = new DLCPack { Name = "Extras", Files = { ["Global/Extra.json"] = Encoding.UTF8.GetBytes("{\"MaxPlayers\": 2}") } };
            var saved = new MemoryStream();
            // The read-writer type is passed to Save, but Load below is given only the stream, so
            // the saved bytes must identify their reader (compare the last test, which writes just
            // a reader name).
            BinaryContentManager.Singleton.Save(new BinaryWriter(saved), pack, typeof(DLCPackReadWriter));
            var read = (DLCPack)BinaryContentManager.Singleton.Load(new MemoryStream(saved.ToArray()));
            Assert.Equal(pack.Files["Global/Extra.json"], read.Files["Global/Extra.json"]);
            try
            {
                // No file is written under root, so this Load can only succeed through the pack
                // read above. "Global\Extra" resolves to the pack entry "Global/Extra.json".
                Assert.Equal(2, content.Load<EngineSettings>("Global\\Extra").MaxPlayers);
            }
            finally
            {
                // Done in finally so the pack is dropped even if the assertion fails, and later
                // tests do not find its file.
                SyrirenContentManager.RemoveDLCPack(read);
            }
            content.UnloadAsset("Global/Extra");
            // The unload clears the cached copy, so this Load has to look for the file again, and
            // with the pack gone it throws.
            Assert.Throws<Microsoft.Xna.Framework.Content.ContentLoadException>(() => content.Load<EngineSettings>("Global/Extra"));
        }

        [Fact]
        public void SerializerAssembly_WritesAndReadsBackFontsAndSceneObjects()
        {
            var font = new Graphics.Font.GameFont { TextureFilename = "Fonts\\Debug", OutlineTextureFilename = "", CharacterSpacing = 1, SpaceSize = 4, FontSize = 12 };
            font.Glyphs[65] = new Graphics.Font.FontGlyphInfo(new Rectangle(6, 24, 6, 12), new Rectangle(0, 0, 8, 14), Rectangle.Empty, 2);
            var saved = new MemoryStream();
            // A null read-writer type is passed here, and the test expects Save to still find a
            // way to write a GameFont.
            BinaryContentManager.Singleton.Save(new BinaryWriter(saved), font, null);
            var readFont = (Graphics.Font.GameFont)BinaryContentManager.Singleton.Load(new MemoryStream(saved.ToArray()));
            Assert.Equal(12, readFont.FontSize);
            Assert.Equal(new Rectangle(6, 24, 6, 12), readFont.Glyphs[65].Zone);
            Assert.Equal(2, readFont.Glyphs[65].OffsetY);

            var actor = new Actor2d { Name = "Hero", Position = new Vector3(8, 16, 0), StartActive = false, CollisionBox = new Rectangle(-4, -8, 8, 8) };
            saved = new MemoryStream();
            // A static switch, set only around this save and load. The finally puts it back to
            // false even when an assertion throws, since every test in the process sees it.
            SyrirenObject.SerializingInstances = true;
            try
            {
                BinaryContentManager.Singleton.Save(new BinaryWriter(saved), actor, null);
                var read = (Actor2d)BinaryContentManager.Singleton.Load(new MemoryStream(saved.ToArray()));
                Assert.Equal("Hero", read.Name);
                Assert.Equal(new Vector3(8, 16, 0), read.Position);
                Assert.False(read.StartActive);
                Assert.Equal(new Rectangle(-4, -8, 8, 8), read.CollisionBox);
            }
            finally
            {
                SyrirenObject.SerializingInstances = false;
            }
        }

        [Fact]
        public void BinaryContent_ReadsBackWhatItsReadWriterWrote_AndNamesAnUnknownType()
        {
            var saved = new MemoryStream();
            BinaryContentManager.Singleton.Save(new BinaryWriter(saved), new SpeedOnAxis(3, -9.5f, 12), typeof(SpeedOnAxisReadWriter));
            var speed = (SpeedOnAxis)BinaryContentManager.Singleton.Load(new MemoryStream(saved.ToArray()));
            Assert.Equal(new SpeedOnAxis(3, -9.5f, 12).ToString(), speed.ToString());

            var unknown = new MemoryStream();
            // A stream holding only a reader name that matches no read-writer makes Load throw
            // NotImplementedException, and the message names that reader.
            new BinaryWriter(unknown).Write("SyrirenSerializer.NoSuchReadWriter");
            var error = Assert.Throws<NotImplementedException>(() => BinaryContentManager.Singleton.Load(new MemoryStream(unknown.ToArray())));
            Assert.StartsWith("Reader for type SyrirenSerializer.NoSuchReadWriter not found.", error.Message);
        }
    }
}
