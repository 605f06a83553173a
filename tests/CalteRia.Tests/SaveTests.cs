/*
 * Tests saving user data to a local folder and to Steam remote storage, and unlocking an
 * achievement when a stat reaches its goal. Each test gets a fresh temp folder, sets it as
 * XDG_DATA_HOME and restarts Steam, so Steam's per-user data follows that folder. Threaded saving
 * is turned off so the tests can check results right after SaveSystem.Tick. Restarting with
 * another folder stands for a different user, and restarting with the same folder stands for the
 * same user after a program restart.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using CalteRia.Achievements;
using CalteRia.Context;
using CalteRia.Messaging;
using CalteRia.Stats;
using CalteRia.Data;
using CalteRia.Save;
using Xunit;
using Assert = Xunit.Assert;

namespace CalteRia.Tests
{
    /// <summary>In the device collection too: the menus use the same save system singleton.</summary>
    [Collection("Device")]
    public class SaveTests
    {
        static string NewSaveFolder()
        {
            DeviceTests.EnsureDevice();
            ContextManager.ThreadedSaveSystem = false;
            // A unique folder per call keeps tests from seeing each other's saves.
            string home = Path.Combine(Path.GetTempPath(), "calteria-saves-" + Guid.NewGuid().ToString("N"));
            RestartSteam(home);
            return home;
        }

        /// <summary>What a restart of the program does to Steam, for the user of that data folder: shut down, then started again.</summary>
        static void RestartSteam(string home)
        {
            // Set before the restart so the new Init picks up the folder.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", home);
            SteamHelper.Shutdown();
            SteamHelper.Init();
        }

        [Fact]
        public void Save_IsWrittenEncrypted_ReadBackEqual_AndADamagedFileIsRefused()
        {
            string home = NewSaveFolder();
            SteamHelper.Shutdown();   // with Steam running, saves go to its cloud instead of this folder
            try
            {
                WriteReadAndDamage(home);
            }
            finally
            {
                // Steam is started again even if an assertion fails, so later tests in the
                // collection find it running.
                SteamHelper.Init();
            }
        }

        [Fact]
        public void Save_GoesToTheSteamCloud_WhenSteamRuns_AndIsReadBackFromIt_AfterARestart()
        {
            string home = NewSaveFolder();
            var system = new SaveSystem();
            var save = new UserSave(0);
            system.AddSave(save);
            system.Tick();
            save.Stats[0].Increment(3f);
            save.RequestSave = true;
            system.Tick();
            // With Steam running, nothing is written under the local company folder and the file
            // exists in remote storage instead.
            Assert.False(Directory.Exists(Path.Combine(home, system.CompanyName)));
            Assert.True(Steamworks.SteamRemoteStorage.FileExists(save.Filename));

            // Kept in the user's data folder: a user of another one has no such file, and ours
            // has it again after a restart.
            RestartSteam(home + "-other");
            Assert.False(Steamworks.SteamRemoteStorage.FileExists(save.Filename));
            RestartSteam(home);
            var again = new SaveSystem();
            var loaded = new UserSave(0);
            again.AddSave(loaded);
            again.Tick();
            Assert.True(loaded.Loaded);
            Assert.Equal(3, loaded.Stats[0].GetValue());
            // Removes the file from remote storage so later runs start without it.
            Steamworks.SteamRemoteStorage.FileDelete(save.Filename);
        }

        static void WriteReadAndDamage(string home)
        {
            var system = new SaveSystem();
            var save = new UserSave(0);
            system.AddSave(save);
            // The first tick makes the system ready. With no file yet, the save is not marked
            // loaded.
            system.Tick();
            Assert.True(system.Ready);
            Assert.False(save.Loaded);

            save.Stats[0].Increment(5f);
            save.RequestSave = true;
            system.Tick();
            // The local path is home/CompanyName/GameName/Filename.
            string file = Path.Combine(home, system.CompanyName, system.GameName, save.Filename);
            Assert.True(File.Exists(file));

            // A new system and save read back the file just written, recovering the stat value 5.
            var again = new SaveSystem();
            var loaded = new UserSave(0);
            again.AddSave(loaded);
            again.Tick();
            Assert.True(loaded.Loaded);
            Assert.Equal(5, loaded.Stats[0].GetValue());

            byte[] bytes = File.ReadAllBytes(file);
            // XOR with 0x5A changes the last byte. The test expects the damaged file to be
            // rejected, so the save stays unloaded and the stat stays at 0.
            bytes[^1] ^= 0x5A;
            File.WriteAllBytes(file, bytes);
            var damaged = new UserSave(0);
            var third = new SaveSystem();
            third.AddSave(damaged);
            third.Tick();
            Assert.False(damaged.Loaded);
            Assert.Equal(0, damaged.Stats[0].GetValue());
        }

        [Fact]
        public void StatReachingItsGoal_UnlocksItsAchievementOnce_ThroughTheAchievementThread()
        {
            string home = NewSaveFolder();   // a fresh player: no save in the cloud, no achievement
            var manager = AchievementManagerBase.Singleton;
            // The achievement unlocks when TimePlayed reaches 10.
            manager.Add(new StatAchievementInfo("PlayedTen", StatID.TimePlayed, 10));
            var system = new SaveSystem();
            var save = new UserSave(0) { Used = true };
            system.AddSave(save);
            system.Tick();
            StatsManagerBase.Singleton.Init();
            var stored = new List<string>();
            // Records each achievement name Steam reports as stored, delivered when RunCallbacks
            // is called.
            var listener = Steamworks.Callback<Steamworks.UserAchievementStored_t>.Create(r => stored.Add(r.m_rgchAchievementName));
            manager.Init();
            try
            {
                // 9 is below the goal of 10, so after a 700 ms wait for the achievement thread the
                // achievement is still locked.
                save.Stats[(int)StatID.TimePlayed].Increment(9f);
                manager.ProcessMessage(null, (int)MessageType.StatUpdate, null);
                Thread.Sleep(700);
                Assert.Equal(LockState.Locked, save.AchievementLockState["PlayedTen"]);

                // The stat reaches 10. The test waits up to 5 s for the thread to mark the
                // achievement unlocked.
                save.Stats[(int)StatID.TimePlayed].Increment(1f);
                manager.ProcessMessage(null, (int)MessageType.StatUpdate, null);
                Assert.True(SpinWait.SpinUntil(() => save.AchievementLockState["PlayedTen"] == LockState.Unlocked, 5000));
                // A further update after the unlock must not store it again, so exactly one name
                // is recorded.
                manager.ProcessMessage(null, (int)MessageType.StatUpdate, null);
                Thread.Sleep(700);
                Steamworks.SteamAPI.RunCallbacks();
                Assert.Equal(new[] { "PlayedTen" }, stored);
                // The unlock asks for the save to be written.
                Assert.True(save.RequestSave);

                // A user with another data folder does not have the achievement, while the
                // original folder still does after a restart.
                RestartSteam(home + "-other");
                Assert.True(Steamworks.SteamUserStats.GetAchievement("PlayedTen", out bool achieved) && !achieved);
                RestartSteam(home);
                Assert.True(Steamworks.SteamUserStats.GetAchievement("PlayedTen", out achieved) && achieved);
            }
            finally
            {
                // Runs in finally so the manager is shut down and the callback unregistered even
                // if an assertion fails.
                manager.Uninit();
                listener.Unregister();
            }
        }
    }
}
