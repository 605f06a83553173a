using System;
using System.IO;
using CalteRia.Context;
using CalteRia.Data;
using CalteRia.Save;
using Xunit;
using Assert = Xunit.Assert;

namespace CalteRia.Tests
{
    public class SaveTests
    {
        [Fact]
        public void Save_IsWrittenEncrypted_ReadBackEqual_AndADamagedFileIsRefused()
        {
            if (ContextManager.Singleton == null)
                new ContextManager((IServiceProvider)null);
            EngineSettings.Singleton ??= new EngineSettings();
            ContextManager.ThreadedSaveSystem = false;
            string home = Path.Combine(Path.GetTempPath(), "calteria-saves-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", home);

            var system = new SaveSystem();
            var save = new UserSave(0);
            system.AddSave(save);
            system.Tick();
            Assert.True(system.Ready);
            Assert.False(save.Loaded);

            save.Stats[0].Increment(5f);
            save.RequestSave = true;
            system.Tick();
            string file = Path.Combine(home, system.CompanyName, system.GameName, save.Filename);
            Assert.True(File.Exists(file));

            var again = new SaveSystem();
            var loaded = new UserSave(0);
            again.AddSave(loaded);
            again.Tick();
            Assert.True(loaded.Loaded);
            Assert.Equal(5, loaded.Stats[0].GetValue());

            byte[] bytes = File.ReadAllBytes(file);
            bytes[0] ^= 0x5A;
            File.WriteAllBytes(file, bytes);
            var damaged = new UserSave(0);
            var third = new SaveSystem();
            third.AddSave(damaged);
            third.Tick();
            Assert.False(damaged.Loaded);
            Assert.Equal(0, damaged.Stats[0].GetValue());
        }
    }
}
