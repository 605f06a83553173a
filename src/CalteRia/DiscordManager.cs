/*
 * Wraps an optional Discord Game SDK connection that publishes a localised rich-presence status.
 * The shared instance is created on first access to Singleton. Init opens the connection only when
 * DisableDiscord is false, Tick must then be called regularly to pump SDK callbacks, SetStatus
 * pushes a state string, and Uninit disposes the connection. Tick and SetStatus check the shared
 * _discord field for null, so they do nothing after a failed Init, a failing Tick or Uninit.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Security;
using System.Text;
using Discord;
using NLog;
using CalteRia.Data;
using CalteRia.Localisation;

namespace CalteRia
{
    public class DiscordManager
    {
        /// <summary>
        /// We don't want to be initializing discord all the time, so we're reverting back to disabled.
        /// </summary>
        public static bool DisableDiscord { get; set; } = true;

        private static NLog.Logger _log = NLog.LogManager.GetCurrentClassLogger();
        private static DiscordManager _singleton = null;
        /// <summary>
        /// Creates the instance on the first read and returns that same instance on every later
        /// read.
        /// </summary>
        public static DiscordManager Singleton
        {
            get
            {
                if (_singleton == null)
                    return _singleton = new DiscordManager();

                return _singleton;
            }
        }
        
        Discord.Discord _discord;
        public DiscordManager()
        {
            
        }

        public void Init()
        {
            if (DisableDiscord)
                return;

            try
            {
                // NoRequireDiscord lets creation go ahead without requiring the Discord client; if
                // the constructor still throws, _discord stays null and the manager stays
                // inactive.
                _discord = new Discord.Discord(EngineSettings.Singleton.DiscordClientID, (UInt64)Discord.CreateFlags.NoRequireDiscord);
            }
            catch (Exception ex)
            {
                _log.Error("DiscordManager.Init: Failed to initialize: " + ex.ToString() + " (is Discord running?)");
            }
        }

        public void Uninit()
        {
            if (_discord != null)
            {
                try
                {
                    // Errors from Dispose are swallowed so shutdown can continue, and the field is
                    // cleared either way.
                    _discord.Dispose();
                }
                catch (Exception)
                {

                }
                _discord = null;
            }                
        }
        
        /// <summary>
        /// HandleProcessCorruptedStateExceptions lets the general catch below also receive
        /// corrupted-state exceptions, such as access violations from native SDK code, on the .NET
        /// Framework.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        [SecurityCritical]
        public void Tick(float deltaTime)
        {
            if (_discord == null)
                return;

            try
            {
                _discord.RunCallbacks();
            }
            catch (Discord.ResultException ex)
            {
                _log.Error("DiscordManager.Tick: RunCallbacks failed with ResultException (Disabling Discord.): Message: " + ex.ToString() + ", Result: " + ex.Result.ToString() + " (Result ID = " + (int)(ex.Result) + ")");
                // Clearing the field turns every later Tick and SetStatus into a no-op, so one
                // failure disables Discord for the rest of the session unless Init runs again.
                _discord = null;
                return;
            }
            catch (Exception ex)
            {
                _log.Error("DiscordManager.Tick: RunCallbacks threw an exception (Disabling Discord.): " + ex.ToString());
                _discord = null;
                return;
            }
        }


        public void SetStatus(LocID status)
        {
            if (_discord == null)
                return;

            Discord.Activity activity = new Activity()
            {
                State = status.GetString(),
                Details = "",
            };
            // The outcome arrives through OnUpdateActivityFinished, which only logs results other
            // than Ok.
            _discord.GetActivityManager().UpdateActivity(activity, OnUpdateActivityFinished);
        }

        private void OnUpdateActivityFinished(Result result)
        {
            if (result != Result.Ok)
            {
                _log.Error("DiscordManager.OnUpdateActivityFinished: failed to update activity status. Result = " + result.ToString() + " (Result ID = " + (int)(result) + ")");
            }
        }
    }
}
