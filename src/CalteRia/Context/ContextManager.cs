/*
 * Drives the game's active screens, called contexts, as a stack, and moves between them through a
 * fade-out, load, optional wait and fade-in sequence run from Tick. A fading switch records the
 * target and starts the fade; when the fade reports fully faded out, Tick starts the load, either
 * inline or on a background loader thread, and when that thread has stopped Tick runs DoneLoading
 * to pick the next step. At startup, background threads fill the global content manager, audio,
 * pool objects and a reflection cache, each setting one bit of a shared preload state. Context
 * loading pauses those threads through a volatile suspend flag. Render draws the current context
 * into off-screen targets and composes post and display shaders, the fade, UI, popup and on-screen
 * messages.
 */
using CalteRia.Graphics.Resource;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

using NLog;

using CalteRia.AssetPacks;
using CalteRia.Controller;
using CalteRia.Data;
using CalteRia.DLC;
using CalteRia.Graphics;
using CalteRia.Graphics.Animations;
using CalteRia.Graphics.FX;
using CalteRia.Graphics.Shaders;
using CalteRia.Helper;
using CalteRia.Input;
using CalteRia.Messaging;
using CalteRia.Networking;
using CalteRia.Profiler;
using CalteRia.Scene;
using CalteRia.Menu;
using CalteRia.Save;
using CalteRia.Audio;
using CalteRia.Localisation;
using CalteRia.Player;
using CalteRia.Stages;
using CalteRia.Utilities;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CalteRia.Context
{
    public class ContextManager
    {
        /// <summary>
        /// Only stored and exposed through the EditorOption property; nothing in this class reads
        /// it.
        /// </summary>
        public enum EditorOptionType
        {
            None = 0,
            ShowDificultyGroup = 1
        }

		public enum LoadingAnimType
		{
			Normal
		}

        /// <summary>
        /// Steps of a context switch. A fading switch sets FadeOut, DoneLoading chooses
        /// WaitOnInput, DelayEnd or FadeIn, and Tick returns to None once the fade-in completes.
        /// ShowBackground is never assigned here.
        /// </summary>
        public enum LoadingState
        {
            FadeOut = 0,
            ShowBackground = 1,
            WaitOnInput = 2,
            DelayEnd = 3,
            FadeIn = 4,
            None = 5
        };

        /// <summary>
        /// Each stage owns one bit, so the stages can finish in any order and be tested
        /// independently; Finished is 1|2|4|8|16|32 = 63, reached only when every bit is set.
        /// </summary>
        [FlagsAttribute]
        public enum PreloadingState
        {
            Nothing = 0,
            JsonFiles = 1,
            Audio = 2,
            PoolManager = 4,
            GlobalAsset = 8,
            Reflection = 16,
            CustomPreloaders = 32,
            Finished = JsonFiles | Audio | PoolManager | GlobalAsset | Reflection | CustomPreloaders
        }
        

        /// <summary>
        /// One entry of the context stack: the context, the content manager its assets load into,
        /// and the name it was loaded from.
        /// </summary>
        private class ContextInfo
        {
            /// <summary>
            /// Comes from StartNewContentManager. With Constants.ONECONTENTMANAGER this is the
            /// shared global manager, which KillCurrentContext then leaves loaded.
            /// </summary>
            public SyrirenContentManager Content = null;
            public Context Context = null;
            public string Path = "";
		}

        /// <summary>
        /// A timed on-screen message. Id lets a later DisplayMessage replace the text of an
        /// existing entry instead of adding another one.
        /// </summary>
        private class LogMessage
        {
            public string Id;
            /// <summary>
            /// Counted down by Tick in deltaTime units; the entry is removed once it reaches zero
            /// or below.
            /// </summary>
            public float Timer;
            public string Message;
		}

		private static Logger _log = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// When false, SwitchToContext loads the context inline on the calling thread instead of
		/// starting the "Context Loader" thread.
		/// </summary>
		public static bool ThreadedLoad { get; set; } = true;
        public static bool ThreadedSaveSystem { get; set; } = true;

		/// <summary>
		/// Set by whichever constructor ran last and returned by the static Singleton property.
		/// </summary>
		private static ContextManager _singleton = null;

        /// <summary>
        /// Created in Init at game resolution with PreserveContents. The context draws into this
        /// target when a post shader is set, and it is then drawn through that shader into the
        /// display target.
        /// </summary>
        private static RenderTarget2D _postRenderTarget = null;
        /// <summary>
        /// The final composed frame. Render draws it to the current target, through the display
        /// shader when one is set and enabled.
        /// </summary>
        private static RenderTarget2D _displayRenderTarget = null;

        private static Viewport _contextRenderViewport;
        private static Matrix _contextRenderProjection;

        protected bool _shouldRenderLoading;
        protected GameMenu _savingIconHUD;
        /// <summary>
        /// Kept at 3 while the save system is saving, then counted down by Tick; RenderUI shows the
        /// saving icon while it is above zero.
        /// </summary>
        private float _saveIconDisplayTimer;

        protected float _displayShaderTimer;

        /// <summary>
        /// Counts frames in which the context was rendered. On the tenth such frame
        /// HidePlatformSplash is called, and it is not called again.
        /// </summary>
        private int _delayHideSplash = 10;
        protected Popup _popup;

        /// <summary>
        /// The context stack. The last entry is the current context; entries below it stay loaded
        /// but unfocused after an additive switch.
        /// </summary>
        private List<ContextInfo> _contextInfo = new List<ContextInfo>();
        private ContextInfo CurrentContextInfo
        {
            get
            {
                if (_contextInfo.Count > 0)
                    return _contextInfo[_contextInfo.Count - 1];

                return null;
            }
        }

        /// <summary>
        /// Name of the context to load next. LoadContext clears it at the end of a non-preload
        /// load, which is what ContextLoaded checks; an empty name makes a load return focus to the
        /// context underneath.
        /// </summary>
        protected string _nextContext = "";
        /// <summary>
        /// A different context requested while a load is already running. It is started by
        /// DoneLoading or by Tick as soon as loading allows.
        /// </summary>
        protected string _delayedNextContext = "";
        protected LoadingState _loadingState = LoadingState.None;

        /// <summary>
        /// True for an additive switch: the new context is pushed on top of the current one, which
        /// only loses focus, instead of the stack being cleared.
        /// </summary>
        private bool _shouldAdd = false;
        /// <summary>
        /// Set by an explicit fade-out such as Exit, so that reaching FadedOut in Tick does not
        /// also start a context switch.
        /// </summary>
        private bool _requestFadeOut = false;

        protected Animator2d _loadingAnimation = new Animator2d();
        protected LoadingAnimType _loadingAnimType;
        /// <summary>
        /// When set, DoneLoading waits in WaitOnInput until this controller presses its menu-accept
        /// action before finishing.
        /// </summary>
        private MenuController _loadingController = null;
        private int _continueLocID = -1;

        /// <summary>
        /// Countdown set from GameInfoBase.FakeSyncDelay after a networked load. HandleGameSync
        /// does nothing else until it has run out.
        /// </summary>
        private float _fakeGameSyncDelay = 0;
        /// <summary>
        /// Set to 15 * 1000 when a client requests sync and lowered by deltaTime each call; below
        /// zero, with no import ready, the session is disconnected.
        /// </summary>
        private float _gameSyncTimeOut = 0;
        private bool _requestedGameSync = false;
        private bool _waitForGameSync = false;

        private bool _exiting = false;
        /// <summary>
        /// Set by DoneLoading outside editor mode. It keeps Loading true for one more Tick, or for
        /// as long as the state stays DelayEnd, in which case Tick calls DoneLoading again.
        /// </summary>
        private bool _justDoneLoading = false;
        /// <summary>
        /// Set while a context is loading. The preload threads poll it between items and sleep
        /// until it clears, so they do not compete with the load.
        /// </summary>
        private volatile bool _suspendGlobalLoading = false;

        /// <summary>
        /// The background context loader. Tick treats a Stopped thread as a finished load, and
        /// Render skips drawing the context while this field is non-null.
        /// </summary>
        private Thread _loadingThread = null;

        public bool DisplayShaderEnabled { get; set; } = true;

        public int LoadingText { get; set; } = -1;

        private List<Thread> mGlobalLoadingThreads = new List<Thread>();
        /// <summary>
        /// Compared with the current thread in LoadContent and UnloadContent to route assets to the
        /// global content manager.
        /// </summary>
        private Thread _globalLoadingThread = null;

        private Game _game = null;
        private IServiceProvider _services = null;
        
        /// <summary>
        /// Default for the LoadContent overloads that take no global flag; true sends their loads
        /// to the global content manager.
        /// </summary>
        private volatile bool _useGlobalContentManager = false;

        /// <summary>
        /// Written only under _preloadingStateLock by OR-ing in one stage bit. It is read without
        /// the lock by polling loops, so it is volatile.
        /// </summary>
        private volatile PreloadingState _preloadingState = PreloadingState.Nothing;
        /// <summary>
        /// Preload threads end at about the same time, so each adds its stage flag under this
        /// lock and none is lost.
        /// </summary>
        private readonly object _preloadingStateLock = new object();

        /// <summary>
        /// Contexts built by Preload and waiting to be pushed. LoadContext takes an entry out when
        /// the same name is next loaded.
        /// </summary>
        private Dictionary<string, ContextInfo> preloadedContext = new Dictionary<string, ContextInfo>();
        private string preloadContext = string.Empty;

        /// <summary>
        /// Captured by the Game constructor and used by IsInMainThread. The service-provider
        /// constructor leaves it null.
        /// </summary>
        private Thread mainThread = null;

        /// <summary>
        /// Used for a running game: records the main thread, starts with the per-context content
        /// managers, and creates the name list of assets to preload globally.
        /// </summary>
        public ContextManager(Game game)
        {
            _singleton = this;

            mainThread = Thread.CurrentThread;

            _game = game;
            _services = game.Services;

            UseGlobalContentManager = false;

            PreloadedGlobalAssetsNames = new Dictionary<string, Type>();
        }

        /// <summary>
        /// A lighter setup that keeps only the service provider. The game, main thread and preload
        /// asset list are not set, and StartNewContentManager then builds managers from these
        /// services.
        /// </summary>
        public ContextManager(IServiceProvider services)
        {
            _singleton = this;

            _services = services;
        }

        public static ContextManager Singleton
        {
            get { return _singleton; }
        }

        public PreloadingState PreloadState
        {
            get { return _preloadingState; }
        }

        protected virtual bool DelayLoadingEnd
        {
            // The load end is held while any network player is not ready to play or while this
            // client still waits for game sync.
            get { return !NetworkManagerBase.Singleton.EveryoneReadyToPlay | _waitForGameSync; }
        }

        /// <summary>
        /// A hook for subclasses. While it is true, HandleGameSync returns false after the fake
        /// delay has run out.
        /// </summary>
        protected virtual bool DelayGameSync
        {
            get { return false; }
        }

        public IShader PostShader { get; set; }
        public IShaderData PostShaderData { get; set; }
        public IDisplayShader DisplayShader { get; set; }
        public IDisplayShaderData DisplayShaderData { get; set; }
        public bool HasCustomRenderPass
        {
            get
            {
                return CurrentContext?.HasCustomRenderPass ?? false;
            }
        }

        public string NextContext
        {
            get { return _nextContext; }
		}

		public LoadingAnimType LoadingType
		{
			get { return _loadingAnimType; }
			set { _loadingAnimType = value; }
		}

		public Context CurrentContext
        {
            get { return CurrentContextInfo?.Context ?? null; }
        }

        public int ContextCount
        {
            get { return _contextInfo.Count; }
        }

        public bool FreezeContext { get; set; }

        public bool Loading
        {
            get
            {
                // True while a load is in progress: the state is neither None nor DelayEnd,
                // DoneLoading has just run, or the loader thread is alive. DelayEnd alone does not
                // count, which lets Tick start a delayed switch in that state.
                return (_loadingState != LoadingState.None && (_loadingState != LoadingState.DelayEnd) || _justDoneLoading) ||
                   (_loadingThread != null && _loadingThread.IsAlive);
            }
        }

        public IServiceProvider Services
        {
            get { return _services; }
        }

        public LoadingState State
        {
            get { return _loadingState; }
        }

        public SyrirenContentManager ContentManager
        {
            get
            {
                // Assets load into the top context's content manager, or into the global one when
                // the stack is empty, as during Init.
                return CurrentContextInfo?.Content ?? GlobalContentManager;
            }
        }

        public string CurrentContextPath
        {
            get
            {
                return CurrentContextInfo?.Path ?? "";
            }
        }

        public string CurrentContextNameStripped
        {
            get
            {
                return Helpers.SimplifyContextName(CurrentContextPath);
            }
        }

        public bool ContextLoaded
        {
            get { return _nextContext == ""; }
        }

        public Popup Popup
        {
            get { return _popup; }
        }

        public bool EditorMode { get; set; }
        public EditorOptionType EditorOption { get; set; }
        
        public bool Serializing { get; set; }

        public SyrirenContentManager GlobalContentManager { get; set; } = null;

        public bool UseGlobalContentManager
        {
            get { return _useGlobalContentManager; }
            set
            {
                _useGlobalContentManager = value;
            }
        }

        /// <summary>
        /// Exit sets _exiting, and the caller is expected to quit once the fade has fully covered
        /// the screen.
        /// </summary>
        public bool ShouldExit { get { return _exiting && (Fadestate == FadeState.FadedOut); } }
        public FadeState Fadestate { get { return _fadeFX.Fadestate; } }
        public bool Ready { get { return Fadestate == FadeState.FadedIn; } }

        public bool FrameChanged { get; set; }

        public bool SustainCurrentLoopingSounds
        {
            get
            {
                // No looping sounds are kept over while a load is in progress.
                if (Loading)
                {
                    return false;
                }

                // An exception thrown by the context is logged and counted as false instead of
                // being passed to the caller.
                try
                {
                    return CurrentContext?.SustainCurrentLoopingSounds ?? false;
                }
                catch (Exception e)
                {
                    _log.Error("SustainCurrentLoopingSounds: " + e.Message);
                }

                return false;
            }
        }

        /// <summary>
        /// Asset names, with the type each is loaded as, that LoadGlobalContent puts into the
        /// global content manager at startup.
        /// </summary>
        public Dictionary<string, Type> PreloadedGlobalAssetsNames { get; set; }

        private List<LogMessage> _messages = new List<LogMessage>();
        private object _messageLock = new object();
        private object _assetRegistryLock = new object();

        public bool IsInMainThread
        {
            get { return mainThread == Thread.CurrentThread; }
        }

        public void StartPreLoadingGlobalAssets()
        {
            // The preload is skipped in editor mode and once any stage has reported its bit.
            if (EditorMode || _preloadingState != PreloadingState.Nothing)
            {
                return;
            }

            // Each of the five built-in stages runs on its own background thread at below-normal
            // priority. Pool objects and global content wait on these threads for the JSON stage.
            foreach(var action in new Action[] {
                PreloadAudio,
                CacheJsonFiles,
                CacheReflectionInfo,
                PreloadPoolObjects,
                LoadGlobalContent
            })
            {
                Thread t = new System.Threading.Thread(action.Invoke);
                t.Priority = System.Threading.ThreadPriority.BelowNormal;
                t.IsBackground = true;
                t.Name = $"Preload : {action.Method.Name}";
                mGlobalLoadingThreads.Add(t);
                t.Start();
            }

            bool customPreloaders = false;
            // The preloaders are counted under the lock that each one takes when it ends, so none
            // can see the count reach zero before every one of them is counted.
            lock (_preloadingStateLock)
            {
                // Any class in the calling assembly that implements IPreloadable is created with
                // its parameterless constructor and run on its own thread through PreloadCustom.
                foreach (var type in Helpers.GetLoadableTypes(Assembly.GetCallingAssembly()))
                {
                    if (type.IsClass && typeof(IPreloadable).IsAssignableFrom(type))
                    {
                        customPreloaders = true;
                        IPreloadable preloadable = (IPreloadable)Activator.CreateInstance(type);

                        Thread t = new System.Threading.Thread(PreloadCustom);
                        t.Priority = System.Threading.ThreadPriority.BelowNormal;
                        t.IsBackground = true;
                        t.Name = $"Preload : {type.Name}";
                        mGlobalLoadingThreads.Add(t);
                        ++preloadCustomCount;
                        t.Start(preloadable);
                    }
                }

                // With no custom preloaders no thread would ever set this bit, so it is set here,
                // or Finished could never be reached.
                if (!customPreloaders)
                {
                    _preloadingState |= PreloadingState.CustomPreloaders;
                }
            }
        }

        /// <summary>
        /// Number of custom preloaders still running. It is changed only under
        /// _preloadingStateLock, and the last one to end sets the CustomPreloaders bit.
        /// </summary>
        private volatile int preloadCustomCount = 0;
        private void PreloadCustom(object preloadable)
        {
            ((IPreloadable)preloadable).Preload();
            lock (_preloadingStateLock)
            {
                --preloadCustomCount;
                if (preloadCustomCount == 0)
                    _preloadingState |= PreloadingState.CustomPreloaders;
            }
        }

        private void PreloadAudio()
        {
            // Marks this thread as a loading thread for the framework's threading checks. Every
            // preload and loader entry point does the same first.
            Microsoft.Xna.Framework.Threading.SetThreadType(Microsoft.Xna.Framework.Threading.Type.Loading);

            AudioManagerBase.Singleton.Init();
            lock (_preloadingStateLock)
                _preloadingState |= PreloadingState.Audio;
            _log.Info("Audio all preloaded.");
        }

        private void CacheJsonFiles()
        {
            Microsoft.Xna.Framework.Threading.SetThreadType(Microsoft.Xna.Framework.Threading.Type.Loading);

            GlobalContentManager.CacheJsonFiles();
            lock (_preloadingStateLock)
                _preloadingState |= PreloadingState.JsonFiles;
            _log.Info("PRELOAD : json files preloaded.");
        }
        
        private void PreloadPoolObjects()
        {
            Microsoft.Xna.Framework.Threading.SetThreadType(Microsoft.Xna.Framework.Threading.Type.Loading);

            // Pool preloading needs the cached JSON files, so it polls every 10 ms until
            // CacheJsonFiles has set its bit.
            while ((_preloadingState & PreloadingState.JsonFiles) == PreloadingState.Nothing)
            {
                Thread.Sleep(10);
            }

            try
            {
                // Preload returns the created objects. The loop only gives a context load a chance
                // to suspend this thread between them.
                var list = GameObjectPoolManager.Preload();
                foreach (var go in list)
                {
                    while (_suspendGlobalLoading)
                    {
                        Thread.Sleep(10);
                    }
                }
            }
            catch (Exception e)
            {
                _log.Error("An error occured while preloading one pool object: {0}\n Stack : {1}", e.Message, e.StackTrace);
                // The error is logged and rethrown, so the PoolManager bit is not set.
                throw;
            }

            lock (_preloadingStateLock)
                _preloadingState |= PreloadingState.PoolManager;
            _log.Info("PRELOAD : pool object all allocated.");
        }
		
		/// <summary>
		/// The assemblies that CacheReflectionInfo scans for game object types.
		/// </summary>
		public static Assembly[] GetAssemblyList()
		{
			return new [] { Assembly.GetExecutingAssembly(), Assembly.GetEntryAssembly() };
		}

        /// <summary>
        /// A hook for subclasses; this base version returns the active scene whatever id is given.
        /// </summary>
        public virtual Scene2d GetSceneByID(byte id)
        {
            return Scene2d.Active;
        }

        private void CacheReflectionInfo()
        {
            Microsoft.Xna.Framework.Threading.SetThreadType(Microsoft.Xna.Framework.Threading.Type.Loading);

			// Every non-dynamic type in those assemblies that derives from GameObject2d gets a
			// reflection cache entry.
			var query = from a in GetAssemblyList()
						where !a.IsDynamic
						from t in Helpers.GetLoadableTypes(a)
						where t.IsSubclassOf(typeof(GameObject2d))
						select t;
            foreach (var type in query)
			{
				// Pauses in 50 ms steps between types while a context load has global loading
				// suspended.
				while (_suspendGlobalLoading)
					Thread.Sleep(50);

				SyrirenObject.InitReflectionCache(type);
			}

            lock (_preloadingStateLock)
                _preloadingState |= PreloadingState.Reflection;
            _log.Info("PRELOAD : reflection cache preloaded.");
        }
        
        private void LoadGlobalContent()
        {
            Microsoft.Xna.Framework.Threading.SetThreadType(Microsoft.Xna.Framework.Threading.Type.Loading);
			
            while ((_preloadingState & PreloadingState.JsonFiles) == PreloadingState.Nothing)
            {
                Thread.Sleep(10);
            }

            // One delegate per asset type to the generic LoadContent, so reflection runs once per
            // distinct type. For example, ten texture entries and two sound entries build two
            // delegates.
            var loaderTypeCache = new Dictionary<Type, Func<string, bool, bool, object>>();
            foreach (var kvp in PreloadedGlobalAssetsNames)
            {
                while (_suspendGlobalLoading)
                {
                    Thread.Sleep(50);
                }
				
                try
                {
                    Func<string, bool, bool, object> loadDel = null;
                    if (!loaderTypeCache.TryGetValue(kvp.Value, out loadDel))
                    {
                        // The type array selects the (string, bool, bool) overload of LoadContent,
                        // which is then closed over the asset's type.
                        var loadMethod = GetType().GetMethod(nameof(LoadContent), new Type[] { typeof(string), typeof(bool), typeof(bool) });
                        loadMethod = loadMethod.MakeGenericMethod(kvp.Value);
                        loadDel = (Func<string, bool, bool, object>)Delegate.CreateDelegate(typeof(Func<string, bool, bool, object>), this, loadMethod);
                        loaderTypeCache[kvp.Value] = loadDel;
                    }
                    // Loaded with global set to true, so the asset goes into the global content
                    // manager.
                    loadDel(kvp.Key, true, false);
                }
                catch (Exception e)
                {
					// Walks the chain while the inner exception is a TargetInvocationException, to
					// reach the one raised by the loader through the delegate; the original
					// exception is still rethrown after logging.
					while (e != null && e.InnerException is TargetInvocationException)
						e = e.InnerException;

					_log.Error("An error occurred while loading asset '{0}' with loader of type '{1}'", kvp.Key, kvp.Value, e);
                    throw;
                }
            }

            // The DLC load happens only after every listed global asset has loaded, and before the
            // GlobalAsset bit is set.
            DLCManager.Singleton.Load();

            lock (_preloadingStateLock)
                _preloadingState |= PreloadingState.GlobalAsset;
            _globalLoadingThread = null;
            _log.Info("PRELOAD : global assets loaded");
        }
        
        public T LoadContent<T>(string path, bool global, bool forceReload = false)
        {
            // Doubled backslashes become single before normalising, so both forms of a path name
            // the same asset.
            var normPath = PathManager.NormalizePath(path.Replace("\\\\", "\\"));
            // An asset counts as global when it is in the preload list or already loaded globally,
            // so a context load finds that copy instead of loading a second one into its own
            // manager.
            bool isPreloaded = PreloadedGlobalAssetsNames != null && (PreloadedGlobalAssetsNames.ContainsKey(normPath) || GlobalContentManager.IsAssetLoaded(normPath));

            SyrirenContentManager theContentManager = ContentManager;

            // The global manager is used when asked for, when the asset is already global, or when
            // the caller is the global loading thread; otherwise the current context's manager, or
            // the global one when no context is loaded.
            if (global || isPreloaded || Thread.CurrentThread == _globalLoadingThread)
            {
                theContentManager = GlobalContentManager;
            }

            if(forceReload)
            {
                // Drops the cached asset first, so the Load below reads it from storage again.
                theContentManager.ForceReload(normPath);
            }

            return (T)(object)theContentManager.Load<T>(normPath);
		}

		public T ForceLoadContent<T>(string assetPath)
		{
			// Uses the manager chosen by UseGlobalContentManager and forces a reload.
			return LoadContent<T>(assetPath, UseGlobalContentManager, true);
		}

		public T LoadContent<T>(string assetPath)
		{
			return LoadContent<T>(assetPath, UseGlobalContentManager);
		}

		public T LoadReloadableAsset<T>(IReloadableAssetUser owner, string assetPath, bool isReload) where T : IReloadableAsset
		{
			// The owner is not used; isReload decides whether the asset is reloaded.
			return LoadContent<T>(assetPath, UseGlobalContentManager, isReload);
        }

        public void UnloadContent(string assetPath)
        {
            // Uses the same global-or-context test as LoadContent, so an asset is unloaded from
            // the manager that LoadContent would have put it into.
            var normPath = PathManager.NormalizePath(assetPath.Replace("\\\\", "\\"));
            bool isPreloaded = PreloadedGlobalAssetsNames != null && (PreloadedGlobalAssetsNames.ContainsKey(normPath) || GlobalContentManager.IsAssetLoaded(normPath));

            if (UseGlobalContentManager || isPreloaded || Thread.CurrentThread == _globalLoadingThread)
            {
                GlobalContentManager.UnloadAsset(assetPath);
            }
            else
            {
                ContentManager.UnloadAsset(assetPath);
            }
        }
        
        private SyrirenContentManager StartNewContentManager()
        {
            // With a single content manager every context shares the global one, and
            // KillCurrentContext does not unload it.
            if (Constants.ONECONTENTMANAGER)
            {
                return GlobalContentManager;
            }

            if (_game != null)
            {
                return new SyrirenContentManager(_game.Services, "Content");
            }

            return new SyrirenContentManager(_services, "Content");
        }
        
        /// <summary>
        /// Must run after the graphics device and GlobalContentManager exist, since it creates
        /// render targets and loads the saving HUD through LoadContent.
        /// </summary>
        public virtual void Init()
        {
            var res = EngineSettings.Singleton.GameResolution;

            _postRenderTarget = new RenderTarget2D(Renderer.Singleton.GraphicsDevice, (int)res.X, (int)res.Y, false, SurfaceFormat.Color, DepthFormat.Depth24, 0, RenderTargetUsage.PreserveContents);
            _displayRenderTarget = new RenderTarget2D(Renderer.Singleton.GraphicsDevice, (int)res.X, (int)res.Y, false, SurfaceFormat.Color, DepthFormat.Depth24, 0, RenderTargetUsage.PreserveContents);

            _contextRenderViewport = new Viewport(0, 0, (int)res.X, (int)res.Y);
            // An orthographic projection with its origin at the top left and y pointing down. The
            // -1 z scale flips depth for the depth buffer.
            _contextRenderProjection = Matrix.CreateOrthographicOffCenter(0, res.X, res.Y, 0, 0, 1) * Matrix.CreateScale(1, 1, -1);

            // Starting in FadeOut means the first switch to reach FadedOut in Tick loads its
            // context.
            _loadingState = LoadingState.FadeOut;

            _savingIconHUD = LoadContent<GameMenu>("Menu\\Project\\SavingHUD");
            _savingIconHUD.Init();
            _savingIconHUD.Reset();

            _loadingAnimation.SetPosition(res / 2);
            _loadingAnimation.Visible = false;

            _shouldRenderLoading = false;
            _loadingAnimType = LoadingAnimType.Normal;

            _popup = new Popup();
            _popup.Init();
            _popup.Reset();
        }

		public virtual void Uninit()
		{
            // The preload and loader threads are background threads, which .NET cannot abort:
            // shutdown does not wait for them, and they end with the process.
            mGlobalLoadingThreads.Clear();

            // Pops every context on the stack and unloads the content managers each one owns.
            KillCurrentContext(true);
        }

        /// <summary>
        /// Chooses the step after a load, in priority: start a switch requested during the load,
        /// wait for the player to confirm, hold in DelayEnd for network readiness, or start the
        /// fade-in.
        /// </summary>
        protected void DoneLoading(float deltaTime)
        {
            if (!EditorMode)
            {
                // Keeps Loading true for the next Tick, where Tick either repeats DoneLoading
                // while in DelayEnd or clears this flag.
                _justDoneLoading = true;
            }

            if(!string.IsNullOrEmpty(_delayedNextContext))
            {
                SwitchToContext(_delayedNextContext, 1, Color.Black);
                _delayedNextContext = "";
            }
            else if (_loadingController != null)
            {
                _loadingState = LoadingState.WaitOnInput;
            }
            else if (DelayLoadingEnd)
            {
                // Tick calls DoneLoading again on each frame in DelayEnd, so sync is retried until
                // DelayLoadingEnd turns false and the fade-in starts.
                HandleGameSync(deltaTime);
                _loadingState = LoadingState.DelayEnd;
            }
            else
            {
                StartContextFadeIn();
                RequestFadeIn(0.3f);

                _loadingAnimation.Visible = false;
                _shouldRenderLoading = false;
            }

            // Sent on every call, including each repeated call made while waiting in DelayEnd.
            MessageSystem.Singleton.SendMessage(null, (int)MessageType.LoadingFinished, null);
        }

        /// <summary>
        /// The load counts as finished only once the loading animation is hidden or has played to
        /// its end.
        /// </summary>
        public virtual bool TickCutsceneFinished(float deltaTime)
        {
            return !_loadingAnimation.Visible || _loadingAnimation.Finished;
        }

        public virtual void Tick(float deltaTime)
        {
            DebugLevelSelect.Singleton.Tick(deltaTime);
            DebugSaveGameEditor.Singleton.Tick(deltaTime);
            DebugMultiplayerMenu.Singleton.Tick(deltaTime);
            CheatManager.Singleton.Tick(deltaTime);

            _displayShaderTimer += deltaTime;

            // The tick right after DoneLoading does nothing else. In DelayEnd it keeps retrying
            // DoneLoading; in any other state it clears the flag.
            if (_justDoneLoading)
            {
                if (_loadingState == LoadingState.DelayEnd)
                {
                    DoneLoading(deltaTime);
                }
                else
                {
                    _justDoneLoading = false;
                }
                return;
            }
            else if(!Loading || _loadingState == LoadingState.DelayEnd)
            {
                if (!string.IsNullOrEmpty(_delayedNextContext))
                {
                    SwitchToContext(_delayedNextContext, 1, Color.Black);
                    _delayedNextContext = "";
                    return;
                }
            }

            lock (_messageLock)
            {
                // Walks backwards so RemoveAt does not shift entries that are still to be visited.
                for (int i = _messages.Count - 1; i >= 0; --i)
                {
                    _messages[i].Timer -= deltaTime;
                    if (_messages[i].Timer <= 0)
                    {
                        _messages.RemoveAt(i);
                    }
                }
            }

            _savingIconHUD.Tick(deltaTime);
            if (_saveIconDisplayTimer > 0)
            {
                _saveIconDisplayTimer -= deltaTime;
            }

            if(SaveSystemBase.Singleton.Saving)
            {
                // Saving pins the timer at 3, so the icon stays up during the save and for 3
                // deltaTime units after it ends.
                _saveIconDisplayTimer = 3f;
            }

            if (_loadingAnimation.Visible)
            {
                _loadingAnimation.Tick(deltaTime);
            }

            var ls = _loadingThread;
            // A stopped loader thread is handled only once the loading animation allows it. The
            // field is cleared first, so the load is completed exactly once.
            if (ls != null && ls.ThreadState == System.Threading.ThreadState.Stopped && TickCutsceneFinished(deltaTime))
            {
                _loadingThread = null;
                DoneLoading(0);
                return;
            }
            else
            {
                if (_fadeFX.FadeStateChanged)
                {
                    switch (Fadestate)
                    {
                        case FadeState.FadedOut:
                            {
                                // After the fade-out of a fading switch completes, the context
                                // switch begins, unless the fade-out was an explicit request such
                                // as Exit.
                                if (!_requestFadeOut && _loadingState == LoadingState.FadeOut)
                                {
                                    SwitchToContext(_nextContext, _shouldAdd);
                                }
                                break;
                            }
                        case FadeState.FadedIn:
                            {
                                _requestFadeOut = false;

                                // The fade-in of a switch is complete, so the switch ends and
                                // Loading becomes false.
                                if (_loadingState == LoadingState.FadeIn)
                                {
                                    _loadingAnimType = LoadingAnimType.Normal;
                                    _loadingState = LoadingState.None;
                                    return;
                                }

                                break;
                            }
                    }
                }

                _fadeFX.Tick(deltaTime);

                if (_popup.Visible)
                {
                    _popup.Tick(deltaTime);
                }

                // The context is ticked only when no debug overlay or popup blocks it, nothing is
                // frozen, no fade-out switch or load is running, and no loading screen is shown.
                if (_popup.TickBaseContext && 
                    !CheatManager.Singleton.Visible &&
                    !DebugLevelSelect.Singleton.Visible &&
                    !DebugSaveGameEditor.Singleton.Visible &&
                    !DebugMultiplayerMenu.Singleton.PauseGame && 
                    !FreezeContext && CurrentContext != null &&
                    (_loadingState != LoadingState.FadeOut || _loadingState == LoadingState.None) && 
                    !Singleton.EditorMode &&
                    _loadingThread == null && !_shouldRenderLoading)
                {
                    CurrentContext.Tick(deltaTime);

                    // When the game loses input focus, the context is paused for the local host
                    // player, except in an online session with remote users.
                    if (!InputManagerBase.Singleton.GameActive)
                    {
                        if (!NetworkManagerBase.Singleton.IsConnected || NetworkManagerBase.Singleton.GetRemoteUserCount() == 0)
                        {
                            var player = PlayerManager.Singleton.LocalHostPlayer;
                            if (player != null)
                                PauseCurrentContext(player.Controller);
                        }
                    }
                }

                // After a load that waits on input, the first menu-accept press by the loading
                // controller starts a one-second fade.
                if (_loadingState == LoadingState.WaitOnInput && _loadingController != null && _loadingController.IsJustTriggered(_loadingController.MenuAccept))
                {
                    _fadeFX.StartFade(1);
                }
            }

            DLCManager.Singleton.Tick(deltaTime);
        }

        private bool HandleGameSync(float deltaTime)
        {
            // Returns true when no sync is awaited. A host or offline game never sets the wait, so
            // it finishes at once.
            if (!_waitForGameSync)
                return true;

            if (_fakeGameSyncDelay > 0)
            {
                _fakeGameSyncDelay -= deltaTime;
                return false;
            }

            if (DelayGameSync)
                return false;

            if (NetworkManagerBase.Singleton.IsConnected && !NetworkManagerBase.Singleton.IsHost)
            {
                // A client requests sync once per load, and again when the host changes. Any
                // import left from before is consumed and discarded first.
                if (!_requestedGameSync || NetworkManagerBase.Singleton.HostJustChanged)
                {
                    DisplayMessage("asset.load", "Requesting sync...", 2f);
                    _log.Info("Requesting network sync...");
                    PacketSyncGame.ConsumeSyncImport();
                    NetworkManagerBase.Singleton.ShouldRequestSyncGame = true;
                    _gameSyncTimeOut = 15 * 1000;
                    _requestedGameSync = true;
                    return false;
                }
                
                _gameSyncTimeOut -= deltaTime;
                if (!PacketSyncGame.SyncImportReady)
                {
                    if (_gameSyncTimeOut < 0)
                    {
                        DisplayMessage("Timed out network sync request.");
                        _log.Error("Timed out during network sync.");
                        NetworkManagerBase.Singleton.Disconnect(false);
                    }
                    return false;
                }

                DisplayMessage("asset.load", "Loading sync...", 2f);
                var importedSyncData = PacketSyncGame.ConsumeSyncImport();
                if (importedSyncData != null)
                {
                    // Data for another network channel is logged and not applied, but the wait
                    // still ends below.
                    if (PacketSyncGame.SyncChannel == CurrentContext.NetworkChannel)
                    {
                        _log.Info("Loading sync data...");
                        bool loadSucceeded = true;
                        // An empty payload has nothing to read and counts as success; otherwise
                        // the context reads the sync from the bytes.
                        if (importedSyncData.Length != 0)
                        {
                            var br = new SyrirenBinaryReader(new MemoryStream(importedSyncData));
                            loadSucceeded = CurrentContext.ReadNetworkGameSync(br);
                        }

                        NetworkManagerBase.Singleton.ReceivedGameSync = true;
                        _log.Info("Done loading sync data. {0}", loadSucceeded ? "SUCCESS" : "FAILURE");
                    }
                    else
                    {
                        _log.Error("Game sync was for the wrong channel.");
                    }
                }
            }

            // Reached once sync is done or not needed. The client joins the context's channel and
            // reports ready, which lets DelayLoadingEnd release the load.
            NetworkManagerBase.Singleton.SetChannel(CurrentContext.NetworkChannel);
            _waitForGameSync = false;
            PlayerManager.Singleton.ReadyUp();

            return true;
        }

        public virtual void Render()
        {
            var renderer = Renderer.Singleton;
            // The context is rendered only when no loader thread exists, so it is not drawn while
            // another thread may be loading it.
            bool singleThreaded = _loadingThread == null;

            // A context with its own render pass, or editor mode, bypasses the off-screen targets
            // and both shaders and draws into the current target.
            bool hasCustomRender = HasCustomRenderPass || EditorMode;
            var postShader = hasCustomRender ? null : PostShader;
            var displayShader = hasCustomRender ? null : DisplayShader;

            if (!hasCustomRender)
            {
                if(postShader != null)
                {
                    // With a post shader the frame goes to the post target first; otherwise it
                    // goes straight to the display target.
                    renderer.Push(true, Vector2.Zero, _contextRenderViewport, 1f, false, _postRenderTarget, _contextRenderProjection);
                }
                else
                {
                    renderer.Push(true, Vector2.Zero, _contextRenderViewport, 1f, false, _displayRenderTarget, _contextRenderProjection);
                }
            }

            if (singleThreaded)
            {
                if (CurrentContext != null && Fadestate != FadeState.FadedOut)
                {
                    CurrentContext.Render();

                    if(_delayHideSplash > 0)
                    {
                        _delayHideSplash--;
                        if(_delayHideSplash <= 0)
                        {
                            HidePlatformSplash();
                        }
                    }
                }
            }

            var scene = Scene2d.Active;
            if (scene != null && scene.CurrentCamera != null)
                renderer.Offset = scene.CurrentCamera.ShakeOffset;

            renderer.Offset = Vector2.Zero;
            if (singleThreaded && CurrentContext != null && Fadestate != FadeState.FadedOut)
            {
                CurrentContext.RenderOverDrapes();
            }
            
            // Shows the localised continue text at the bottom right, 20 units from the right and
            // 12 from the bottom, with the accept button combo to its left.
            if (_loadingState == LoadingState.WaitOnInput)
            {
                var continueText = LocManager.Singleton.GetString(_continueLocID);
                var textMeasure = renderer.FontManager.MeasureString(Renderer.Singleton.DebugFontID, _loadingController, continueText, false);
                var continuePos = EngineSettings.Singleton.GameResolution - new Vector2(20, 12) - textMeasure * Vector2.UnitX;
                renderer.DrawText(Renderer.Singleton.DebugFontID, continuePos, continueText, Color.White, Color.Black, Color.Transparent);
                var controller = (CalteRia.Graphics.Renderer.Singleton.ButtonRender.CurrentController ?? MenuController.DefaultController);
                BaseController.GetDefaultButtonsForAction(controller, controller.MenuAccept, out var btn, _tempButtonList);
                var extraBtnSize = renderer.ButtonRender.MeasureButtonCombo(btn, _tempButtonList, Renderer.Singleton.DebugFontID);
                continuePos.X -= (extraBtnSize.X + 2);
                // Centres the buttons on the text. For text 20 high and buttons 12 high, the
                // position moves up by (20 - 12) / 2 = 4.
                continuePos.Y -= (int)(textMeasure.Y - extraBtnSize.Y) / 2;
                renderer.ButtonRender.RenderButtonCombo(btn, _tempButtonList, Renderer.Singleton.DebugFontID, continuePos, Renderer.Alignment.Left, Color.White, 0f);
            }

            // Two passes into the display target: the context image through the post shader with
            // the fade, then behind-fade drawing and UI with fade intensity forced to 0, so the UI
            // is not faded.
            if (postShader != null)
            {
                renderer.Pop();

                _fadeFX.UpdateShaderData(PostShaderData);

                renderer.Push(true, Vector2.Zero, _contextRenderViewport, 1f, false, _displayRenderTarget, _contextRenderProjection, postShader, PostShaderData);
                Renderer.Singleton.DrawTexture(_postRenderTarget, Vector2.Zero, Vector2.Zero, Vector2.Zero, Vector2.Zero, Color.White, 0);
                _fadeFX.Render(Vector2.Zero, Renderer.Singleton.ScreenSize);
                renderer.Pop();

                _fadeFX.ForceFadeIntensity = 0;
                _fadeFX.UpdateShaderData(PostShaderData);
                renderer.Push(false, Vector2.Zero, _contextRenderViewport, 1f, false, _displayRenderTarget, _contextRenderProjection, postShader, PostShaderData);
                RenderBehindFade();
                RenderUI();
                // Setting the override back to null returns the fade to its own intensity for the
                // next frame.
                _fadeFX.ForceFadeIntensity = null;
                renderer.Pop();
            }
            else
            {
                // Without a post shader, the behind-fade layer, fade and UI are drawn in that
                // order straight onto the display target, and the target push from above is
                // popped.
                RenderBehindFade();
                _fadeFX.Render(Vector2.Zero, Renderer.Singleton.ScreenSize);

                RenderUI();
                if (!hasCustomRender)
                {
                    renderer.Pop();
                }
            }

            // The display shader gets game and monitor resolution, game scale and a running timer
            // before it draws the composed frame.
            if(displayShader != null && DisplayShaderEnabled)
            {
                var data = DisplayShaderData;
                var displayInfo = renderer.GraphicsMgr.GraphicsDevice.Adapter.CurrentDisplayMode;
                data.GameResolution = EngineSettings.Singleton.GameResolution;
                data.DisplayResolution = new Vector2(displayInfo.Width, displayInfo.Height);
                data.GameScale = renderer.GameScale;
                data.Timer = _displayShaderTimer;
                renderer.Push(false, renderer.CurrentPos, renderer.CurrentViewport, renderer.CurrentScale, renderer.CurrentDepthEnabled, renderer.CurrentRenderTarget, renderer.CurrentProjection, displayShader, data);
                Renderer.Singleton.DrawTexture(_displayRenderTarget, Vector2.Zero, Vector2.Zero, Vector2.Zero, Vector2.Zero, Color.White, 0);
                renderer.Pop();
            }
            else if(!hasCustomRender)
            {
                renderer.Push(false, renderer.CurrentPos, renderer.CurrentViewport, renderer.CurrentScale, renderer.CurrentDepthEnabled, renderer.CurrentRenderTarget, renderer.CurrentProjection);
                Renderer.Singleton.DrawTexture(_displayRenderTarget, Vector2.Zero, Vector2.Zero, Vector2.Zero, Vector2.Zero, Color.White, 0);
                renderer.Pop();
            }

            if (!EditorMode)
            {
                DebugLevelSelect.Singleton.Render();
                DebugSaveGameEditor.Singleton.Render();
                DebugMultiplayerMenu.Singleton.Render();
                DLCManager.Singleton.Render();
            }
            CheatManager.Singleton.Render();

            // While the loader thread runs, the render thread gives up time: it yields on
            // multi-core machines and sleeps 5 ms on a single core.
            if (!singleThreaded)
            {
                if (Environment.ProcessorCount == 1)
                    Thread.Sleep(5);
                else
                    Thread.Yield();
            }
        }

        protected virtual void RenderBehindFade()
        {
            
        }

        protected virtual void RenderUI()
        {
            if(_popup != null)
                _popup.Render();

            Renderer.Singleton.RenderCursor();

            if (_shouldRenderLoading)
            {
                RenderLoading();
            }

            if(_saveIconDisplayTimer > 0f)
            {
                _savingIconHUD.Render();
            }

            // The lag icon and ping appear after more than three slow pings in a session with
            // remote players. Out of such a session the counter is reset.
            if (NetworkManagerBase.Singleton.IsConnected && NetworkManagerBase.Singleton.HasRemotePlayers)
            {
                if (PacketPing.SlowPingCount > 3)
                {
                    var r = Renderer.Singleton;
                    r.DrawTextAligned(r.DebugFontID, EngineSettings.Singleton.GameResolution - new Vector2(4, 4), $"[icon=Menu/Icons/Lag]{PacketPing.PingMS}ms", Color.Red, Color.Black, Renderer.Alignment.Right, int.MaxValue);
                }
            }
            else
            {
                PacketPing.SlowPingCount = 0;
            }
        }

		protected virtual void RenderLoading()
        {
            if (_loadingAnimType == LoadingAnimType.Normal && _loadingAnimation.Visible)
            {
                _loadingAnimation.SetPosition(EngineSettings.Singleton.GameResolution / 2);
                _loadingAnimation.Render();
            }
        }

        /// <summary>
        /// This base version clears the display shader whatever filter id is passed.
        /// </summary>
        public virtual void ApplyDisplayFilter(int filterID)
        {
            DisplayShader = null;
            DisplayShaderData = null;
        }

        public void DisplayMessage(string message)
        {
            // With no id, every call adds a new entry that lasts 0.05 deltaTime units.
            DisplayMessage(null, message, 0.05f);
        }

        public void DisplayMessage(string message, float time)
        {
            DisplayMessage(null, message, time);
        }

        public void DisplayMessage(string id, string message)
        {
            // A message with an id lasts one frame at 60 per second unless it is refreshed by the
            // same id.
            DisplayMessage(id, message, 1f / 60f);
        }

        public void DisplayMessage(string id, string message, float time)
        {
            lock (_messageLock)
            {
                // A null or empty id never matches, so such messages always append; a matching id
                // replaces the text and restarts the timer.
                int index = !string.IsNullOrEmpty(id) ? _messages.FindIndex((x) => x.Id == id) : -1;
                if (index == -1)
                {
                    _messages.Add(new LogMessage() { Id = id, Message = message, Timer = time });
                }
                else
                {
                    _messages[index].Message = message;
                    _messages[index].Timer = time;
                }
            }
        }

        /// <summary>
        /// Blocks the caller until every preload stage is done or any bit in state is set. For
        /// example, passing PoolManager returns once bit 4 is set.
        /// </summary>
        public void WaitUntilPoolManagerIsInitialized(PreloadingState state)
        {
            if(EditorMode)
            {
                return;
            }

            if (_preloadingState != PreloadingState.Finished)
            {
                // Global loading is allowed to run during the wait, or a suspended preload thread
                // could never set the awaited bit; the previous value is restored afterwards.
                bool wasSuspended = _suspendGlobalLoading;
                _suspendGlobalLoading = false;

                while (_preloadingState != PreloadingState.Finished && (state & _preloadingState) == PreloadingState.Nothing)
                {
                    Thread.Sleep(10);
                }

                _suspendGlobalLoading = wasSuspended;
            }
        }
        
        private void LoadContext()
        {
            LoadContext(false);
        }

        private void PreloadContext()
        {
            LoadContext(true);
        }

        /// <summary>
        /// Builds, or takes from the preload cache, the context named by _nextContext, or by
        /// preloadContext when preloading, and sets the network state for it. It runs on the loader
        /// thread or inline.
        /// </summary>
        protected virtual void LoadContext(bool preload = false)
        {
            try
            {
                var cultureInfo = new CultureInfo("en-US", true);
                // A fixed en-US culture on this thread makes number and date parsing during the
                // load independent of the user's locale.
                Thread.CurrentThread.CurrentCulture = cultureInfo;
                Microsoft.Xna.Framework.Threading.SetThreadType(Microsoft.Xna.Framework.Threading.Type.Loading);

                string newContext = preload ? preloadContext : _nextContext;
                var contextType = Helpers.GetType(newContext);

                // A name that is not a type is an asset-based context, which cannot load before
                // the pool objects exist, so the thread polls every 20 ms for that bit outside
                // editor mode.
                while (!EditorMode && (contextType == null && ((_preloadingState & PreloadingState.PoolManager) == PreloadingState.Nothing)))
                {
                    Thread.Sleep(20);
                }

                // Preload threads pause at their next check until the finally block clears this
                // flag.
                _suspendGlobalLoading = true;

                TimeProfiler.Singleton.Start();
                
                Stopwatch watch = Stopwatch.StartNew();
                if (!preload && !_shouldAdd)
                {
                    // A replacing switch to a named context pops the whole stack; a pop, with an
                    // empty name, removes only the top context so the one below can regain focus.
                    KillCurrentContext(!string.IsNullOrEmpty(_nextContext));
                }
                else if(!preload)
                {
                    CurrentContext?.LoseFocus();
                }

                if (AssetPackManager.Singleton != null && AssetPackManager.Singleton.ShouldReload)
                {
                    AssetPackManager.Singleton.CompleteReload();
                }

                NetworkManagerBase.Singleton.ReceivedGameSync = false;
                if (!string.IsNullOrEmpty(newContext))
                {
                    _log.Info("Loading context '{0}'", newContext);

                    ContextInfo info = null;

                    if (!preloadedContext.ContainsKey(newContext))
                    {
                        info = new ContextInfo();
                        // Pushed before construction so that ContentManager resolves to this
                        // entry's new manager, and assets loaded while the context builds go into
                        // it.
                        _contextInfo.Add(info);

                        info.Content = StartNewContentManager();
                        info.Path = newContext;
                        if (contextType != null)
                        {
                            info.Context = (Context)Activator.CreateInstance(contextType);
                        }
                        else
                        {
                            // A name with no matching type is loaded as a context asset; a scene
                            // takes its file name without extension as its name.
                            info.Context = LoadContent<Context>(newContext, false);
                            var scene2d = info.Context as Scene2d;
                            if (scene2d != null)
                            {
                                scene2d.Name = Path.GetFileNameWithoutExtension(newContext);
                            }
                        }

                        info.Context.Init();
                        info.Context.Reset();
                        info.Context.Load();

                        if (preload)
                        {
                            // A preloaded context leaves the stack and waits in preloadedContext,
                            // so the current context stays on top.
                            _contextInfo.RemoveAt(_contextInfo.Count - 1);
                            preloadedContext.Add(newContext, info);
                        }
                    }
                    else
                    {
                        _contextInfo.Add(preloadedContext[newContext]);
                        preloadedContext.Remove(newContext);

                        // A context taken from the preload cache gets PreloadedInit instead of
                        // Init, Reset and Load.
                        CurrentContext.PreloadedInit();
                    }
                }
                else
                {
                    _log.Info("Refocusing on context '{0}'", CurrentContextPath);
                    CurrentContext.RegainFocus();
                }

                TimeProfiler.Singleton.Stop();

                GC.Collect();

                DisplayMessage("asset.load", "", 0);
                _log.Info("Loading time : {0} - {1}", watch.Elapsed.ToString(), newContext);

                _waitForGameSync = false;
                // A connected client must wait for the host's game sync, after a fake delay,
                // before it is ready. Hosts and offline games set their channel and ready up at
                // once.
                if (NetworkManagerBase.Singleton.IsConnected)
                {
                    _fakeGameSyncDelay = GameInfoBase.FakeSyncDelay;
                    _requestedGameSync = false;
                    _waitForGameSync = !NetworkManagerBase.Singleton.IsHost;
                }

                if (!_waitForGameSync)
                {
                    NetworkManagerBase.Singleton.DelayContextValidation();
                    NetworkManagerBase.Singleton.SetChannel(CurrentContext.NetworkChannel);
                    PlayerManager.Singleton.ReadyUp();
                }

                if (preload)
                {
                    preloadContext = string.Empty;
                }
                else
                {
                    // Clearing the name marks the load as done for ContextLoaded and for the
                    // fading SwitchToContext's delayed-request check.
                    _nextContext = string.Empty;
                }
            }
            catch (ThreadAbortException e)
            {
                _log.Error("Context loading thread was aborted:" + e.Message);
            }
            finally
            {
                // Runs on success and on failure, so the preload threads always resume.
                _suspendGlobalLoading = false;
            }
        }
        
        public void SetLoadingConfirmLocID(int locID)
        {
            _continueLocID = locID;
        }

        public void Exit(float fadeDuration, Color fadeColor)
        {
            // Music keeps playing during an exit fade.
            RequestFadeOut(fadeDuration, fadeColor, false);

            _exiting = true;
		}

		public void RequestFadeOut(float fadeDuration, Color fadeColor, bool fadeOutMusic = true)
        {
            _fadeFX.StartFade(fadeDuration, fadeColor);
            if(fadeOutMusic)
            {
                AudioManagerBase.Singleton.StopMusic(fadeDuration);
            }
            // Marks this as an explicit fade-out, so reaching FadedOut does not start a context
            // switch.
            _requestFadeOut = true;
        }

        public void StartImmediatelyFadedOut(Color fadeColor)
        {
            InterruptLoadingFadeIn();
            // A zero-duration fade covers the screen at once, and any fade-in of a switch is cut
            // short first.
            _fadeFX.StartFade(0, fadeColor);
            _requestFadeOut = true;
        }

        public void RequestFadeIn(float fadeDuration)
        {
            _fadeFX.StopFade(fadeDuration);
            _requestFadeOut = false;
        }

        public void InterruptLoadingFadeIn()
        {
            if (_loadingState == LoadingState.FadeIn)
            {
                _loadingAnimType = LoadingAnimType.Normal;
                _loadingState = LoadingState.None;
            }
        }

		public void PopContext()
		{
			// An empty name pops the top context on the next load, and the one below regains
			// focus.
			SwitchToContext("", false);
		}

		/// <summary>
		/// Loads on the calling thread and finishes at once, with no fade-out step. _shouldAdd
		/// keeps the value set by the last switch.
		/// </summary>
		public void SwitchToContextImmediately(string newContext)
        {
            _nextContext = newContext;
			
			LoadContext();
			DoneLoading(0);
		}
        
		public void PopContext(float fadeDuration, Color fadeColor)
		{
			SwitchToContext("", fadeDuration, fadeColor, false, true);
		}

		protected FadeFX _fadeFX = new ColorFadeFX();

		private void StartContextFadeIn()
		{
			_loadingState = LoadingState.FadeIn;
			CurrentContext?.ContextFadeIn();
		}

		public virtual void ProcessMessage(SyrirenObject sender, int messageType, MessageExtraInfo param)
		{
			CurrentContext?.ProcessMessage(sender, messageType, param);
        }

        public virtual void SwitchToContext(string newContext, bool add = false)
        {
            _nextContext = newContext;
            _shouldAdd = add;

            // A Stage needs CurrentStageData to be set before it loads; it is initialised here,
            // before the load starts.
            if (!EditorMode && Helpers.GetType(newContext) == typeof(Stage))
            {
                var stageData = GameInfoBase.Singleton.CurrentStageData;
                Assert.Throw(stageData != null, "Started a Stage without setting the CurrentStageData first.");
                if (stageData != null)
                {
                    stageData.Init();
                }
            }

            PlayerManager.Singleton.ResetReady();

            // Editor mode and non-threaded loading load inline; the fade-in starts unless a
            // loading controller or editor mode is active.
            if (EditorMode || !ThreadedLoad)
            {
                LoadContext();
                DoneLoading(0);
                if (_loadingController == null && EditorMode == false)
                {
                    StartContextFadeIn();
                }
            }
            else
            {
                // Turns on the loading screen and stops the context from ticking until Tick sees
                // that the loader thread has stopped.
                _shouldRenderLoading = true;

                _loadingThread = new Thread(LoadContext);
                _loadingThread.Priority = ThreadPriority.AboveNormal;
                _loadingThread.Name = "Context Loader";
                _loadingThread.IsBackground = true;
                _loadingThread.Start();
            }
        }

        List<int> _tempButtonList = new List<int>();

        public void SwitchToContext(string newContext, float fadeDuration, Color fadeColor, bool add = false, bool fadeOutMusic = true)
        {
			SwitchToContext(newContext, fadeDuration, fadeColor, add, false, null, fadeOutMusic);
        }

		public void SwitchToContext(string newContext, float fadeDuration, Color fadeColor, bool add, bool showBackground, BaseController loadingController, bool fadeOutMusic = true)
		{
			// While a load is running, a request for another context is kept and run afterwards. A
			// request for the same context, compared by simplified name, is dropped; the last
			// request wins.
			if (Loading && !string.IsNullOrEmpty(_nextContext))
			{
				string nextContext = Helpers.SimplifyContextName(_nextContext);
				string newContextStripped = Helpers.SimplifyContextName(newContext);

				if (nextContext != newContextStripped)
				{
					_delayedNextContext = newContext;
				}
				return;
			}

			_fadeFX.StartFade(fadeDuration, fadeColor);
			if(fadeOutMusic)
            {
                AudioManagerBase.Singleton.StopMusic(fadeDuration);
            }
            // Cleared so that reaching FadedOut in Tick starts this switch.
            _requestFadeOut = false;
			
			_shouldAdd = add;

			_nextContext = newContext;
			
			// Only a MenuController makes DoneLoading wait for input; any other controller, or
			// null, skips that wait.
			if (loadingController is MenuController)
			{
				_loadingController = loadingController as MenuController;
			}
			else
			{
				_loadingController = null;
			}
			_loadingState = LoadingState.FadeOut;
        }

        public void Preload(string newContext, bool fadeWhenRequested)
        {
            // The context is built synchronously on the calling thread, parked in
            // preloadedContext, and pushed when a later switch loads the same name.
            preloadContext = newContext;
            preloadFadeWhenRequested = fadeWhenRequested;
            PreloadContext();
        }

		public static void PauseCurrentContext(MenuController controller)
        {
            if (Singleton.CurrentContext != null)
            {
                Singleton.CurrentContext.Pause(controller);
            }
        }

        private void KillCurrentContext(bool killAllActive)
        {
            // Pops contexts from the top of the stack: every entry when killAllActive is true,
            // otherwise only the top one. Each context is uninitialised and disposed, and its own
            // content manager is unloaded.
            for (int i = killAllActive ? _contextInfo.Count : 1; i > 0; i--)
            {
                int index = _contextInfo.Count - 1;
                var info = _contextInfo[index];

                if (info.Context != null)
                {
                    info.Context.Uninit();
                    info.Context.Dispose();
                    info.Context = null;
                }

                if (info.Content != null && !Constants.ONECONTENTMANAGER)
                {
                    info.Content.Unload();
                    info.Content.Dispose();
                    info.Content = null;
                }

                _contextInfo.RemoveAt(index);
            }
        }

        private bool preloadFadeWhenRequested;
        private void HidePlatformSplash()
        {
        }
    }
}
