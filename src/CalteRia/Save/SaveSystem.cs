/*
 * Stores and restores save slots either as files under a per-platform data folder or, for cloud
 * saves while Steam runs, through Steam Remote Storage under the bare filename. Save and Load both
 * hold ThreadLock and run the base step first. They then handle only slots flagged RequestSave or
 * RequestLoad and clear those flags. Binary slots go through BinaryWriter and, while
 * SAVESYSTEM_ENCRYPT_SAVE is set, Rijndael in CBC mode under a key derived from the fields below.
 * JSON slots go through JsonSerializerHelper as they are.
 */
using Microsoft.Xna.Framework.Input;
using Newtonsoft.Json;
using NLog;
using CalteRia.Serializer;
using CalteRia.Utilities;
using SDL2;
using Steamworks;
using System;
using System.ComponentModel.Design;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace CalteRia.Save
{
    /// <summary>
    /// A Save System abstraction.
    /// </summary>
    public class SaveSystem : SaveSystemBase
    {
        private static Logger log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Save and Load both read this flag, so files written under one setting are read under the
        /// other without conversion.
        /// </summary>
        private bool SAVESYSTEM_ENCRYPT_SAVE = true;
        /// <summary>
        /// These key fields must stay the same between Encrypt and Decrypt, because each call
        /// derives the key anew from them.
        /// </summary>
        private string SAVESYSTEM_PASSPHRASE = "PASSPHRASE_PLACEHOLDER";
        private string SAVESYSTEM_SALT = "SALT_PLACEHOLDER";
        private string SAVESYSTEM_HASH_ALGO = "SHA1";
        private int SAVESYSTEM_PASSWORD_ITER = 2;
        private string SAVESYSTEM_VECTOR = "IV_PLACEHOLDER16";
        private int SAVESYSTEM_KEY_SIZE = 256;
        /// <summary>
        /// Appended straight to the platform folder; a Linux folder of /home/user/.local/share
        /// gives /home/user/.local/share/company/game/filename.
        /// </summary>
        private const string SAVESYSTEM_PATH = "/{0}/{1}/{2}";

        /// <summary>
        /// Linux tries XDG_DATA_HOME, then HOME/.local/share, then the working directory. macOS
        /// uses HOME/Library/Application Support or the working directory. Windows uses the
        /// Personal folder, created if missing, and falls back to ApplicationData when that folder
        /// is absent or fails HasWriteAccessToFolder. Any other SDL platform name throws
        /// NotSupportedException.
        /// </summary>
        private static string GetOSPath()
        {
            string osPlatform = SDL.SDL_GetPlatform();
            string settingsPath = string.Empty;
            if (osPlatform.Equals("Linux"))
            {
                /* This appears to be the most likely config home... */
                settingsPath = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
                if (string.IsNullOrEmpty(settingsPath))
                {
                    settingsPath = Environment.GetEnvironmentVariable("HOME");
                    if (string.IsNullOrEmpty(settingsPath))
                    {
                        settingsPath = ".";
                    }
                    else settingsPath = Path.Combine(settingsPath, ".local/share");
                }
            }
            else if (osPlatform.Equals("Mac OS X"))
            {
                settingsPath = Environment.GetEnvironmentVariable("HOME");
                if (string.IsNullOrEmpty(settingsPath))
                {
                    settingsPath = ".";
                }
                else settingsPath = Path.Combine(settingsPath, "Library/Application Support");
            }
            else
            {
                if(osPlatform.Equals("Windows")){
                    // Check if user has a right of write in this path as it slightly differs for the classic Windows user 
                    settingsPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.Create);
                    if (!Directory.Exists(settingsPath) || !HasWriteAccessToFolder(settingsPath))
                        settingsPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                }
                else
                {
                    throw new NotSupportedException("SDL2 platform unhandled!");
                }
            }

            return settingsPath;
        }

        /// <summary>
        /// Returns true when the folder's access-control list can be read; only
        /// UnauthorizedAccessException becomes false, and other exceptions reach the caller.
        /// </summary>
        private static bool HasWriteAccessToFolder(string folderPath)
        {
            try
            {
                // Attempt to get a list of security permissions from the folder. 
                new System.IO.DirectoryInfo(folderPath).GetAccessControl();
                return true;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }

        /// <summary>
        /// The same save maps to the bare filename in Steam Remote Storage when Steam runs and the
        /// slot is a cloud save, and to the full local path otherwise.
        /// </summary>
        private string SavedGamePath(SaveBase save)
        {
            string filename = save.Filename;
            string substr = GetOSPath() + String.Format(SAVESYSTEM_PATH, CompanyName, GameName, filename);
            if (SteamHelper.Initialized && SteamAPI.IsSteamRunning() && save.CloudSave)
            {
                substr = filename;
            }
            return substr;
        }

        /// <summary>
        /// PasswordDeriveBytes hashes passphrase and salt with SAVESYSTEM_HASH_ALGO for
        /// SAVESYSTEM_PASSWORD_ITER rounds and yields 256 / 8 = 32 key bytes. The IV must match the
        /// cipher's block size, which is 16 bytes by default for RijndaelManaged.
        /// </summary>
        protected byte[] Encrypt(byte[] mem)
        {
            byte[] InitialVectorBytes = Encoding.ASCII.GetBytes(SAVESYSTEM_VECTOR);
            byte[] SaltValueBytes = Encoding.ASCII.GetBytes(SAVESYSTEM_SALT);
            PasswordDeriveBytes password = new PasswordDeriveBytes(SAVESYSTEM_PASSPHRASE, SaltValueBytes, SAVESYSTEM_HASH_ALGO, SAVESYSTEM_PASSWORD_ITER);
            byte[] KeyBytes = password.GetBytes(SAVESYSTEM_KEY_SIZE / 8);
            RijndaelManaged RijndaelCipher = new RijndaelManaged();
            RijndaelCipher.Mode = CipherMode.CBC;
            ICryptoTransform Encryptor = RijndaelCipher.CreateEncryptor(KeyBytes, InitialVectorBytes);
            using (MemoryStream memoryStream = new MemoryStream())
            {
                using (CryptoStream cryptoStream = new CryptoStream(memoryStream, Encryptor, CryptoStreamMode.Write))
                {
                    // With the default PKCS7 padding the output is rounded up to whole 16-byte
                    // blocks, e.g. 20 bytes become 32.
                    cryptoStream.Write(mem, 0, mem.Length);
                    // Pushes the padded final block into memoryStream; without it ToArray would
                    // miss that block.
                    cryptoStream.FlushFinalBlock();
                    return memoryStream.ToArray();
                }
            }
        }


        /// <summary>
        /// Derives the same key and IV as Encrypt; the round trip depends on that.
        /// </summary>
        protected byte[] Decrypt(byte[] mem)
        {
            byte[] InitialVectorBytes = Encoding.ASCII.GetBytes(SAVESYSTEM_VECTOR);
            byte[] SaltValueBytes = Encoding.ASCII.GetBytes(SAVESYSTEM_SALT);
            PasswordDeriveBytes password = new PasswordDeriveBytes(SAVESYSTEM_PASSPHRASE, SaltValueBytes, SAVESYSTEM_HASH_ALGO, SAVESYSTEM_PASSWORD_ITER);
            byte[] KeyBytes = password.GetBytes(SAVESYSTEM_KEY_SIZE / 8);
            RijndaelManaged RijndaelCipher = new RijndaelManaged();
            RijndaelCipher.Mode = CipherMode.CBC;
            ICryptoTransform Decryptor = RijndaelCipher.CreateDecryptor(KeyBytes, InitialVectorBytes);
            using (MemoryStream memoryStream = new MemoryStream(mem))
            {
                using (CryptoStream cryptoStream = new CryptoStream(memoryStream, Decryptor, CryptoStreamMode.Read))
                {
                    // The buffer has the ciphertext's length; ReadAtLeast with throwOnEndOfStream
                    // false stops at the end of the plaintext and leaves the rest zero. A 20-byte
                    // save becomes 32 bytes, so 12 trailing zero bytes reach the slot's Read.
                    byte[] decryptedBytes = new byte[mem.Length];
                    cryptoStream.ReadAtLeast(decryptedBytes, decryptedBytes.Length, false);
                    return decryptedBytes;
                }
            }
        }

        /// <summary>
        /// The slot is reset and marked not loaded before any removal; a missing local file is
        /// simply skipped.
        /// </summary>
        protected override void DeleteSave(SaveBase save)
        {
            base.DeleteSave(save);
            save.Reset();
            save.Loaded = false;
            string savepath = SavedGamePath(save);
            if (SteamHelper.Initialized && SteamAPI.IsSteamRunning() && save.CloudSave)
            {
                SteamRemoteStorage.FileDelete(savepath);
                return;
            }
            if (File.Exists(savepath))
                File.Delete(savepath);
        }

        protected override void Save()
        {
            lock (ThreadLock)
            {
                base.Save();
                for (int i = 0; i < _saves.Count; i++)
                {
                    var save = _saves[i];
                    // Slots with SaveDisabled keep RequestSave set, because the flag is cleared
                    // only inside this branch.
                    if (save.RequestSave && !save.SaveDisabled)
                    {
                        byte[] mem = null;
                        // For JSON slots mem stays null, and that null later sends the local write
                        // to the JSON branch.
                        if (save.WriteType == SaveWriteType.Binary)
                        {
                            using (var s = new MemoryStream())
                            {
                                using (var bw = new BinaryWriter(s))
                                {
                                    save.Write(bw);
                                    mem = s.ToArray();
                                }

                            }
                        }
                        // Only binary data is encrypted; JSON is written as plain text.
                        if (SAVESYSTEM_ENCRYPT_SAVE && save.WriteType == SaveWriteType.Binary) mem = Encrypt(mem);

                        string savepath = SavedGamePath(save);
                        if (SteamHelper.Initialized && SteamAPI.IsSteamRunning() && save.CloudSave)
                        {
                            log.Info("Writing Save : " + savepath);
                            // A false result is only logged; RequestSave is still cleared below,
                            // so the write is not retried by itself.
                            if (!SteamRemoteStorage.FileWrite(savepath, mem, mem.Length))
                            {
                                log.Error("Failed writing save.");
                            }
                        }
                        else
                        {
                            // Deleting an existing file first stops the non-truncating
                            // File.OpenWrite from leaving the tail of a longer old file; for a new
                            // file the parent folder is created instead.
                            if (File.Exists(savepath))
                                File.Delete(savepath);
                            else
                            {
                                string spath = Path.GetDirectoryName(savepath);
                                if (spath.Length > 0)
                                    Directory.CreateDirectory(spath);
                            }

                            if (mem != null)
                            {
                                using (var fileStream = File.Create(savepath))
                                {
                                    using (var bw = new BinaryWriter(fileStream))
                                    {
                                        bw.Write(mem);
                                    }
                                }
                            }
                            else if(save.WriteType == SaveWriteType.Json)
                            {
                                using (var fileStream = File.OpenWrite(savepath))
                                {
                                    JsonSerializerHelper.Serialize(save, fileStream);
                                }
                            }
                        }
                        save.RequestSave = false;
                    }
                }
            }
        }

        protected override void Load()
        {
            lock (ThreadLock)
            {
                base.Load();
                for (int i = 0; i < _saves.Count; i++)
                {
                    var save = _saves[i];
                    // NetworkSave slots are skipped here and keep RequestLoad set.
                    if (save.RequestLoad && !save.NetworkSave)
                    {
                        string savepath = SavedGamePath(save);
                        bool loadStatus = false;

                        // Checks for the file in the store SavedGamePath chose, Steam Remote
                        // Storage or the local disk.
                        if( (SteamHelper.Initialized && SteamAPI.IsSteamRunning() && save.CloudSave) ? SteamRemoteStorage.FileExists(savepath) : File.Exists(savepath))
                        {
                            try
                            {
                                if (save.WriteType == SaveWriteType.Binary)
                                {
                                    byte[] bytes = null;
                                    if (save.CloudSave && SteamHelper.Initialized && SteamAPI.IsSteamRunning())
                                    {
                                        if (SteamRemoteStorage.FileExists(savepath))
                                        {
                                            // The buffer takes the size Steam reports; RequestLoad
                                            // is cleared here only once a buffer exists.
                                            int size = SteamRemoteStorage.GetFileSize(savepath);
                                            bytes = new byte[size];
                                            SteamRemoteStorage.FileRead(savepath, bytes, size);
                                        }

                                        if (bytes != null)
                                        {
                                            save.RequestLoad = false;
                                        }
                                    }
                                    else
                                    {
                                        save.RequestLoad = false;
                                        try
                                        {
                                            using (FileStream fileStream = File.Open(savepath, FileMode.Open))
                                            {
                                                using (BinaryReader reader = new BinaryReader(fileStream))
                                                {
                                                    bytes = reader.ReadBytes((int)reader.BaseStream.Length);
                                                }
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            // Read exceptions are passed to Fail.Throw as "Type :
                                            // message".
                                            Fail.Throw($"{ex.GetType().Name} : {ex.Message}");
                                        }
                                    }

                                    if (bytes != null)
                                    {
                                        // Decrypts whenever SAVESYSTEM_ENCRYPT_SAVE is set, as
                                        // Save did for binary data; Read gets 0 as its version and
                                        // its result becomes Loaded.
                                        if (SAVESYSTEM_ENCRYPT_SAVE) bytes = Decrypt(bytes);

                                        using (MemoryStream memory = new MemoryStream(bytes))
                                        {
                                            using (BinaryReader reader = new BinaryReader(memory))
                                            {
                                                loadStatus = save.Read(reader, 0);
                                            }
                                        }
                                    }
                                }
                                else if (save.WriteType == SaveWriteType.Json)
                                {
                                    object oSave = null;

                                    using (var fileStream = File.OpenRead(savepath))
                                    {
                                        JsonSerializerHelper.Deserialize(out oSave, fileStream, false);
                                    }

                                    // The new object replaces the slot in _saves and save now
                                    // points to it, so Loaded and DoneLoading below act on the new
                                    // object.
                                    if (oSave != null)
                                    {
                                        save = (SaveBase)oSave;
                                        save.Used = true;
                                        save.Loaded = true;
                                        loadStatus = true;
                                        _saves[i] = save;
                                    }
                                }
                            }
                            catch(Exception e)
                            {
                                // A failure while reading, decrypting or parsing resets the slot
                                // and leaves loadStatus false.
                                log.Error("Loading saved game - "+e.Message+" "+e.StackTrace);
                                save.Reset();
                            }
                        }
                        // Runs for every requested slot even when no file exists, so Loaded
                        // becomes false and DoneLoading is still called.
                        save.Loaded = loadStatus;
                        save.DoneLoading();
                        save.RequestLoad = false;
                    }
                }
            }
        }
    }
}
