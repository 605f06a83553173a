/*
 * Holds one playable level: the game object list, the playfield, the cameras, the HUD and the
 * spawned player objects, plus a static list of open scenes with one scene marked active. The
 * constructor registers the scene, and Init creates the shared render targets, playfield, HUD and
 * SceneInfo and then calls Reset. Reset rebinds every object to this scene, resets each subsystem
 * and asks for player spawns, while Uninit tears all of this down again. Each Tick scales time,
 * handles freeze frames, ticks playfield, collision and HUD, moves the cameras last, and retries
 * player spawns and cutscene-lock bookkeeping. Render draws every camera into its own targets and
 * then composites them onto the screen. Network game sync writes and reads objects, spawner state,
 * HUD and GameInfoBase in one fixed order.
 */
namespace CalteRia.Scene;

using Newtonsoft.Json;
using CalteRia.Attributes;
using static CalteRia.Attributes.GameObjectAttributes;
using CalteRia.Audio;
using CalteRia.Context;
using CalteRia.Controller;
using CalteRia.Cutscenes;
using CalteRia.Damage;
using CalteRia.Data;
using CalteRia.GameObject;
using CalteRia.Graphics;
using CalteRia.Graphics.Playfield;
using CalteRia.Graphics.Shaders;
using CalteRia.Helper;
using CalteRia.Input;
using CalteRia.Menu;
using CalteRia.Messaging;
using CalteRia.Networking;
using CalteRia.Physic;
using CalteRia.Player;
using CalteRia.Save;
using CalteRia.Scene.HUD;
using CalteRia.Types;
using CalteRia.TypeConverters;
using CalteRia.Utilities;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using NLog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;

/// <summary>
/// These XmlInclude entries let XmlSerializer write and read Vector3, Rectangle and the listed list
/// types when they show up as values of members declared with a less specific type.
/// </summary>
[XmlInclude(typeof(Vector3))]
[XmlInclude(typeof(Rectangle))]
[XmlInclude(typeof(List<Vector2>))]
[XmlInclude(typeof(List<Vector3>))]
[XmlInclude(typeof(List<Rectangle>))]
[XmlInclude(typeof(List<PropertyVector2>))]
[SyrirenSerializable]
public class Scene2d : Context
{
    private static Logger _log = LogManager.GetCurrentClassLogger();

    /////////////////////////////////////// CONSTANTS
    public static readonly Color SCENE2D_FLASH_OFF = new Color(0.0f, 0.0f, 0.0f, 0.0f);

    /// <summary>
    /// PlayMusic joins this prefix to Music, so a Music value of "Forest" plays "MUS/Levels/Forest"
    /// and is compared against that full name.
    /// </summary>
    public static readonly string LEVEL_MUSIC_EVENT_PATH = "MUS/Levels/";

    /**
     * Type of the scene information created when a scene has none.
     */
    public static Type SceneInfoType { get; set; } = typeof(SceneInfo);

    /**
     * Forces spawnpoints to show up at a specific position when a new player is created. Only used in LEVEL_SELECT mode.
     */
    public static Vector3 ForcedSpawnPos { get; set; } = Vector3.Zero;

    /**
     * Override a tile object's minimap icon
     */
    public static List<MinimapOverride> MinimapOverride { get; private set; } = new List<MinimapOverride>();

    /**
     * HUD with various information about the player(s)
     */
    private static RenderTarget2D[] _hudViews = null;

    /**
     * Temporary Render target for screen transitions
     */
    private static RenderTarget2D[] _wipeTransitionViews = null;

    /**
     * List of scene2d's currently open to swap between when doing Active
     */
    private static List<Scene2d> _openScenes = new List<Scene2d>();

    /// <summary>
    /// Static, so it is loaded by the first scene constructed and shared by every later scene.
    /// </summary>
    private static Texture2D _emptyPixelTexture;

    /// <summary>
    /// CurrentCamera reads this index. Render walks it over every camera several times and sets it
    /// back to 0 each time, so outside Render CurrentCamera is always the first camera.
    /// </summary>
    private int _currentCameraIndex = 0;
    /// <summary>
    /// An empty path makes LoadPlayfield build a blank playfield instead of loading content.
    /// </summary>
    private string _playfieldPath = "";
    /// <summary>
    /// Set when ProcessMessage receives message type 4 and cleared by Reset. While it is set,
    /// SpawnPlayer refuses every request and Tick skips the playfield, collision and damage display
    /// updates.
    /// </summary>
    private bool _joiningNetworkGame;

    /**
     * The currently active Scene Manager
     */
    private static volatile Scene2d _activeScene = null;

    /// <summary>
    /// Held while the object list grows in AddGameObject and InsertGameObject, during the Scene
    /// reassignment loops and during ID lookup.
    /// </summary>
    private object _goListMutex = new object();

    /**
     * Objects that are blocking spawner
     */
    private List<GameObject2d> _objectsDisablingSpawns = new List<GameObject2d>();

    /// <summary>
    /// Holds the value given through BaseScene. LoadBaseScene sets it back to "" when there is
    /// nothing to load.
    /// </summary>
    private string _baseSceneName = "";
    /// <summary>
    /// This is only the raw switch. The public SpawnerEnabled also needs an empty blocker list and
    /// an expired re-enable delay.
    /// </summary>
    private bool _spawnerEnabled = true;

    /**
     * The list of game objects (enemies, items, platforms) in the world
     */
    private List<GameObjectData> _goList = new List<GameObjectData>();

    /**
     * List of players
     */
    private Dictionary<PlayerInfo, List<IPlayer>> _players = new Dictionary<PlayerInfo, List<IPlayer>>();

    /**
     * Cache of gameobjects for performance (so we don't have to iterate through a big list all the time to just find one)
     */
    private Dictionary<Type, GameObjectCache> _getGameObjectCache = new Dictionary<Type, GameObjectCache>();

    /**
     * Network users requesting sync
     */
    private Queue<NetworkUserInfo> _usersRequestingSpawnFailSafe = new Queue<NetworkUserInfo>();

    [BinaryIgnore]
    public ObservableCollection<GameObjectFolderItem> GOFolder { get; set; } = new ObservableCollection<GameObjectFolderItem>();

    // Editor helpers
    [Browsable(false), XmlIgnore]
    public bool EditorLockBaseScene { get; set; } = true;
    [Browsable(false), XmlIgnore]
    public bool EditorRenderWithFakePerspective { get; set; } = true;
    [Browsable(false), XmlIgnore]
    public bool EditorLockCamera { get; set; } = true;
    /// <summary>
    /// When false, CleanupRemovedPlayers returns at once, so players whose PlayerInfo has left
    /// PlayerManager keep their objects in the scene.
    /// </summary>
    [Browsable(false), XmlIgnore]
    public bool CanCleanupRemovedPlayers { get; set; } = true;

    /// <summary>
    /// Cleared in both Init and Reset, before objects are bound to the scene again.
    /// </summary>
    [Browsable(false), XmlIgnore]
    public GameObjectRegistry Registry { get; } = new GameObjectRegistry();

    /// <summary>
    /// Rebuilt by RepopulateGroupInfo. It holds the entries whose object is not a member of any
    /// group.
    /// </summary>
    [Browsable(false), XmlIgnore]
    public HashSet<GameObjectData> UntaggedObjects { get; } = new HashSet<GameObjectData>();

    /// <summary>
    /// Used only for the log lines in SwitchToScene, LogDump and LogCrashInfo.
    /// </summary>
    [Browsable(false), XmlIgnore]
    public string Name { get; set; } = "";


    /// <summary>
    /// Sets defaults for a new scene. It makes this scene the active one unless it is being created
    /// as a base scene or during serialization.
    /// </summary>
    public Scene2d()
    {
        Offset = new Vector2(0, 0);

        BackgroundColor = new Color(6, 44, 58, 255);

        CameraType = GameCamera2d.CameraStyle.Horizontal;

        // Disable when level starts
        Started = false;

        GameCameras = new List<GameCamera2d>();

        // HUD is nulled before HUDType is assigned, so the HUDType setter finds nothing to uninit
        // and then builds the default HUD type.
        HUD = null;
        HUDType         = EngineSettings.Singleton.DefaultHUD;

        Playfield = null;
        SpeedRatio = 1;

        Groups = new List<GameObjectGroup>();
        GroupsByTypes = new Dictionary<GameObjectGroup.GroupType, List<GameObjectGroup>>();

        CollisionManager = new CollisionManager();

        // Stays false until the first Tick calls TestEveryoneReady.
        Ready = false;
        ForcedTint = null;

        lock (_openScenes)
        {
            // Base scenes loaded by LoadBaseScene and scenes built while serializing are kept out
            // of the open list and never become Active.
            if (!LoadingBaseScenes && !ContextManager.Singleton.Serializing)
            {
                _openScenes.Add(this);
                _activeScene = this;
            }
        }

        // The texture field is static, so only the first constructed scene loads it.
        if (_emptyPixelTexture == null)
        {
            _emptyPixelTexture = ContextManager.Singleton.LoadContent<Texture2D>("Global\\transparentpixel");
        }
    }

    /// <summary>
    /// base.Dispose runs first. The _disposed flag makes repeat calls do nothing, and Uninit runs
    /// only if Init completed and no Uninit has happened since.
    /// </summary>
    protected override void Dispose(bool dispose)
    {
        base.Dispose(dispose);
        if (!_disposed)
        {
            _disposed = true;

            if (_initialized)
            {
                Uninit();
            }
        }
    }

    /// <summary>
    /// While LoadBaseScene loads a base scene this holds that scene's name. Afterwards the previous
    /// value is put back, so nested base scene loads unwind in order.
    /// </summary>
    public static string SceneBeingLoaded => _sceneBeingLoaded;

    /// <summary>
    /// While true, objects added to a scene are marked as base scene objects, LoadPlayfield does
    /// nothing and new scenes do not register as open.
    /// </summary>
    public static bool LoadingBaseScenes { get; set; }

    /// <summary>
    /// The volatile field is read without a lock. The constructor, Init, Reset, RegainFocus,
    /// SwitchToScene and ClearOpenScenes all replace it.
    /// </summary>
    public static Scene2d Active { get { return _activeScene; } }

    public static int OpenScenes
    {
        get
        {
            // Locks the same list that the constructor, Init, Uninit and ClearOpenScenes change.
            lock (_openScenes)
            {
                return _openScenes.Count;
            }
        }
    }

    private static string _sceneBeingLoaded = "";

    [PlayfieldPath, DefaultValue("")]
    public string PlayfieldPath
    {
        get { return _playfieldPath; }
        set
        {
            // Assigning the same path again does nothing, so the playfield is not reloaded.
            if (_playfieldPath != value)
            {
                _playfieldPath = value;

                LoadPlayfield();

                // In the editor, a scene that is already initialized re-inits its new playfield at
                // once. Otherwise the next Init does it.
                if (ContextManager.Singleton.EditorMode && _initialized && Playfield != null)
                {
                    Playfield.Init();
                }
            }
        }
    }

    [ScenePath]
    public string BaseScene
    {
        get
        {
            return _baseSceneName;
        }
        set
        {
            // Changes are taken only in raw data mode and only when the name differs. In every
            // other case the assignment is dropped and no base scene loads.
            if (SyrirenContentManager.RawDataMode && _baseSceneName != value)
            {
                _baseSceneName = value;
                LoadBaseScene();
            }    
        }
    }

    /// <summary>
    /// Groups of GameObjects
    /// </summary>
    public List<GameObjectGroup> Groups { get; set; }

    /// <summary>
    /// Lookup table for grabbing groups via flags
    /// </summary>
    [Browsable(false), XmlIgnore]
    public Dictionary<GameObjectGroup.GroupType, List<GameObjectGroup>> GroupsByTypes { get; }

    /// <summary>
    /// XNA-style Vector2 variable for the 2x3 Matrix
    /// </summary>
    public Vector2 Offset { get; set; }

    /// <summary>
    /// Color of the background.  This color can only be set in the LevelSetup XML and is
    /// used again in the editor.
    /// </summary>
    public Color BackgroundColor { get; set; }

    /// <summary>
    /// Controls whether enemies can be spawned at spawn points.
    /// </summary>
    public bool SpawnerEnabled
    {
        get
        {
            // All three must hold. For example, with _spawnerEnabled true, one active blocker and
            // no delay, the result is false. Once the blocker is removed the result stays false
            // for another 0.1 seconds.
            return _spawnerEnabled && _objectsDisablingSpawns.Count == 0 && _delayEnableSpawn <= 0;
        }
        set
        {
            _spawnerEnabled = value;
        }
    }
    /// <summary>
    /// Seconds left before the spawner counts as enabled again. StopRequestSpawnerDisabled sets it
    /// and CleanUpCutsceneLockRequests counts it down each Tick.
    /// </summary>
    private float _delayEnableSpawn = 0;

    /// <summary>
    /// Set once players have been spawned while the spawner was enabled. Tick passes its negation
    /// to SpawnPlayers, so only the first successful round uses spawn points.
    /// </summary>
    private bool _attemptedToSpawnPlayersOnce = false;
    /// <summary>
    /// When true, GameObject2dList returns a filtered copy instead of the live list.
    /// </summary>
    private bool _saving;

    /**
     * Style of scrolling, right, left, horizontal (both left and right), or vertical
     **/
    public GameCamera2d.CameraStyle CameraType { get; set; }

    /// <summary>
    /// The path name of the music.
    /// </summary>
    public string Music { get; set; }

    /// <summary>
    /// intro path name of the music
    /// </summary>
    public string MusicIntro { get; set; }

    /// <summary>
    /// GetSpawnPosition applies ForcedSpawnPos only to the scene whose ID is 0.
    /// </summary>
    [Browsable(false), XmlIgnore]
    public byte SceneID { get; set; } = 0;

    [Browsable(false), XmlIgnore]
    public GameObject2d PlayerSpawner { get; set; }

    [Browsable(false), XmlIgnore]
    public bool EditorHasChanges { get; set; } = false;

    [Browsable(false), XmlIgnore]
    public SceneInfo SceneInfo
    {
        get;
        set;
    }

    /**
     * Show all environments, ignore death zones
     */
    [Browsable(false), XmlIgnore]
    public bool ShowAllEnvironments
    {
        get;
        set;
    }

    [Browsable(false), XmlIgnore]
    public bool IsActive
    {
        get
        {
            // Reference comparison with the static active scene. More than one open scene can
            // exist, but only one is active.
            return Active == this;
        }
    }

    /// <summary>
    /// Set near the end of Init, after Reset has run, and cleared by Uninit. SpawnPlayer refuses
    /// every spawn while it is false, so the Reset inside Init spawns nobody.
    /// </summary>
    private bool _initialized;

    /// <summary>
    /// Ready state has started once we've started running.  If everyone is not loaded when this scene is active,
    /// all players will freeze until they've made it through the loading process.
    /// </summary>
    [Browsable(false), XmlIgnore]
    public bool Ready { get; private set; }

    /// <summary>
    /// Override the final screen tint of this level. Null by default and uses the pause menu color.
    /// </summary>
    [Browsable(false), XmlIgnore]
    public Color? ForcedTint { get; set; }

    [Browsable(false), XmlIgnore]
    public DamageDisplay DmgDisplay
    {
        get
        {
            return DamageDisplay.Singleton;
        }
    }

    [Browsable(false), XmlIgnore]
    public CollisionManager CollisionManager { get; private set; }

    [Browsable(false), XmlIgnore]
    public bool SpawnerEnabledOnStart { get; set; }

    [Browsable(false), XmlIgnore]
    public bool AllowSpawningOverPits { get; set; }

    [Browsable(false), XmlIgnore]
    public bool AnimationMessagesDisabled { get; set; } = false;

    [Browsable(false), XmlIgnore]
    public bool AttemptedToSpawnPlayer { get { return _attemptedToSpawnPlayersOnce; } }

    /// <summary>
    /// Makes Dispose run its body only once.
    /// </summary>
    private bool _disposed;

    /// <summary>
    /// Set by a graphics device reset, AddCamera, RemoveCamera and SwitchToScene. Tick handles it
    /// once by calling UpdateCameras and then clears it.
    /// </summary>
    private bool _adjustCameras;
    /// <summary>
    /// True only while a freeze frame is ticking. Tick clears it whenever the scene is not frozen,
    /// and Reset clears it too.
    /// </summary>
    private bool _sustainLoopedSounds;
    private bool _disableCameraShake;
    private bool _pauseDisabled;

    [Browsable(false), XmlIgnore]
    public bool PauseDisabled
    {
        get
        {
            return _pauseDisabled;
        }
        set
        {
            // Turning pause off for the scene also lifts any pause already in effect, because
            // Paused is set to false.
            _pauseDisabled = value;
            if (_pauseDisabled && Paused)
            {
                Paused = false;
            }
        }
    }

    [Browsable(false), XmlIgnore]
    public bool RequestSpawnerEnabledCheck { get; set; }
    /// <summary>
    /// Seconds a client waits after sending a cutscene lock sanity request before it may send
    /// another.
    /// </summary>
    private float _lastFailSafeRequestDelay;
    /// <summary>
    /// Holds the serializing scope saved by BeginRead or BeginWrite so the matching End call can
    /// put it back. There is one slot only, so begin/end pairs must not nest.
    /// </summary>
    private PropertyScope _previousInstanceSetting;

    [Browsable(false), XmlIgnore]
    public bool Paused
    {
        get
        {
            // Failsafe to force game to unpause for multiplayer
            if (NetworkManagerBase.Singleton.IsConnected && NetworkManagerBase.Singleton.HasRemotePlayers)
            {
                return false;
            }

            if (HUD == null)
            {
                return false;
            }
            return HUD.Paused;
        }
        set
        {
            // Requests to pause are dropped while pausing is disabled, but requests to unpause
            // always go through.
            if (value && PauseDisabled)
            {
                return;
            }

            if (HUD != null)
            {
                HUD.Paused = value;
            }
        }
    }

    [Browsable(false), XmlIgnore]
    public bool ShouldUpdateGameTime
    {
        get
        {
            // Without a HUD, game time is treated as stopped.
            if (HUD == null)
            {
                return false;
            }
            return HUD.ShouldUpdateGameTime;
        }
    }

    [Browsable(false), XmlIgnore]
    public Playfield Playfield { get; set; }

    [Browsable(false), XmlIgnore]
    public GameHUD HUD { get; private set; }

    [Browsable(false), XmlIgnore]
    public bool ShouldReset { get; set; }

    [Browsable(false), XmlIgnore]
    public override Color ClearColor => Color.Black;

    #region Player

    [Browsable(false), XmlIgnore]
    public Dictionary<PlayerInfo, List<IPlayer>> Players
    {
        get
        {
            // The live dictionary is returned, not a copy. Each PlayerInfo maps to every object
            // spawned for it.
            return _players;
        }
    }

    [TypeConverter(typeof(DerivedTypeConverter<GameHUD>))]
    public string HUDType
    {
        get
        {
            // Reports the HUD's full type name, or "" when there is no HUD.
            if (HUD == null)
            {
                return "";
            }
            return HUD.GetType().FullName;
        }
        set
        {
            // The old HUD is always uninitialized and dropped before the new value is used.
            // Setting "" leaves the scene with no HUD.
            if (HUD != null)
            {
                HUD.Uninit();
                HUD = null;
            }

            if (value != "")
            {
                // The name is resolved to a type and created through its parameterless
                // constructor.
                var t = Helpers.GetType(value);

                HUD = (GameHUD)Activator.CreateInstance(t);
                // In the editor the new HUD is initialized at once, unless serialization is
                // running. Everywhere else, Init initializes it later if needed.
                if (ContextManager.Singleton.EditorMode && !ContextManager.Singleton.Serializing)
                {
                    HUD.Init();
                }
            }
        }
    }


    [Browsable(false), XmlIgnore]
    public List<GameCamera2d> GameCameras { get; private set; }

    [Browsable(false), XmlIgnore]
    public int CurrentCameraIndex { get { return _currentCameraIndex; } }

    [Browsable(false), XmlIgnore]
    public GameCamera2d CurrentCamera
    {
        get
        {
            // Returns null whenever the index is outside the camera list, including when there are
            // no cameras.
            if (_currentCameraIndex < 0 || _currentCameraIndex >= GameCameras.Count)
            {
                return null;
            }
            return GameCameras[_currentCameraIndex];
        }
    }

    #endregion

    /// <summary>
    /// Game objects (enemies, objects, tiles)
    /// </summary>
    [Browsable(false), ReuseObjectOnDeserialize]
    public List<GameObjectData> GameObject2dList
    {
        get
        {
            // The filtered copy keeps every object that did not come from a base scene. It keeps a
            // base scene object only when GetProperties returns more than one entry for it.
            if (_saving)
            {
                var ret = new List<GameObjectData>();

                foreach (var entry in _goList)
                {
                    var addData = entry.GameObject.GetProperties(SyrirenObject.SerializingScope, true);
                    // For example, a base scene object whose property query yields just one entry
                    // is left out of the copy.
                    if (!entry.GameObject.IsBaseSceneObject || addData.Count > 1)
                    {
                        ret.Add(entry);
                    }
                }

                return ret;
            }

            return _goList;
        }
        set
        {
            _goList = value;
        }
    }

    /// <summary>
    /// How fast the scene should play at (1.0 = play at normal speed)
    /// </summary>
    [Browsable(false), XmlIgnore]
    public float SpeedRatio { get; set; }

    /// <summary>
    /// Coming to a theater near you
    /// </summary>
    [Browsable(false), XmlIgnore]
    public float FreezeFrameDuration { get; set; }

    [Browsable(false), XmlIgnore]
    public bool Started { get; private set; }

    [Browsable(false), XmlIgnore]
    public Texture2D AlphaMaskTexture { get; set; }

    [Browsable(false), XmlIgnore]
    public Rectangle AlphaMaskSampleRegion { get; set; }

    [Browsable(false), XmlIgnore]
    public bool AlphaMaskInvert { get; set; }

    [Browsable(false), XmlIgnore]
    public Color BackgroundAmbientColor
    {
        get
        {
            return BackgroundColorOverlay.AmbientColor;
        }
        set
        {
            BackgroundColorOverlay.AmbientColor = value;
        }
    }

    [Browsable(false), XmlIgnore]
    public Color ForegroundAmbientColor
    {
        get
        {
            return ForegroundColorOverlay.AmbientColor;
        }
        set
        {
            ForegroundColorOverlay.AmbientColor = value;
        }
    }

    [Browsable(false), XmlIgnore]
    public ColorOverlayGameObject BackgroundColorOverlay
    {
        get
        {
            return Playfield.BackgroundColorOverlay;
        }
    }

    [Browsable(false), XmlIgnore]
    public ColorOverlayGameObject ForegroundColorOverlay
    {
        get
        {
            return Playfield.ForegroundColorOverlay;
        }
    }

    [Browsable(false), XmlIgnore]
    public bool FreezeTileAnimations { get; set; }
    [Browsable(false), XmlIgnore]
    public bool FreezeTileSpeedModifiers { get; set; }

    [Browsable(false), XmlIgnore]
    public bool DisableCameraShake
    {
        get
        {
            return _disableCameraShake;
        }
        set
        {
            _disableCameraShake = value;
            foreach (var gameCam in GameCameras)
            {
                gameCam.DisableCameraShake = value;
            }

            if (value)
            {
                ClearGeneralCameraShake();
            }
        }
    }

    [Browsable(false), XmlIgnore]
    public override bool SustainCurrentLoopingSounds
    {
        get { return _sustainLoopedSounds; }
    }


    [Browsable(false), XmlIgnore]
    public IShader MainShader { get; set; }

    [Browsable(false), XmlIgnore]
    public IShaderData MainShaderData { get; set; }

    [Browsable(false), XmlIgnore]
    public IShader WipeShader { get; set; }

    [Browsable(false), XmlIgnore]
    public IShaderData WipeShaderData { get; set; }

    [Browsable(false), XmlIgnore]
    public IShader HUDShader { get; set; }

    [Browsable(false), XmlIgnore]
    public IShaderData HUDShaderData { get; set; }

    [XmlIgnore]
    public bool Is3D
    {
        // Follows the playfield's flag when there is a playfield, and the engine default
        // otherwise. Setting it with no playfield has no effect.
        get
        {            
            if (Playfield != null)
            {
                return Playfield.Is3D;
            }
            else
            {
                return EngineSettings.Singleton.Default3DScenes;
            }
        }
        set
        {
            if (Playfield != null)
            {
                Playfield.Is3D = value;
            }
        }
    }

    [Browsable(false), XmlIgnore]
    public Vector2 PlayfieldSize
    {
        get
        {
            // Size of the collision layer's rectangle, or zero when there is no playfield or
            // collision layer.
            var layer = Playfield?.CollisionLayer;
            return layer == null ? Vector2.Zero : layer.GetLayerRect().Size();
        }
    }

    [Browsable(false), XmlIgnore]
    public bool IsReadyForCutsceneLock
    {
        get
        {
            // Returns false if any spawned player is not ready for the lock, and also false if no
            // PlayerInfo is ready for the starting cutscene. PlayerInfos with no spawned object
            // are skipped in the first check.
            bool hasPlayer = false;
            foreach (var playerInfo in PlayerManager.Singleton.Players)
            {
                if (playerInfo.IsReadyForStartingCutscene)
                {
                    hasPlayer = true;
                }
                var player = Active.GetPlayer(playerInfo);

                // expected to exist
                if (player != null)
                {
                    if (!player.IsReadyForCutsceneLock)
                    {
                        return false;
                    }
                }
            }
            if (!hasPlayer)
            {
                return false;
            }
            return true;
        }
    }

    [Browsable(false), XmlIgnore]
    public bool HideHUD { get; set; } = false;

    #region Editor-only methods

    /**
     * Forces group tag checkboxes to appear on tile objects for group tagging mode
     */
    [Browsable(false), XmlIgnore]
    public Func<GameObject2d, bool> EditorGroupTaggingPredicate { get; set; }

    [Browsable(false), XmlIgnore]
    public bool EditorLockSelection { get; set; }

    [Browsable(false), XmlIgnore]
    public GameObject2d EditorSelectionBeforeTagging { get; set; }

    [Browsable(false), XmlIgnore]
    public Rectangle? EditorGroupEditZone { get; set; } = null;

    [Browsable(false)]
    public event EventHandler<EventArgs> EditorGameObjectListResized;

    /**
     * Notify a resize event finished. Used for Editor undo system right now
     */
    public void EditorNotifyGameObjectListResized()
    {
        // Outside the editor no one is notified.
        if (!ContextManager.Singleton.EditorMode)
        {
            return;
        }

        EditorGameObjectListResized?.Invoke(this, new EventArgs());
    }

    #endregion

    /// <summary>
    /// Perform any setup for Context creation
    /// </summary>
    public override void Init()
    {
        // The order matters here. The scene registers and becomes active, base scene duplicates
        // are merged, shared render targets are created, the playfield is loaded and every object
        // is bound to this scene. After that come the playfield and HUD init, Reset, cameras and
        // SceneInfo, and finally objects that do not belong to the current difficulty or game mode
        // are removed.
        Started = false;
        SpawnerEnabledOnStart = this.SpawnerEnabled;

        // A scene built while loading base scenes or serializing was not registered by the
        // constructor, so Init registers it now.
        lock (_openScenes)
        {
            if (!_openScenes.Contains(this))
            {
                _openScenes.Add(this);
            }
        }

        _activeScene = this;

        FlattenBaseScenes();

        // The target arrays are static and shared by every scene. They hold one slot per player
        // plus one, and each target is created only once, at the game resolution.
        if (_hudViews == null)
        {
            // 2-player fixed resolution
            _hudViews = new RenderTarget2D[EngineSettings.Singleton.MaxPlayers + 1];
            _wipeTransitionViews = new RenderTarget2D[EngineSettings.Singleton.MaxPlayers + 1];
        }

        // Set up wipe transition buffers
        for (int i = 0; i < _wipeTransitionViews.Length; i++)
        {
            if (_wipeTransitionViews[i] == null)
            {
                _wipeTransitionViews[i] = new RenderTarget2D(Renderer.Singleton.GraphicsDevice,
                    (int)EngineSettings.Singleton.GameResolution.X,
                    (int)EngineSettings.Singleton.GameResolution.Y,
                    false, SurfaceFormat.Color, DepthFormat.Depth24, 0, RenderTargetUsage.PreserveContents);
            }

            if (_hudViews[i] == null)
            {
                _hudViews[i] = new RenderTarget2D(Renderer.Singleton.GraphicsDevice,
                    (int)EngineSettings.Singleton.GameResolution.X,
                    (int)EngineSettings.Singleton.GameResolution.Y,
                    false, SurfaceFormat.Color, DepthFormat.Depth24, 0, RenderTargetUsage.PreserveContents);
            }
        }

        // The check comes after the render targets exist, so a second Init throws without touching
        // this scene's state.
        if (_initialized)
        {
            throw new Exception("already initialized!!");
        }
        base.Init();

        CollisionManager.Init();

        GameObjectPoolManager.Singleton.Init();

        // A playfield may already exist from the PlayfieldPath setter. It is only loaded here when
        // none exists yet.
        if (Playfield == null)
        {
            LoadPlayfield();
        }

        // init registry
        Registry.ClearAll();

        // Objects restored from data may not point back to this scene yet, so each one is bound to
        // it here.
        lock (_goListMutex)
        {
            foreach (var objData in GameObject2dList)
            {
                if (objData.GameObject != null)
                {
                    objData.GameObject.Scene = this;
                }
            }
        }

        Playfield.Init();
        // A new empty scene in the editor gets the engine's default camera object, placed at the
        // origin.
        if (ContextManager.Singleton.EditorMode)
        {
            if (GameObject2dList.Count == 0)
            {
                // if editor, spawn in default camera
                Playfield.GOLayer.CreateObject("Actor2d\\" + EngineSettings.Singleton.DefaultCameraTemplate, Vector2.Zero);
            }    
        }

        if (HUD != null)
        {
            if (!HUD.Initialized)
            {
                HUD.Init();
            }
        }

        // The override list is static, so each scene start clears entries left by an earlier
        // scene.
        MinimapOverride.Clear();

        // The handler only marks the cameras for an update. Uninit unsubscribes it, so the two
        // calls come in pairs.
        Renderer.Singleton.GraphicsDevice.DeviceReset += GraphicsDeviceReset;

        // Reset runs while _initialized is still false, so its SpawnPlayers call spawns nobody.
        // The first players appear in a later Tick.
        Reset();

        _initialized = true;

        UpdateCameras();

        // SceneInfoType decides which SceneInfo class is created for scenes that have none.
        if (SceneInfo == null)
        {
            SceneInfo = (SceneInfo)Activator.CreateInstance(SceneInfoType);
        }

        if (SceneInfo != null)
        {
            SceneInfo.Init();
        }

        // Clean out non-difficulty/gamemode objects
        if (!ContextManager.Singleton.EditorMode)
        {
            // In play mode, objects are removed only after the scan is finished, so the object
            // list is not changed while it is being enumerated.
            var removeObjects = new List<GameObjectData>();

            foreach (var goData in GameObject2dList)
            {
                var diffGroups = goData.GameObject.GetDifficultyGroups();
                foreach (var diffGroup in diffGroups)
                {
                    if (diffGroup.Type == GameObjectGroup.GroupType.Difficulty)
                    {
                        // With the setting on Hard, an object in groups Easy then Hard is added
                        // for Easy and then taken off the list at Hard, so it stays. An object in
                        // Easy and Normal only is queued for removal.
                        if (diffGroup.Difficulty == GameInfoBase.Singleton.DifficultySetting)
                        {
                            removeObjects.Remove(goData);
                            break;
                        }
                        else
                        {
                            removeObjects.Add(goData);
                        }
                    }
                }

                var gmGroups = goData.GameObject.GetGameModeGroups();
                foreach (var gmGroup in gmGroups)
                {
                    if (gmGroup.Type == GameObjectGroup.GroupType.GameMode)
                    {
                        // This is a substring test on the group's name. A group named "CoopVersus"
                        // keeps its objects for a mode named "Coop".
                        if (!gmGroup.Name.Contains(GameInfoBase.Singleton.GameModeName))
                        {
                            removeObjects.Add(goData);
                        }
                    }
                }
            }

            foreach (var removeData in removeObjects)
            {
                RemoveGameObject(removeData.GameObject);
            }
        }
    }

    public override void Uninit()
    {
        // Teardown runs in this order: sounds, caches, music (only if this is the current
        // context), SceneInfo, HUD, playfield, pools, collision, the open scene entry, objects,
        // cameras and the device reset handler.
        base.Uninit();
        AudioManagerBase.Singleton.StopAllSounds(false);

        // Clear out silly cache
        ResetCache();
        // Besides emptying each cached list, the cache dictionary itself is dropped, so the next
        // lookup builds new caches.
        _getGameObjectCache.Clear();

        // Stop the music if playing, only if we are the current active context
        if (ContextManager.Singleton.CurrentContext == this)
        {
            // Music is left alone when another context is current, because that music belongs to
            // it.
            AudioManagerBase.Singleton.StopMusic();
        }

        SceneInfo?.Uninit();
        SceneInfo = null;

        HUD?.Uninit();
        HUD = null;

        Playfield?.Uninit();
        Playfield = null;

        GameObjectPoolManager.Singleton.Uninit();
        CollisionManager.Uninit();

        lock (_openScenes)
        {
            // Walks backwards so that RemoveAt does not shift entries that are still to be
            // checked. Null entries are removed as well as this scene.
            for (int i = _openScenes.Count - 1; i >= 0; i--)
            {
                var scene = _openScenes[i];
                if (scene == null || scene == this)
                {
                    _openScenes.RemoveAt(i);
                }
            }
        }

        GameObject2dList.Clear();
        GameCameras.Clear();

        // Stop listening for those graphics reset events
        Renderer.Singleton.GraphicsDevice.DeviceReset -= GraphicsDeviceReset;

        PlayerSpawner = null;

        ParticleSystem.ReleasePool();
        _initialized = false;
    }

    // Sorts the players in ascending order by PlayerInfo.PlayerID
    public void SortPlayers()
    {
        // Builds a new dictionary by inserting the entries in ascending PlayerID order. References
        // taken earlier through Players still point to the old dictionary.
        _players = _players.OrderBy(x => x.Key.PlayerID).ToDictionary(x => x.Key, x => x.Value);
    }

    /**
     * Reset the scene; do not update positions at all
     */
    public override void Reset()
    {
        // Returns the scene to its start state without moving objects. It is used by Init, by the
        // reset hotkey path in Tick, and by any other caller.
        RequestSpawnerEnabledCheck = false;
        AnimationMessagesDisabled = false;
        Started = false;

        ResetCache();

        foreach (var playerInfo in PlayerManager.Singleton.Players)
        {
            playerInfo.ResetInBetweenLevels();
        }

        // The starting spawner value is put back and every blocker is dropped. If the level start
        // cutscene is disabled, the spawner is forced on.
        SpawnerEnabled  = SpawnerEnabledOnStart;
        _objectsDisablingSpawns.Clear();

        if (GameInfoBase.Singleton.IsLevelStartCutsceneDisabled)
        {
            SpawnerEnabled = true;
        }

        base.Reset();

        // Don't reset players yet; we want their scores maintained acorss restarts
        _attemptedToSpawnPlayersOnce = false;
        // The player objects are forgotten here. Scores live on PlayerInfo, which is not cleared.
        _players.Clear();

        // Paused is cleared before PauseDisabled is reset. The PauseDisabled setter can only clear
        // a pause, never set one.
        Paused = false;
        PauseDisabled = false;

        // Resetting a scene makes it the active scene again.
        _activeScene = this;

        _sustainLoopedSounds = false;
        _joiningNetworkGame = false;

        AlphaMaskTexture = null;
        AlphaMaskInvert = false;

        // init registry
        Registry.ClearAll();

        // Objects may have been added since Init, so the binding to this scene is done again under
        // the list lock.
        lock (_goListMutex)
        {
            foreach (var objData in GameObject2dList)
            {
                if (objData.GameObject != null)
                {
                    objData.GameObject.Scene = this;
                }
            }
        }

        // Untagged objects and the group lookup by type are rebuilt from the object list as it
        // stands now.
        RepopulateGroupInfo();

        // Everything else (cameras, etc)
        HUD?.Reset();
        HideHUD = false;
        AllowSpawningOverPits = false;

        // When a reset was requested (Tick sets ShouldReset when F3 is pressed in debug),
        // StartGame runs on every PlayerInfo.
        if (ShouldReset)
        {
            // Reset all active players
            foreach (var info in PlayerManager.Singleton.Players)
            {
                info.StartGame();
            }
        }

        Playfield?.Reset();
        DmgDisplay.Reset();
        CollisionManager.Reset();

        // Level music starts only when this scene is the current context.
        if (ContextManager.Singleton.CurrentContext == this)
        {
            PlayMusic();
        }

        SpeedRatio = 1.0f;

        // Hit lag
        FreezeFrameDuration = 0;

        // Screen shake
        DisableCameraShake = false;

        // Tiles and Tile specific data
        FreezeTileAnimations = false;
        FreezeTileSpeedModifiers = false;

        // Play mode falls back to the renderer's simple shader. Fresh shader data is created on
        // every reset.
        if (!ContextManager.Singleton.EditorMode)
        {
            MainShader = MainShader ?? Renderer.Singleton.SimpleShader;
            MainShaderData = MainShader.CreateData();
        }

        // These go through the playfield's color overlays, so a playfield must exist here.
        BackgroundAmbientColor = Color.Transparent;
        ForegroundAmbientColor = Color.Transparent;

        AudioManagerBase.Singleton.MusicDimVolume = 1;

        SceneInfo?.Reset();

        GameInfoBase.Singleton.SceneReset();

        // spawn player
        SpawnPlayers(true, Vector3.Zero);
        // Spawning runs first, then each camera is forced to reset and placed with a zero time
        // step, so it starts at its target and does not pan there.
        foreach (var gameCam in GameCameras)
        {
            gameCam.ForceReset = true;
            gameCam.UpdatePosition(0);
        }

        UpdateCameras();

        // Started becomes true only after players have been spawned and cameras placed.
        Started = true;

        HUD?.PostReset();

        EditorHasChanges = false;
    }

    public override void ProcessMessage(SyrirenObject sender, int messageType, MessageExtraInfo param)
    {
        base.ProcessMessage(sender, messageType, param);

        // Only message type 4 is handled here. It marks the scene as joining a network game until
        // the next Reset.
        if (messageType == 4)
        {
            _joiningNetworkGame = true;
        }
    }

    /** Force-disable the spawner for cutscenes, etc */
    public void RequestSpawnerDisabled(GameObject2d obj)
    {
        // Each object is added once, however many times it asks. One removal is enough to take it
        // back off.
        if (!_objectsDisablingSpawns.Contains(obj))
        {
            _objectsDisablingSpawns.Add(obj);
        }
    }

    public void CleanUpCutsceneLockRequests(float deltaTime)
    {
        // The delay counts down by the scaled frame time. Blockers whose object has become
        // inactive are dropped without calling StopRequestSpawnerDisabled, so no delay starts for
        // them.
        if (_delayEnableSpawn > 0)
        {
            _delayEnableSpawn -= deltaTime;
        }

        // Walks backwards so that RemoveAt keeps the remaining indexes valid.
        for (int i = _objectsDisablingSpawns.Count - 1; i >= 0; i--)
        {
            if (!_objectsDisablingSpawns[i].Active)
            {
                _objectsDisablingSpawns.RemoveAt(i);
            }
        }
    }

    public void StopRequestSpawnerDisabled(GameObject2d obj)
    {
        _objectsDisablingSpawns.Remove(obj);
        // For example, at 1/60 s per Tick the spawner stays off for about six ticks after the last
        // blocker leaves. A new blocker arriving in that time keeps it off.
        if (_objectsDisablingSpawns.Count ==  0)
        {
            _delayEnableSpawn = 0.1f; // delay for a bit before enabling spawner to process immediate stop/starts
        }
    }

    public void PlayMusic(bool restartIfAlreadyPlaying = false)
    {
        // Nothing plays when Music is empty. The same track is not restarted unless
        // restartIfAlreadyPlaying is true, and both sides of the "|" are always evaluated.
        if (!String.IsNullOrEmpty(Music) &&
                (AudioManagerBase.Singleton.CurrentMusicName != LEVEL_MUSIC_EVENT_PATH + Music | restartIfAlreadyPlaying ))
        {
            AudioManagerBase.Singleton.PlayMusic(LEVEL_MUSIC_EVENT_PATH + Music, MusicIntro, true, false);
        }
    }


    /** NOT SAFE TO USE AT ANY POINT OTHER THAN MODIFIER EDITING */
    public void ReplaceTileset(string find, string replace)
    {
        // Every tile layer whose tileset file name matches find exactly is switched to replace.
        // Other layer types are skipped.
        for (int i = 0; i < Playfield.LayerList.Count; i++)
        {
            var tileLayer = Playfield.LayerList[i] as TileLayer;
            if (tileLayer != null)
            {
                if (tileLayer.TilesetFilename == find)
                {
                    tileLayer.TilesetFilename = replace;
                }
            }
        }
    }

    private Vector3 GetSpawnPosition(int index, bool atSpawnPoint)
    {
        // A nonzero ForcedSpawnPos overrides everything else, but only for the scene whose ID is
        // 0.
        if (ForcedSpawnPos != Vector3.Zero && SceneID == 0)
        {
            return ForcedSpawnPos;
        }

        // Find suitable spawn point
        var allSpawnPoints = this.GetGameObjectsOfType<PlayerSpawnPoint>();
        Vector3 spawnCandidate = Vector3.Zero;
        Vector3 spawnCandidateFallback = Vector3.Zero;
        // A current camera must exist here, because its screen zone, center and position are used
        // below.
        var cameraRect = CurrentCamera.GetScreenZone();
        bool spawnSet = false;
        bool spawnFallbackSet = false;
        foreach (PlayerSpawnPoint spawnPoint in allSpawnPoints)
        {
            // The first spawn point always becomes the fallback. After that only points with this
            // player's index are looked at, and each one replaces the fallback and may become the
            // chosen spawn.
            if (spawnPoint.PlayerIndex == index || !spawnFallbackSet)
            {
                spawnFallbackSet = true;
                spawnCandidateFallback = spawnPoint.Position;
                // When spawning at spawn points any matching point is accepted. Otherwise the
                // point must lie inside the camera's screen zone.
                if (atSpawnPoint || cameraRect.Contains(spawnPoint.Position2D))
                {
                    spawnSet = true;
                    spawnCandidate = spawnPoint.Position;
                }
            }
        }
        // If no spawn point qualified, the position of the first active player object found is
        // reused, so a joining player appears next to one already in play.
        if (!spawnSet)
        {
            bool secondChance = false;
            foreach (var player in Players.Values)
            {
                foreach (var p in player)
                {
                    if (!secondChance)
                    {
                        var go = (GameObject2d)p;
                        if (go.Active && p.IsActivePlayerObject)
                        {
                            spawnCandidate = go.Position;    // re-use spawn pos if there's no other spawn points
                            secondChance = true;
                        }
                    }
                }
            }

            // If there is no player to reuse either, the playfield is scanned for open space,
            // starting at the camera's center column.
            if (!secondChance)
            {
                bool foundValidSpawnLocaion = false;
                // The scan step is the collision layer's tile scale. With a scale of 16, each step
                // moves 16 units.
                int col = Playfield.CollisionLayer.TileScale;
                float rowTop = CurrentCamera.CenterPos.Y;

                // We should always make sure we look at the camera center position first.
                Vector2 spawnSearch = CurrentCamera.CenterPos;
                // The scan starts at the bottom edge of the camera view and moves up.
                spawnSearch.Y = CurrentCamera.Position.Y + cameraRect.Height;

                if (Playfield != null)
                {
                    // The scan keeps stepping until it has found a spot and also reached the
                    // camera's center row. Later hits between the bottom and the center replace
                    // earlier ones, so the highest qualifying cell in that span is kept.
                    while (!foundValidSpawnLocaion || spawnSearch.Y > rowTop) // ignore fallback condition if we found a spawn point that's good
                    {
                        var flag = Playfield.GetPlayfieldFlagAtPos(spawnSearch);
                        // Only empty cells count, and bottomless pits count too when
                        // AllowSpawningOverPits is set.
                        var flagConsidered = (AllowSpawningOverPits ? PlayfieldFlag.Empty | PlayfieldFlag.BottomlessPit : PlayfieldFlag.Empty);
                        if ((flag & flagConsidered) != 0)
                        {
                            var flagBelow = Playfield.GetPlayfieldFlagAtPos(spawnSearch + new Vector2(0, 16));  // we don't want them to spawn on the edge of ledge
                            var flagAbove = Playfield.GetPlayfieldFlagAtPos(spawnSearch + new Vector2(0, -16));
                            // The cells 16 units above and below must also count as open, which
                            // keeps spawns away from ledge edges and low ceilings.
                            if ((flagBelow & flagConsidered) != 0 && (flagAbove & flagConsidered) != 0)
                            {
                                // Spawn must not start inside ceiling.
                                float yOffset = Math.Max((float)Playfield.GetHeightAtPos(spawnSearch).Height, 0);
                                // Only heights below 32767 are accepted. Negative heights are
                                // treated as 0.
                                if (yOffset < 32767)
                                {
                                    foundValidSpawnLocaion = true;
                                    spawnCandidate = spawnSearch.ToVector3();
                                    // In 3D scenes with ceiling drops, the spawn is raised by the
                                    // ground height plus one view height, so the player falls into
                                    // place.
                                    if (Is3D && EngineSettings.Singleton.ShouldSpawnDropFromCeiling)
                                    {
                                        spawnCandidate.Z += yOffset + cameraRect.Height;
                                    }
                                }

                            }
                        }

                        // Continue search
                        spawnSearch.Y -= col;
                        // When Y drops below zero, the scan moves one step left and starts again
                        // from the bottom of the view.
                        if (spawnSearch.Y < 0)
                        {
                            spawnSearch.X -= col;
                            spawnSearch.Y = CurrentCamera.Position.Y + cameraRect.Height;
                        }
                        // When the scan runs past the left edge of the level, a failure is
                        // reported and the fallback spawn point position is used.
                        if (spawnSearch.X < 0)
                        {
                            Fail.Throw("Unable to find valid position. Using fallback position.");

                            // Fallback. No valid spawn point in the entire level.
                            spawnCandidate = spawnCandidateFallback;
                            break;
                        }
                    }
                }
            }
        }

        // For spawns that are not at spawn points in 3D scenes, Z is set again from the ground
        // height at the final position. When ceiling drops are on, the game resolution height is
        // added. This replaces any Z set during the scan.
        if (!atSpawnPoint)
        {
            // Make sure fall Z position is on 3D volume
            if (Is3D)
            {
                spawnCandidate.Z = Math.Max((float)Playfield.GetHeightAtPos(spawnCandidate.ToVector2()).Height, 0);
                if (EngineSettings.Singleton.ShouldSpawnDropFromCeiling)
                {
                    spawnCandidate.Z += EngineSettings.Singleton.GameResolution.Y;
                }
            }
        }

        return spawnCandidate;
    }

    /**
     * Attempts to spawn a player for a player info (and info). If unsuccessful, returns false.
     * This will spawn players on spawn points, or in the middle of the screen if no spawn points are available.
     */
    public bool SpawnPlayer(PlayerInfo playerInfo, bool atSpawnPoint, Vector3 atPos, bool forceSpawn = false)
    {
        // The guards below return false, in this order, when: the scene is not initialized, there
        // is no info, a network join is pending, the spawner is off (unless forced), a network
        // player has no game sync yet (unless forced), there is no actor template, the player is
        // already present, or the player cannot spawn now. The position is atPos when that is
        // nonzero, and GetSpawnPosition otherwise.
        if (!_initialized)
        {
            return false;
        }

        if (playerInfo == null)
        {
            // Dud/null
            return false;
        }

        if (_joiningNetworkGame)
        {
            return false; // don't spawn players before network is synced
        }

        if (!SpawnerEnabled && !forceSpawn)
        {
            // don't spawn players when cutscene is locked
            return false;
        }
        if (playerInfo.IsNetworkPlayer && !NetworkManagerBase.Singleton.ReceivedGameSync && !forceSpawn)
        {
            // don't spawn in network user players unless we have received the game sync
            return false;
        }

        if (string.IsNullOrEmpty(playerInfo.GetActorTemplate(0)))
        {
            // don't spawn the player if there's no template
            return false;
        }

        // Skip spawning anyone if they're already there
        if (_players.ContainsKey(playerInfo))
        {
            // A PlayerInfo already in the dictionary is never spawned twice. RemovePlayer or Reset
            // must remove it first.
            return false;
        }

        if (!playerInfo.CanCurrentlySpawn)
        {
            return false;
        }

        // Spawn position point
        var spawnCandidate = atPos != Vector3.Zero ? atPos : GetSpawnPosition(playerInfo.PlayerID, atSpawnPoint);

        // Spawn player character
        GameInfoBase.Singleton.SpawnPlayer(playerInfo, spawnCandidate, atSpawnPoint, forceSpawn);

        // Handle stuff after player was spawned in scene.
        MessageSystem.Singleton.SendMessage(null, 17, new PlayerMessageExtraInfo
        {
            PlayerInfo = playerInfo
        });

        // True means a spawn was requested from GameInfoBase and message 17 was sent with the
        // PlayerInfo. The object itself is created outside this class.
        return true;
    }

    public void SpawnPlayers(bool atSpawnPoint, Vector3 atPos, bool forcedSpawn = false)
    {
        // Tries every PlayerInfo known to PlayerManager. Players already present or blocked by the
        // guards in SpawnPlayer are just skipped.
        bool spawnedAny = false;
        foreach (var info in PlayerManager.Singleton.Players)
        {
            if (SpawnPlayer(info, atSpawnPoint, atPos, forcedSpawn))
            {
                spawnedAny = true;
            }
        }
        // The first spawn round counts as done only when the scene is initialized, the spawner is
        // on, and some player exists or was just spawned.
        if (_initialized)
        {
            if (SpawnerEnabled)
            {
                if (spawnedAny || Players.Count > 0)
                {
                    _attemptedToSpawnPlayersOnce = true;
                }
            }
        }

        // Every spawn pass ends by dropping players whose PlayerInfo has left PlayerManager.
        CleanupRemovedPlayers();
    }

    /**
     * Compares the current list of player info with active players in the scene and removes players not belonging.
     * Used in cleanup and after Respawn would set the CanCurrentlyRespawn field to false.
     */
    public void CleanupRemovedPlayers()
    {
        // The keys to remove are collected first, because RemovePlayer changes the dictionary that
        // is being enumerated.
        if (!CanCleanupRemovedPlayers)
        {
            return;
        }

        // Cleanup any players respawning/removed players
        var removeList = new List<PlayerInfo>();
        foreach (var info in _players)
        {
            if (!PlayerManager.Singleton.Players.Contains(info.Key))
            {
                removeList.Add(info.Key);
            }
        }

        foreach (var info in removeList)
        {
            RemovePlayer(info);
        }
    }

    public bool RemovePlayer(PlayerInfo info)
    {
        // Each object is taken off the current camera's targets, deactivated and told it was
        // removed. Then the list and the entry are dropped and the method returns true.
        if (_players.ContainsKey(info))
        {
            foreach (var player in _players[info])
            {
                CurrentCamera?.RemoveTarget((GameObject2d)player);
                ((GameObject2d)player).Active = false;
                ((IPlayer)player).Removed();
            }
            _players[info].Clear();
            _players.Remove(info);
            return true;
        }
        // The key is not present here, so this removal finds nothing and returns false.
        return _players.Remove(info);
    }

    public bool HasPlayer(PlayerInfo info)
    {
        return GetPlayer(info) != null;
    }

    /// <summary>
    /// Get the player object of a specific index (if spawned in)
    /// </summary>
    public IPlayer GetPlayer(PlayerInfo info)
    {
        // Selection order: the active player object first, then any object whose game object is
        // active, then the first entry. An unknown or null info gives null.
        if (info == null)
        {
            return null;
        }
        if (_players.TryGetValue(info, out var value))
        {
            var player = value.Find(x => x.IsActivePlayerObject);
            if (player != null)
            {
                return player;
            }
            player = value.Find(x => x.GameObject.Active);
            if (player != null)
            {
                return player;
            }
            if (value.Count > 0)
            {
                return value[0];
            }
        }
        return null;
    }

    public void RepopulateGroupInfo()
    {
        // Clear out untagged
        UntaggedObjects.Clear();

        // An object counts as untagged when no group lists its Id among its members. Entries with
        // no GameObject are ignored.
        foreach (var entry in GameObject2dList)
        {
            var obj = entry.GameObject;
            if (obj != null)
            {
                bool gotGroupAssignment = true;
                foreach (var group in Groups)
                {
                    if (group.Members.ContainsKey(obj.Id))
                    {
                        gotGroupAssignment = false;
                        break;
                    }
                }

                if (gotGroupAssignment)
                {
                    UntaggedObjects.Add(entry);
                }
            }
        }


        // The lookup by type is rebuilt in the same order as Groups, so each type's list keeps the
        // original group order.
        GroupsByTypes.Clear();
        for (int i = 0; i < Groups.Count; i++)
        {
            GameObjectGroup go = Groups[i];
            List<GameObjectGroup> groupByType = null;
            if (!GroupsByTypes.TryGetValue(go.Type, out groupByType))
            {
                groupByType = new List<GameObjectGroup>();
                GroupsByTypes.Add(go.Type, groupByType);
            }

            groupByType.Add(go);
        }
    }

    public bool ShouldProcessGameObject(GameObject2d go)
    {
        return true;
    }

    public void InitGameObjects()
    {

    }

    public void AddGameObject(GameObjectData newObj, bool validateNames = true)
    {
        // The add and its follow-up run under one lock, so ID lookups never see a new object
        // before it is bound to the scene.
        lock (_goListMutex)
        {
            GameObject2dList.Add(newObj);
            OnObjectAdded(newObj, validateNames);
        }
    }

    public void InsertGameObject(int index, GameObjectData newObj, bool validateNames = true)
    {
        lock (_goListMutex)
        {
            // Same as AddGameObject, except that the object goes at a given index. An index past
            // the end throws.
            GameObject2dList.Insert(index, newObj);
            OnObjectAdded(newObj, validateNames);
        }
    }

    private void OnObjectAdded(GameObjectData newObj, bool validateNames = true)
    {
        // Objects added while a base scene loads are marked as base scene objects, which affects
        // FlattenBaseScenes and the saving filter.
        newObj.GameObject.Scene = this;

        newObj.GameObject.IsBaseSceneObject = LoadingBaseScenes;
        if (ContextManager.Singleton.EditorMode)
        {
            // Only editor adds outside base scene loading drop the type caches, rename the object
            // to a generated name (when validateNames is set) and notify listeners.
            if (!LoadingBaseScenes)
            {
                ResetCache();
                if (validateNames)
                {
                    newObj.GameObject.Name = Playfield.GOLayer.GenerateObjectName(newObj.GameObject);
                }
                EditorNotifyGameObjectListResized();
            }
        }

    }

    /// <summary>
    /// Handles graphics device resets. It only marks the cameras for an update, and the next Tick
    /// does the work.
    /// </summary>
    private void GraphicsDeviceReset(object sender, EventArgs e)
    {
        // Reset the projection matrix in the event of a screen resize
        _adjustCameras = true;
    }

    /**
     * Apply a general camera shake to all cameras
     * if range param is supplied, applies to cameras within range of pos
     */
    public void ApplyGeneralCameraShakeInRange(Vector2 pos, float range, Vector2 initialShake, float duration)
    {
        foreach (GameCamera2d gameCam in GameCameras)
        {
            // A range of zero or less shakes every camera. Otherwise only cameras whose center is
            // closer than range to pos are shaken. With a range of 100, a camera centered 60 units
            // away shakes and one 150 units away does not.
            var diff = gameCam.CenterPos - pos;
            if (range <= 0 || range > diff.Length())
            {
                gameCam.ApplyCameraShake(initialShake, duration);
            }
        }
    }

    public void ApplyGeneralCameraShake(Vector2 initialShake, float duration, RumbleLevel rumble = RumbleLevel.None, SyrirenInputType inputType = SyrirenInputType.Max, ulong handle = 0)
    {
        foreach (GameCamera2d gameCam in GameCameras)
        {
            gameCam.ApplyCameraShake(initialShake, duration);
        }
        // Rumble is requested only when a level above None is given, and it uses the same duration
        // as the shake.
        if (rumble != RumbleLevel.None)
        {
            InputManagerBase.Singleton.SetRumble(inputType, handle, rumble,  duration);
        }
    }

    public void ClearGeneralCameraShake()
    {
        foreach (GameCamera2d gameCam in GameCameras)
        {
            gameCam.ClearCameraShake();
        }
    }

    /// <summary>
    /// Load any additional data after Init, meant to be overriden to do any specific loading operations
    /// </summary>
    public override void Load()
    {
        // The playfield must exist before Load is called, because it is loaded without a null
        // check.
        base.Load();

        Playfield.Load();

        if (HUD != null)
        {
            HUD.Load();
        }

        // In the editor, loading also runs setup validation on the scene and on every object.
        if (ContextManager.Singleton.EditorMode)
        {
            var validator = new ContextValidator((IContextValidateLog)Activator.CreateInstance(DefaultValidationLogType));
            ValidateSetup(validator);
        }
    }

    public static void ClearOpenScenes()
    {
        // Each scene is made active just before its Uninit, so code that reads Active during
        // teardown sees the scene being torn down. Then the scene that was active before is
        // uninitialized too, and Active ends as null.
        var orig = _activeScene;
        lock (_openScenes)
        {
            for (int i = 0; i < _openScenes.Count; i++)
            {
                var scene = _openScenes[i];
                _activeScene = scene;
                scene?.Uninit();
            }

            _openScenes.Clear();

            _activeScene = orig;
            _activeScene?.Uninit();
            _activeScene = null;
        }
    }

    public static Scene2d FindOpenScene(SceneInfo info)
    {
        // Matching uses reference equality on SceneInfo. A null info matches the first open scene
        // that has no SceneInfo.
        for (int i = 0; i < _openScenes.Count; i++)
        {
            var scene = _openScenes[i];
            if (scene != null)
            {
                if (scene.SceneInfo == info)
                {
                    return scene;
                }
            }
        }
        return null;
    }

    public static bool SwitchToScene(SceneInfo info, bool handleFocusEvents = true)
    {
        // Returns false when no open scene holds that SceneInfo.
        return SwitchToScene(FindOpenScene(info), handleFocusEvents);
    }

    public static bool SwitchToScene(Scene2d scene, bool handleFocusEvents = true)
    {
        // The old scene loses focus even if the target turns out to be null. In that case nothing
        // becomes active in its place and the call returns false.
        if (_activeScene != null && handleFocusEvents)
        {
            _activeScene.LoseFocus();
        }

        if (scene != null)
        {
            _activeScene = scene;

            _log.Info($"Switching scene to {scene.Name}");

            // The new scene's cameras are laid out again on its next Tick, and its group lookups
            // are rebuilt before it regains focus.
            scene._adjustCameras = true;

            scene.RepopulateGroupInfo();

            if (handleFocusEvents)
            {
                scene.RegainFocus();
            }

            return true;
        }
        return false;
    }

    private bool TestEveryoneReady()
    {
        // The first call sets Ready. This and every later call return true.
        if (Ready)
        {
            return true;
        }

        Ready = true;

        return Ready;
    }

    public override void Pause(MenuController controller)
    {
        // Pausing is skipped when already paused or when the HUD refuses a menu pause. Otherwise
        // the controller is recorded as the pause owner and the pause sound plays.
        base.Pause(controller);

        if (!Paused)
        {
            if (HUD != null)
            {
                if (!HUD.CanMenuPause)
                {
                    return;
                }
                HUD.PauseOwner = controller;
            }

            Paused = true;
            AudioManagerBase.Singleton.PlaySound(MenuSettings.Singleton.MenuPauseSound, -1);
        }
    }

    /**
     * Clear the cache of GameObject2d objects, done multiple points each frame.
     */
    private void ResetCache()
    {
        // Empties every per-type cache. The next GetGameObjectsOfType call fills the cache again
        // from the object list.
        foreach (var cache in _getGameObjectCache.Values)
        {
            cache.Reset();
        }
    }

    /**
     * Execute a frame of the scene. Calls the Master Update loop, Entity updates then World/Playfield updates.
     */
    public override void Tick(float deltaTime)
    {
        // Caches are cleared at the start of every frame, so type queries see objects added during
        // the previous frame.
        ResetCache();

        // A reset requested during this Tick is acted on near its end.
        ShouldReset = false;

        var speedModifier = SpeedRatio;
        bool invulnModifier = false;

        // Pot hole
        if (Menu.CheatManager.Singleton.IsActive(CheatManager.CheatID.CheatLoadIn))
        {
            // This cheat stops time completely and turns on the frame advance mode below.
            speedModifier *= 0.0f;
            invulnModifier = true;
        }

        // Slow motion
        var modifier = Menu.CheatManager.Singleton.GetValue(CheatManager.CheatID.CheatTimeLimit);
        // Each cheat value multiplies the speed. For example, SpeedRatio 1 with value 2 gives 0.5,
        // so a 0.016 s frame advances the scene by 0.008 s. Value 6 stops time and turns on frame
        // advance.
        switch (modifier)
        {
            case 1: speedModifier *= 2.0f; break;
            case 2: speedModifier *= 0.5f; break;
            case 3: speedModifier *= 0.2f; break;
            case 4: speedModifier *= 0.1f; break;
            case 5: speedModifier *= 0.05f; break;
            case 6: speedModifier *= 0.0f; invulnModifier = true; break;
            default: break;
        }

        // During a freeze frame the rest of Tick is skipped. The freeze countdown uses the real,
        // unscaled frame time.
        if (!Paused)
        {
            if (TickFreezeFrame(deltaTime))
            {
                return;
            }
        }

        _sustainLoopedSounds = false;

        // Frame advance debug
        if (invulnModifier && InputManagerBase.Singleton.IsKeyJustPressed(Keys.Space))
        {
            // While time is stopped by a cheat, pressing Space runs one frame at normal speed.
            speedModifier = 1.0f;
        }

        deltaTime *= speedModifier;

        // Everything from here on, including the base context tick, uses the scaled time step.
        base.Tick(deltaTime);

        // Don's start updating until everyone's ready
        var everyoneReady = TestEveryoneReady();

        // Tick collision before tiles, so we can tick plattform movements right away
        if (!Paused && !_joiningNetworkGame)
        {
            // The playfield ticks before collision, so platform movement is already applied when
            // collisions are checked.
            if (Playfield != null)
            {
                Playfield.Tick(deltaTime);
            }

            // don't execute attacks/interactions until everyone's ready
            if (everyoneReady && IsActive)
            {
                // Collision and attack boxes run only for the active scene, and only once everyone
                // is ready.
                CollisionManager.Tick(deltaTime);
                CollisionManager.DoAttackBoxCollision(GameObject2dList);
            }
        }
        else
        {
            // While the scene is paused or joining, only the per-camera HUDs keep ticking.
            foreach (var cam in GameCameras)
            {
                if (cam.HUD != null)
                {
                    // update HUD when paused
                    cam.HUD.Tick(deltaTime);
                }
            }
        }

        HUD?.Tick(deltaTime);

        // The freeze flag is passed on to the playfield every frame. This line runs even while
        // paused, so a playfield must exist.
        Playfield.FreezeTileAnimations = FreezeTileAnimations;
        if (everyoneReady && !Paused && Playfield != null && !_joiningNetworkGame)
        {
            // Playfield should be player position and camera dependent
            // If there are split screens, they should have a playfield rendering 
            // perspective for each player...
            Playfield.PostTick(deltaTime);
        }

        // the camera should get updated last
        if (deltaTime > 0)
        {
            // Cameras do not move when the scaled time step is zero. While paused, only cameras
            // forced to reset still update.
            foreach (var cam in GameCameras)
            {
                if (!Paused || cam.ForceReset)
                {
                    cam.UpdatePosition(deltaTime);
                }
            }
        }

        // Update damage number position
        if (!Paused && !_joiningNetworkGame)
        {
            DmgDisplay.Tick(deltaTime);
        }

        // In debug, F3 asks for a reset and P toggles collision display, but only when no Ctrl key
        // is held. Collision display is shown by unhiding the collision layer.
        if (CheatManager.Singleton.IsCheatDebugEnabled())
        {
            if (InputManagerBase.Singleton.IsKeyJustPressed(Keys.F3) &&
                !InputManagerBase.Singleton.IsKeyPressed(Keys.LeftControl) &&
                !InputManagerBase.Singleton.IsKeyPressed(Keys.RightControl))
            {
                ShouldReset = true;
            }
            if (InputManagerBase.Singleton.IsKeyJustPressed(Keys.P) &&
                !InputManagerBase.Singleton.IsKeyPressed(Keys.LeftControl) &&
                !InputManagerBase.Singleton.IsKeyPressed(Keys.RightControl))
            {
                PlayerManager.Singleton.CollisionVisible = !PlayerManager.Singleton.CollisionVisible;
            }
            if (Playfield != null)
            {
                // Hint: We use the Hidden toggle to show/hide collision layer.
                Playfield.CollisionLayer.Hidden = !PlayerManager.Singleton.CollisionVisible;
            }
        }

        // Camera layout changes are applied once per Tick at most, however many requests came in.
        if (_adjustCameras)
        {
            _adjustCameras = false;
            UpdateCameras();
        }

        // Spawning is retried every frame. Spawn points are used only until the first successful
        // spawn round.
        SpawnPlayers(!_attemptedToSpawnPlayersOnce, Vector3.Zero);

        CleanUpCutsceneLockRequests(deltaTime);
        FailSafeCutsceneLock(deltaTime);

        // A reset requested this frame stops all sounds, resets the scene and restarts the level
        // music even if it is already playing.
        if (ShouldReset)
        {
            AudioManagerBase.Singleton.StopAllSounds(false);
            Reset();
            PlayMusic(true);
        }

        SceneInfo?.PostTick(deltaTime);
    }

    public void AddRequestForFailSafeCutsceneLock(NetworkUserInfo user)
    {
        // Requests from local users and repeat requests from a queued user are ignored.
        if (user.IsLocal)
        {
            return;
        }
        if (_usersRequestingSpawnFailSafe.Contains(user))
        {
            return;
        }
        _usersRequestingSpawnFailSafe.Enqueue(user);
    }

    private void FailSafeCutsceneLock(float deltaTime)
    {
        // Even if we are not currently blocked, if a user requests a check, send a net packet
        if (NetworkManagerBase.Singleton.IsHost)
        {
            // Each queued user gets the host's current blocker list in its own CutsceneLock
            // packet.
            while (_usersRequestingSpawnFailSafe.Count > 0)
            {
                var user = _usersRequestingSpawnFailSafe.Dequeue();
                NetworkManagerBase.Singleton.PacketMan.Write((byte)SyrirenPacket.CutsceneLock, _objectsDisablingSpawns, false, user);
            }
        }
        else
        {
            // A client does nothing while the cooldown runs. After that, a pending check request
            // triggers the sanity check.
            if (_lastFailSafeRequestDelay > 0)
            {
                _lastFailSafeRequestDelay -= deltaTime;
            }
            else if (RequestSpawnerEnabledCheck)
            {
                DoNetworkCutsceneLockSanityCheck();
            }
        }

        // Requests are cleared every frame, whoever handled them. A check request that arrives
        // during the cooldown is dropped.
        _usersRequestingSpawnFailSafe.Clear();
        RequestSpawnerEnabledCheck = false;
    }

    public void DoNetworkCutsceneLockSanityCheck()
    {
        // Runs only on clients. A blocker that is a CutscenePlayer and is still playing makes the
        // lock legitimate, so nothing is sent.
        if (!NetworkManagerBase.Singleton.IsHost)
        {
            // Sanity check: host passed itself back as having a blocking object, but
            // __this__ object says it's still active
            foreach (var goBlocker in _objectsDisablingSpawns)
            {
                var player = goBlocker as CutscenePlayer;
                if (player != null)
                {
                    if (player.IsPlaying)
                    {
                        return; // it's appropiate for everything to be active
                    }
                }
            }

            // Otherwise the client asks the host for its blocker list and waits one second before
            // it can ask again.
            _lastFailSafeRequestDelay = 1.0f;
            NetworkManagerBase.Singleton.PacketMan.Write((byte)SyrirenPacket.CutsceneLock, null, false, NetworkManagerBase.Singleton.Host);
        }
    }

    public void HostGameObjectsBlocking(List<GameObject2d> objects)
    {
        // remove objects that don't belong
        for (int i = _objectsDisablingSpawns.Count - 1; i >= 0; i--)
        {
            // Blockers that are missing from the host's list are dropped. Blockers that only the
            // host has are not added here.
            if (!objects.Contains(_objectsDisablingSpawns[i]))
            {
                _objectsDisablingSpawns.RemoveAt(i);
            }
        }
    }

    private bool TickFreezeFrame(float deltaTime)
    {
        // Returns true while a freeze frame runs. FreezeFrameDuration can end below zero, which
        // then reads as no freeze.
        if (FreezeFrameDuration <= 0)
        {
            return false;
        }
        FreezeFrameDuration -= deltaTime;


        // Update whatever's on screen
        _sustainLoopedSounds = true;
        // Looping sounds are kept going. The playfield advances in freeze mode only when not
        // paused, and the HUD ticks only if it ignores freeze frames.
        if (!Paused)
        {
            Playfield?.TickFreezeFrame(deltaTime);
        }
        if (HUD != null && HUD.IgnoreFreezeFrame)
        {
            HUD.Tick(deltaTime);
        }

        return true;
    }

    public void AddCamera(GameCamera2d camera)
    {
        // A camera is listed only once, but its layout is recalculated on every call.
        if (!GameCameras.Contains(camera))
        {
            GameCameras.Add(camera);
        }
        _adjustCameras = true;
    }

    public void RemoveCamera(GameCamera2d camera)
    {
        // Removing a camera that is not in the list still requests a layout update.
        GameCameras.Remove(camera);
        _adjustCameras = true;
    }

    public override void RegainFocus()
    {
        base.RegainFocus();
        _activeScene = this;

        // Objects regain focus in reverse list order. Then a second pass runs PostRegainFocus, so
        // every object has regained focus before any post step runs.
        for (int i = GameObject2dList.Count - 1; i >= 0; i--)
        {
            GameObject2dList[i].GameObject.RegainFocus();
        }

        // We load the playfield BEFORE calling regain focus, so we must
        // manually do it here.
        for (int i = GameObject2dList.Count - 1; i >= 0; i--)
        {
            GameObject2dList[i].GameObject.PostRegainFocus();
        }

        // The HUD regains focus after the objects. The scene then ticks the playfield once with a
        // zero time step and tells SceneInfo last.
        if (HUD != null)
        {
            HUD.RegainFocus();
        }

        // Manually update playfield to stabilize Scene2d's state.
        Playfield.PostTick(0);

        SceneInfo?.RegainFocus();
    }

    public override void LoseFocus()
    {
        base.LoseFocus();

        // Objects lose focus in reverse list order, then the HUD and SceneInfo.
        for (int i = GameObject2dList.Count - 1; i >= 0; i--)
        {
            GameObject2dList[i].GameObject.LoseFocus();
        }

        if (HUD != null)
        {
            HUD.LoseFocus();
        }

        SceneInfo?.LoseFocus();
    }

    public override void ValidateSetup(ContextValidator validator)
    {
        base.ValidateSetup(validator);

        // Each object is validated after the context's own checks, and every result goes into the
        // same validator.
        foreach (var entry in GameObject2dList)
        {
            entry.GameObject.ValidateSetup(validator);
        }
    }

    public void SetPlayfieldPath(String newPath)
    {
        // Unlike the PlayfieldPath setter, this only stores the path and does not load a
        // playfield.
        _playfieldPath = newPath;
    }

    public Vector2 GetMousePosition()
    {
        var vec = InputManagerBase.Singleton.GetMousePosition();

        // With cameras present, the mouse's screen position is shifted by the current camera's
        // position to give world space.
        if (GameCameras.Count > 0)
        {
            vec += CurrentCamera.Position2D;
        }
        return vec;
    }

    /// <summary>
    /// Load the assigned playfield
    /// </summary>
    private void LoadPlayfield()
    {
        // Does nothing while base scenes load, so a base scene never replaces the playfield of the
        // scene that includes it.
        if (!LoadingBaseScenes)
        {
            GameObjectLayer goLayer = null;
            // The old object layer is kept so the objects already placed survive a playfield
            // change.
            if (Playfield != null)
            {
                goLayer = Playfield.GOLayer;
            }

            // An empty path gives a new blank playfield that uses the engine's default 3D setting.
            // Any other path is loaded as content.
            if (_playfieldPath == "")
            {
                Playfield = new Playfield(true);
                Playfield.Is3D = EngineSettings.Singleton.Default3DScenes;
                Playfield.InitLayers();
            }
            else
            {
                var context = ContextManager.Singleton;
                Playfield = context.LoadContent<Playfield>(_playfieldPath);
            }

            // The first object layer of the new playfield is replaced by the old one. Any later
            // object layers stay as loaded.
            if (goLayer != null)
            {
                for (int i = 0; i < Playfield.LayerList.Count && goLayer != null; i++)
                {
                    if (Playfield.LayerList[i] is GameObjectLayer)
                    {
                        Playfield.LayerList[i] = goLayer;
                        goLayer = null;
                    }
                }
            }

            if (Playfield != null)
            {
                Playfield.InitLayers();
            }
        }
    }

    private void LoadBaseScene()
    {
        // The caller's base scene loading flag is saved and restored at the end, so nested base
        // scene loads leave it as they found it.
        var loadingBaseScenes = LoadingBaseScenes;

        LoadingBaseScenes = true;

        bool allow = true;
        Scene2d scene = null;

        // Delete all objects instanced from the base scene
        for (int i = GameObject2dList.Count - 1; i >= 0; i--)
        {
            // Objects with a nonempty SceneOwner are removed first, so switching base scenes does
            // not stack objects from the old one.
            if (GameObject2dList[i].SceneOwner != "")
            {
                RemoveGameObject(GameObject2dList[i].GameObject);
            }
        }

        if (_baseSceneName != "" && allow)
        {
            var old = _sceneBeingLoaded;
            _sceneBeingLoaded = _baseSceneName;

            scene = ContextManager.Singleton.LoadContent<Scene2d>(_baseSceneName);
            // A scene that names itself as its base scene is reported and its objects are not
            // copied. The name stays set.
            if (scene == this)
            {
                Fail.Throw("Detected BaseScene of this scene is itself: " + _baseSceneName + "; aborting.");
            }
            else
            {
                for (int i = 0; i < scene.GameObject2dList.Count; i++)
                {
                    // Cameras from the base scene are skipped. Every other entry is added as a
                    // base scene object without renaming and gets its default property values.
                    if (!(scene.GameObject2dList[i].GameObject is GameCamera2d))
                    {
                        AddGameObject(scene.GameObject2dList[i], false);
                        scene.GameObject2dList[i].GameObject.InitDefaultPropertyValues(true);
                    }
                }

                // When this scene is already running, objects added just now are initialized and
                // loaded at once.
                if (_initialized)
                {
                    // Init any newly added
                    foreach (var objData in GameObject2dList)
                    {
                        if (!objData.GameObject.Initialized)
                        {
                            objData.GameObject.Init();
                            objData.GameObject.Load();
                        }
                    }
                }
            }

            _sceneBeingLoaded = old;
        }
        else
        {
            // An empty name stores "" so that "no base scene" always reads the same way.
            _baseSceneName = "";
        }

        LoadingBaseScenes = loadingBaseScenes;

        if (scene != null)
        {
            // A scene with no playfield of its own takes the base scene's playfield path, which
            // loads that playfield through the setter.
            if (PlayfieldPath == "")
            {
                PlayfieldPath = scene.PlayfieldPath;
            }
        }
    }

    public GameObjectGroup GetGroupByName(string name)
    {
        // Returns the first group with this exact name, or null when there is none.
        foreach (var group in Groups)
        {
            if (group.Name == name)
            {
                return group;
            }
        }
        return null;
    }

    /**
     * Detect any old overriden game objects, "merge" them then delete them
     */
    public void FlattenBaseScenes()
    {
        // Every pair of entries with the same object Id is merged. By default the later entry is
        // kept and gets the earlier one's instance properties. If the earlier entry is a base
        // scene object, the earlier one is kept instead.
        for (int i = GameObject2dList.Count - 1; i > 0; i--)
        {
            for (int j = i - 1; j >= 0; j--)
            {
                if (GameObject2dList[i].GameObject.Id == GameObject2dList[j].GameObject.Id)
                {
                    var sourceIdx = i;
                    var destIdx = j;

                    // For example, a base scene copy at index 2 and an override at index 5 with
                    // the same Id: the copy at 2 is kept, takes the override's instance
                    // properties, is re-initialized, and entry 5 is removed.
                    if (GameObject2dList[j].GameObject.IsBaseSceneObject)
                    {
                        // if basescene, prioritize overrided object
                        // This has no effect now, but if the playfield changes, make this work
                        sourceIdx = j;
                        destIdx = i;
                    }

                    // Properties that differ from default
                    var props = GameObject2dList[destIdx].GameObject.GetProperties(PropertyScope.Instance, true);
                    GameObject2dList[sourceIdx].GameObject.InitProperties(props);

                    GameObject2dList[sourceIdx].GameObject.Init();
                    // After one merge the inner loop stops. A third entry with the same Id is
                    // handled when the outer loop reaches it.
                    GameObject2dList.RemoveAt(destIdx);
                    break;
                }
            }
        }
    }

    /**
     * Find an object and its data by name.
     */
    public GameObjectData GetGameObjectDataByName(string name)
    {
        // A linear scan that returns the first object with this exact name. Duplicate names hide
        // later objects.
        for (int i = 0; i < GameObject2dList.Count; i++)
        {
            var objData = GameObject2dList[i];
            if (objData.GameObject.Name == name)
            {
                return objData;
            }
        }
        return null;
    }

    public GameObject2d GetGameObject2dByName(string name)
    {
        var objData = GetGameObjectDataByName(name);
        if (objData != null)
        {
            return objData.GameObject;
        }
        return null;
    }

    /**
     * Find an object and its data by id.
     */
    public GameObjectData GetGameObjectDataByID(Guid guid)
    {
        // The list lock is held during the scan, so adds made through AddGameObject or
        // InsertGameObject cannot run at the same time.
        lock (_goListMutex)
        {
            foreach (var objData in GameObject2dList)
            {
                if (objData.GameObject.Id == guid)
                {
                    return objData;
                }
            }
        }
        return null;
    }

    /**
     * Find the actual Scene's copy of an object (Can cause confusing logic errors if the object doesn't belong to a Scene)
     */
    public GameObject2d GetGameObject(GameObject2d obj)
    {
        // Returns the same reference when the object is in this scene's list, and null otherwise.
        foreach (GameObjectData gData in GameObject2dList)
        {
            if (gData.GameObject == obj)
            {
                return gData.GameObject;
            }
        }
        return null;
    }

    /**
     * Return all objects in the GameObject array that match a type.
     * Inefficient; only use in addition to Registry for low-frequency occurances
     **/
    public List<GameObject2d> GetGameObjectsOfType<T>() where T : class, IGameObject
    {
        // Each type gets its own cache, filled on first use after a reset. The returned list is
        // the cache's own list, so it is emptied at the next cache reset and should not be kept.
        Type t = typeof(T);
        if (!_getGameObjectCache.ContainsKey(t))
        {
            _getGameObjectCache.Add(t, new GameObjectCache());
        }

        var cache = _getGameObjectCache[t];
        // Once filled, later calls in the same frame return the cached list without scanning
        // objects again.
        if (!cache.Updated)
        {
            for (int i = 0; i < GameObject2dList.Count; i++)
            {
                var obj = GameObject2dList[i].GameObject;
                if (obj is T)
                {
                    cache.Objects.Add(obj);
                }
            }
            cache.Updated = true;
        }

        return cache.Objects;
    }

    public bool IsVisibleOnScreen(Rectangle rect)
    {
        // Uses the cameras of the active scene, not this one's. Cameras that are mid reset are
        // ignored.
        for (int i = 0; i < Active.GameCameras.Count; i++)
        {
            var camera = Active.GameCameras[i];

            if (camera != null)
            { 
                if (!camera.ForceReset)
                {
                    if (camera.GetScreenZone().Intersects(rect))
                    {
                        return true;
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Per-type object list plus a flag that tells whether it has been filled since the last reset.
    /// </summary>
    private class GameObjectCache
    {
        public List<GameObject2d> Objects { get; private set; } = new List<GameObject2d>();

        public bool Updated { get; set; }

        public void Reset()
        {
            // The list is emptied in place, so callers holding it see it go empty.
            Updated = false;
            Objects.Clear();
        }
    }

    /**
     * Renders the scene.
     */
    public override void Render()
    {
        // Rendering has two stages. First, each active camera draws the playfield into its own
        // target, the overlays, damage numbers and HUD into a HUD target, and the wipe transition
        // into a wipe target. Then those targets are composited onto the original target, scaled
        // by the inverse of the camera zoom.
        var renderer = Renderer.Singleton;

        // Save original target and restore later
        var originalRenderTarget = renderer.CurrentRenderTarget;
        var originalProjectionMatrix = renderer.CurrentProjection;
        var originalViewport = renderer.CurrentViewport;

        // Store the game graphics into a render texture, then asynchronously draw it via a sprite chasis.
        // We can use this as a base effect for various screen effects, and also give scenes specific shaders.
        renderer.End();
        // Button flashes are turned back on here. Each camera turns them off again while the game
        // time is stopped.
        renderer.ButtonRender.DisableButtonFlashRendering = false;

        // Device Resolution
        var scale = renderer.GameScale;

        // Render the game into the camera render target(s)
        var oldColor = renderer.ClearColor;
        // The camera index is stepped by hand, because CurrentCamera and the per-camera render
        // target arrays both depend on it.
        _currentCameraIndex = 0;
        while (_currentCameraIndex < GameCameras.Count)
        {
            if (CurrentCamera != null && CurrentCamera.Active)
            {
                renderer.ClearColor = BackgroundColor;
                renderer.ForcedTint = ForcedTint;

                // With only one camera, StartRender gets MaxPlayers as its slot. With several
                // cameras each gets its own index.
                CurrentCamera.StartRender(GameCameras.Count == 1 ? EngineSettings.Singleton.MaxPlayers : _currentCameraIndex);
                renderer.SetRenderTarget(CurrentCamera.RenderTarget, CurrentCamera.RenderProjection);
                // The camera position is floored before it is negated, so the world is drawn at
                // whole-pixel offsets.
                var cameraOffset = -(CurrentCamera.Position2D.GetFloor());
                renderer.Begin(true, cameraOffset, CurrentCamera.RenderViewport, 1.0f, true);
                if (!ContextManager.Singleton.EditorMode)
                {
                    // Outside the editor, the scene offset and the camera shake move the drawing.
                    renderer.Offset = Offset + CurrentCamera.ShakeOffset;
                }

                // Disable button flash rendering if game is paused
                renderer.ButtonRender.DisableButtonFlashRendering = HUD == null || !HUD.ShouldUpdateGameTime;
                Playfield.Render();

                renderer.End();


                // Draw overlays onto a secondary surface, which also
                // can be used so that nothing above the HUD is
                // not in view.
                CurrentCamera.RenderHUDWrapped();
                // The HUD target is cleared to transparent so it can be laid over the game image
                // later.
                renderer.SetRenderTarget(_hudViews[_currentCameraIndex], CurrentCamera.RenderProjection);
                renderer.ClearColor = Color.Transparent;
                renderer.Begin(true, Vector2.Zero, CurrentCamera.RenderViewport);
                Playfield.RenderOverlay();

                renderer.ButtonRender.DisableButtonFlashRendering = false;

                // Damage numbers for the camera's framed actor are drawn first, then those for
                // each PlayerInfo. The framed actor's player index can therefore be drawn twice.
                if (CurrentCamera.MustFrameActor != null)
                {
                    DmgDisplay.Render(CurrentCamera.MustFrameActor.PlayerIndex); // for player 1
                }

                foreach (var player in PlayerManager.Singleton.Players)
                {
                    DmgDisplay.Render(player.PlayerID); // then player2
                }

                renderer.End();

                // Display a basic HUD display
                if (!HideHUD && Menu.CheatManager.Singleton.GetValue(CheatManager.CheatID.CheatNoHUD) < 2)
                {
                    // The HUD is drawn in screen space unless it is hidden or the no-HUD cheat is
                    // at 2 or higher.
                    renderer.Begin(false, Vector2.Zero, CurrentCamera.RenderViewport); // draw in screen coordinate space
                    CurrentCamera.RenderHUD();
                    if (HUD != null && !ContextManager.Singleton.EditorMode)
                    {
                        HUD.RenderMainHUDForCamera();
                    }
                    renderer.End();
                }

                // The wipe target takes the wipe transition, and it is composited later only when
                // an alpha mask texture is set.
                renderer.SetRenderTarget(_wipeTransitionViews[_currentCameraIndex], CurrentCamera.RenderProjection);
                renderer.Begin(true, Vector2.Zero, CurrentCamera.RenderViewport);
                CurrentCamera.RenderWipeTransition();
                renderer.End(true);
            }
            _currentCameraIndex++;
        }

        // The clear color is put back only after all cameras have rendered, because each camera
        // changes it.
        _currentCameraIndex = 0;

        // Back to original color. Although, the renderer should hold a backup stack of clear colors.
        renderer.ClearColor = oldColor;

        // Draw the sprite effects into the screen
        bool shouldScale = false;
        float cameraScale = 1.0f;
        // In play mode, with an active first camera, the composite uses the main shader and the
        // inverse of the zoom as scale. For example, with zoom 0.5 the scale is 2. A zoom of zero
        // or less gives a scale of 1.
        if (!ContextManager.Singleton.EditorMode && CurrentCamera != null && CurrentCamera.Active)
        {

            MainShaderData.DiffuseColor = Color.White;
            renderer.SetRenderTarget(originalRenderTarget, originalProjectionMatrix);
            renderer.Begin(true, Vector2.Zero, originalViewport,
                CurrentCamera.Zoom <= 0 ? 1.0f : 1.0f / CurrentCamera.Zoom, // hack: disable scaling for PlayerInfoScene
                false, MainShader, MainShaderData);

            cameraScale = CurrentCamera.Zoom;
            shouldScale = true;
        }
        else
        {
            // The editor, and play mode without an active first camera, draw with default settings
            // and skip the HUD and wipe composites.
            renderer.Begin(true, Vector2.Zero);
        }
        renderer.Offset = Vector2.Zero;

        // Render the game scene
        base.Render();

        RenderUnderGame();

        // Each camera's game target is drawn at its render view, divided by the renderer's total
        // scale.
        _currentCameraIndex = 0;
        while (_currentCameraIndex < GameCameras.Count)
        {
            if (CurrentCamera != null && CurrentCamera.Active)
            {
                renderer.DrawTexture(CurrentCamera.RenderTarget,
                    Vector2.Zero,
                    Vector2.Zero,
                    new Vector2(CurrentCamera.RenderView.X, CurrentCamera.RenderView.Y) / renderer.TotalScale,
                    new Vector2(CurrentCamera.RenderView.Width, CurrentCamera.RenderView.Height) / renderer.TotalScale,
                    Color.White);
            }
            _currentCameraIndex++;
        }

        // The HUD targets get their own pass with the HUD shader, or with the main shader when no
        // HUD shader is set.
        if (shouldScale)
        {
            renderer.End();

            var hudShader = HUDShader;
            var hudShaderData = HUDShaderData;

            if (hudShader == null)
            {
                hudShader = MainShader;
                hudShaderData = MainShaderData;
            }

            hudShaderData.DiffuseColor = Color.White;

            renderer.Begin(false, Vector2.Zero, originalViewport, cameraScale <= 0 ? 1.0f : 1.0f / cameraScale, false,
                hudShader, hudShaderData);

            // Draw into the screen (to the temp target offset by the scale)
            _currentCameraIndex = 0;
            while (_currentCameraIndex < GameCameras.Count)
            {
                if (CurrentCamera != null && CurrentCamera.Active)
                {
                    // Width and height grow by TotalScale minus 1 before the division. At total
                    // scale 2, a 640 wide view is drawn 320.5 wide rather than 320, which covers
                    // the partial last pixel.
                    renderer.DrawTexture(_hudViews[_currentCameraIndex],
                        Vector2.Zero,
                        Vector2.Zero,
                        new Vector2(CurrentCamera.RenderView.X, CurrentCamera.RenderView.Y) / renderer.TotalScale,
                        new Vector2(CurrentCamera.RenderView.Width + renderer.TotalScale - 1, CurrentCamera.RenderView.Height + renderer.TotalScale - 1) / renderer.TotalScale,
                        Color.White);
                }
                _currentCameraIndex++;
            }
        }

        // Render "full" alpha texture, if it exists
        if (shouldScale && AlphaMaskTexture != null)
        {
            // The wipe pass runs only when scaling is active and a mask texture is set. It uses
            // the wipe shader, or the main shader when none is set.
            renderer.End();

            var wipeShader = WipeShader;
            var wipeShaderData = WipeShaderData;

            if (wipeShader == null)
            {
                wipeShader = MainShader;
                wipeShaderData = MainShaderData;
            }

            wipeShaderData.DiffuseColor = Color.White;

            renderer.Begin(false, // false, "use cameraMatrix" is definitely bugged and not fully understood for mimicking the main loop, so i pass false.
                Vector2.Zero, originalViewport, cameraScale <= 0 ? 1.0f : 1.0f / cameraScale, false,
                wipeShader, wipeShaderData);

            // Draw into the screen (to the temp target offset by the scale)
            _currentCameraIndex = 0;
            while (_currentCameraIndex < GameCameras.Count)
            {
                if (CurrentCamera != null && CurrentCamera.Active)
                {
                    renderer.DrawTexture(_wipeTransitionViews[_currentCameraIndex],
                        Vector2.Zero,
                        Vector2.Zero,
                        new Vector2(CurrentCamera.RenderView.X, CurrentCamera.RenderView.Y) / renderer.TotalScale,
                        new Vector2(CurrentCamera.RenderView.Width + renderer.TotalScale - 1, CurrentCamera.RenderView.Height + renderer.TotalScale - 1) / renderer.TotalScale,
                        Color.White);
                }
                _currentCameraIndex++;
            }
        }

        // The split screen divider and the main HUD are drawn on top of everything. The HUD is
        // skipped in the editor, when hidden, or when the no-HUD cheat is at 2 or higher.
        RenderCameraGrid();

        // RENDER HUD
        _currentCameraIndex = 0;
        if (HUD != null && !ContextManager.Singleton.EditorMode && !HideHUD)
        {
            if (Menu.CheatManager.Singleton.GetValue(CheatManager.CheatID.CheatNoHUD) < 2)
            {
                HUD.Render();
            }
        }
    }

    private void RenderUnderGame()
    {
        HUD?.RenderUnderGame();
    }

    #region Networking Code

    public override void WriteNetworkGameSync(BinaryWriter packetWriter)
    {
        // A zero count is written first as a placeholder, because the number of synced objects is
        // only known after the loop.
        int objCount = 0;
        long placeholderCountPos = packetWriter.BaseStream.Position;
        packetWriter.Write(objCount);

        if (DebugSettings.Singleton.LogOutput.Enabled && DebugSettings.Singleton.LogOutput.Network.Enabled && DebugSettings.Singleton.LogOutput.Network.NetworkSync)
        {
            _log.Info("[NetSync] Start: " + packetWriter.BaseStream.Position);
        }

        foreach (GameObjectData goData in GameObject2dList)
        {
            if (goData.GameObject.ShouldGameSync)
            {
                // Pooled objects that are about to be destroyed can possibly become desynced if the game sync was not acknowledged...
                // so never sync them
                if (!goData.GameObject.PoolObject || goData.GameObject.Active)
                {
                    // Objects are synced only when they ask for sync. Pooled objects are sent only
                    // while active.
                    NetworkHelper.WriteGameObject(packetWriter, goData.GameObject, true);
                    ++objCount;
                }
            }
        }

        // The real count is written back over the placeholder, then the stream returns to the end
        // so later fields follow the objects.
        var pos = packetWriter.BaseStream.Position;
        packetWriter.BaseStream.Position = placeholderCountPos;
        packetWriter.Write(objCount);
        packetWriter.BaseStream.Position = pos;

        // The raw spawner flag and the blocker references come next. ReadNetworkGameSync expects
        // exactly this order.
        packetWriter.Write(_spawnerEnabled);
        packetWriter.Write(_objectsDisablingSpawns.Count);
        foreach (var go in _objectsDisablingSpawns)
        {
            NetworkHelper.WriteGORef(packetWriter, go);
        }

        if (DebugSettings.Singleton.LogOutput.Enabled && DebugSettings.Singleton.LogOutput.Network.Enabled && DebugSettings.Singleton.LogOutput.Network.NetworkSync)
        {
            _log.Info("[NetSync] Count: " + objCount);
            _log.Info("[NetSync] End: " + packetWriter.BaseStream.Position);
        }


        // The HUD section is written only when a HUD exists, yet the reader requires one. Both
        // ends must therefore have a HUD.
        if (HUD != null)
        {
            HUD.WriteNetworkGameSync(packetWriter);
        }


        GameInfoBase.Singleton.WriteNetworkGameSync(packetWriter);

        base.WriteNetworkGameSync(packetWriter);
    }

    public override bool ReadNetworkGameSync(BinaryReader packetReader)
    {
        // Animation messages are turned off while the sync is applied. The early failure returns
        // leave them off.
        AnimationMessagesDisabled = true;
        if (DebugSettings.Singleton.LogOutput.Enabled && DebugSettings.Singleton.LogOutput.Network.Enabled && DebugSettings.Singleton.LogOutput.Network.NetworkSync)
        {
            _log.Info("[NetSync] Start: " + packetReader.BaseStream.Position);
        }

        // The object count read here is the back-filled count from the writer.
        var objCount = packetReader.ReadInt32();
        for (int i = 0; i < objCount; i++)
        {
            NetworkHelper.ReadGameObject(packetReader, true);
        }

        // The raw spawner flag is taken from the host. The local blockers are replaced by the
        // host's, and references that cannot be resolved are skipped.
        _spawnerEnabled = packetReader.ReadBoolean();
        var blockCount = packetReader.ReadInt32();
        _objectsDisablingSpawns.Clear();
        for (int i = 0; i < blockCount; i++)
        {
            var newRef = NetworkHelper.ReadGORef(packetReader);
            if (newRef != null)
            {
                _objectsDisablingSpawns.Add(newRef);
            }
        }

        if (DebugSettings.Singleton.LogOutput.Enabled && DebugSettings.Singleton.LogOutput.Network.Enabled && DebugSettings.Singleton.LogOutput.Network.NetworkSync)
        {
            _log.Info("[NetSync] Count: " + objCount);
            _log.Info("[NetSync] End: " + packetReader.BaseStream.Position);
        }


        // A missing HUD or a failed HUD read aborts the sync before GameInfoBase is read.
        Assert.Throw(HUD != null, "No HUD to sync.");
        if (HUD == null || !HUD.ReadNetworkGameSync(packetReader))
        {
            Fail.Throw("Bad HUD sync; aborting read.");
            return false;
        }

        if (!GameInfoBase.Singleton.ReadNetworkGameSync(packetReader))
        {
            Fail.Throw("Bad GameInfoBase sync; aborting read.");
            return false;
        }

        // Tell each game object what to do with network packets
        for (int i = GameObject2dList.Count - 1; i >= 0; i--)
        {
            // Objects are told in reverse list order that the sync is finished, after every
            // section has been read.
            GameObject2dList[i].GameObject.DoneGameSync();
        }

        AnimationMessagesDisabled = false;

        // The base context reads its section last, matching the write order.
        return base.ReadNetworkGameSync(packetReader);
    }

    #endregion

    /// <summary>
    /// Scene Manager exclusive messages
    /// </summary>
    public enum Scene2dMessages
    {
        HUD,
    }

    public BinaryWriter CreateContextMessage(Scene2dMessages message)
    {
        // The message id is the first int in the stream, and the caller appends the message body
        // after it.
        var binaryWriter = new BinaryWriter(new MemoryStream());
        binaryWriter.Write((int)message);
        return binaryWriter;
    }

    public override void ContextFadeIn()
    {
        base.ContextFadeIn();

        // Render what would be seen for the hud
        if (HUD != null)
        {
            HUD.ContextFadeIn();
        }
    }

    public override bool ReadContextMessage(BinaryReader packetReader)
    {
        // The base call reads the message header first. A HUD message goes on to the HUD, and
        // without a HUD the method returns false.
        var flag = base.ReadContextMessage(packetReader);
        if (CurrentMessage == (int)Scene2dMessages.HUD)
        {
            if (HUD != null)
            {
                HUD.ReadContextMessage(packetReader);
            }
            else
            {
                return false;
            }
        }
        return flag;
    }

    public override void RenderOverDrapes()
    {
        base.RenderOverDrapes();

        if (HUD != null)
        {
            HUD.RenderOverDrapes();
        }
    }

    public void RenderDebugInfo()
    {
        // These all call Renderer, so we don't care about Begin/End calls.
        CollisionManager.RenderDebugRigidBodies();
        CollisionManager.RenderDebugHitBoxes();
        // Camera, multiplayer and save debug drawings each depend on their own debug setting.
        // Rigid bodies and hit boxes are always drawn.
        if (DebugSettings.Singleton.Camera.Enabled)
        {
            for (int i = 0; i < GameCameras.Count; i++)
            {
                GameCameras[i].RenderDebug();
            }
        }
        if (Playfield != null)
        {
            Playfield.RenderDebug();
        }

        if (DebugSettings.Singleton.Multiplayer.Enabled)
        {
            if (Playfield != null)
            {
                Playfield.RenderDebugMultiplayer();
            }
        }

        // RENDER ACTIVE SAVES
        if (DebugSettings.Singleton.Savegame.Enabled)
        {
            bool hasSave = false;
            // Only the first player's save is shown. With no player or no save, a red notice is
            // drawn.
            if (PlayerManager.Singleton.Players.Count > 0)
            {
                PlayerSave save = PlayerManager.Singleton.Players[0].Save;
                if (save != null)
                {
                    save.RenderDebug();
                    hasSave = true;
                }
            }

            if (!hasSave)
            {
                Renderer.Singleton.DrawText(0, new Vector2(16, 16), "No player or player save", Color.Red, Color.Black);
            }
        }

    }

    public GameObjectData CreateObject(string filename, Vector2 pos)
    {
        // Creation goes through the playfield's object layer, so a playfield must exist. Without
        // an object layer the result is null.
        var golayer = Playfield.GOLayer;
        if (golayer != null)
        {
            return golayer.CreateObject(filename, pos);
        }
        return null;
    }

    public void RemoveGameObject(GameObject2d gameObject, bool uninit = true)
    {
        // Removal goes through the object layer, which can also uninit the object. Only the editor
        // drops the type caches right away; play mode relies on the next Tick.
        var golayer = Playfield.GOLayer;
        if (golayer != null)
        {
            golayer.RemoveGameObject(gameObject, uninit);
        }

        if (ContextManager.Singleton.EditorMode)
        {
            ResetCache();
        }
    }

    public void UpdateCameras()
    {
        // Lays out the render views from the top left. For example, on a 1280×720 screen two
        // cameras sit at (0,0) and (640,0), each 640×360 with zoom 0.5. Four cameras fill a 2×2
        // grid.
        Vector2 test = Vector2.Zero;

        // One camera gets zoom 1 and the full screen. Two or more cameras halve both width and
        // height and use zoom 0.5.
        var zoom = GameCameras.Count > 1 ? 0.5f : 1.0f;
        // Calculate where to place the camera
        Vector2 screenSize = Renderer.Singleton.ScreenSize;
        float width = screenSize.X;
        float height = screenSize.Y;

        // Cameras should be splitscreen
        if (GameCameras.Count > 1)
        {
            height /= 2.0f;
            width /= 2.0f;
        }

        for (int i = 0; i < GameCameras.Count; i++)
        {
            GameCameras[i].SetRenderView((int)test.X, (int)test.Y, (int)width, (int)height);

            // Setting Zoom to something other than 1.0 in the editor is problematic
            // to find out the offset of the camera.
            if (!ContextManager.Singleton.EditorMode)
            {
                GameCameras[i].Zoom = zoom;
            }

            // The Position setter runs again with the same value after the view and zoom have
            // changed.
            GameCameras[i].Position = GameCameras[i].Position;
            test.X += width;
            // When a row fills up, placement moves down one row. With three cameras, the third
            // goes to the right half of the second row, at (640,360) in the example.
            if (test.X >= screenSize.X)
            {
                test.X = 0;
                if (GameCameras.Count == 3 && i == 1)
                {
                    test.X += width;
                }
                test.Y += height;
            }

            // Every camera takes the scene's scrolling style each time the layout runs.
            GameCameras[i].CameraType = CameraType;
        }
    }

    /// <summary>
    /// Draws a cross on the screen if there is more than one screen so that we separate the views.
    /// </summary>
    private void RenderCameraGrid()
    {
        // The divider cross is drawn only for split screen. It always splits the screen into
        // halves, whatever the number of cameras.
        if (GameCameras.Count > 1)
        {
            var render = Renderer.Singleton;
            var screenSize = Renderer.Singleton.ScreenSize;
            var color = new Color(14, 14, 14);
            render.DrawLine(new Vector2(0, screenSize.Y / 2), new Vector2(screenSize.X, screenSize.Y / 2), color);
            render.DrawLine(new Vector2(screenSize.X / 2, 0), new Vector2(screenSize.X / 2, screenSize.Y), color);
        }
    }

    public void RenderMinimap(Rectangle zone, float ratio)
    {
        Playfield.RenderMinimap(zone, ratio);
    }

    public IPlayer GetPlayerByNetInfoUniqueID(int hash, byte playerId)
    {
        // Matches on the network unique ID and then uses playerId as an index into that player's
        // object list. An index outside the list, or no match at all, gives null.
        foreach (var entry in _players)
        {
            Assert.Throw(entry.Key.NetInfo != null, "No NetInfo for player ID {0}", entry.Key.PlayerID);
            if (entry.Key.NetInfo != null)
            {
                // Does this player have that info? Is the player ID in range?
                if (entry.Key.NetInfo.GetUniqueID() == hash && playerId < entry.Value.Count)
                {
                    return entry.Value[playerId];
                }
            }
        }
        return null;
    }

    public float GetRenderPositionRatio3D(float y)
    {
        // Returns y as a fraction of the playfield height, clamped to 0..1. With a height of 480,
        // y 240 gives 0.5 and y 600 gives 1.
        return SyrirenMath.Clamp(y / PlayfieldSize.Y, 0, 1);
    }

    public void LogDump()
    {
        // The blocking objects and the raw flag are logged only when the spawner is off, which
        // shows why spawning is held back.
        _log.Info($"SpawnerEnabled: {SpawnerEnabled}");
        if (!SpawnerEnabled)
        {
            _log.Info($"_spawnerEnabled: {_spawnerEnabled}");
            foreach (var go in _objectsDisablingSpawns)
            {
                _log.Info($"Blocking spawn: {go.Name}");
            }
        }
        _log.Info($"Name={Name} IsActive={IsActive} ShouldReset={ShouldReset} Paused={Paused} Playfield={PlayfieldPath} Is3D={Playfield?.Is3D.ToString() ?? "n/a"}");
        Playfield?.LogDump();
    }

    public void LogCrashInfo()
    {
        // Like LogDump, but with fewer scene fields, and it forwards to the playfield's crash
        // info.
        _log.Info($"SpawnerEnabled: {SpawnerEnabled}");
        if (!SpawnerEnabled)
        {
            _log.Info($"_spawnerEnabled: {_spawnerEnabled}");
            foreach (var go in _objectsDisablingSpawns)
            {
                _log.Info($"Blocking spawn: {go.Name}");
            }
        }
        _log.Info($"Name={Name} Playfield={PlayfieldPath}");
        Playfield?.LogCrashInfo();
    }

    // This is here in case we change the contract while serializing
    public void BeginRead(BinaryReader reader)
    {
        // All property scopes are read while this scene deserializes. EndRead restores the saved
        // scope.
        _previousInstanceSetting = SyrirenObject.SerializingScope;
        SyrirenObject.SerializingScope = PropertyScope.All;
    }

    public void EndRead(BinaryReader reader)
    {
        SyrirenObject.SerializingScope = _previousInstanceSetting;
    }

    public void BeginWrite(BinaryWriter writer)
    {
        // All property scopes are written, and base scene duplicates are merged before any data
        // goes out.
        _previousInstanceSetting = SyrirenObject.SerializingScope;
        SyrirenObject.SerializingScope = PropertyScope.All;
        FlattenBaseScenes(); // flatten before serialization begins so EndWrite doesn't change the data
    }

    public void EndWrite(BinaryWriter writer)
    {
        SyrirenObject.SerializingScope = _previousInstanceSetting;
    }

    public void CleanupGroupMembers()
    {
        // Collects the Id of every live object. Entries with no object or an empty Id are left
        // out.
        var validGO = new HashSet<Guid>();

        foreach (var data in GameObject2dList)
        {
            if (data != null && data.GameObject != null && data.GameObject.Id != Guid.Empty)
            {
                validGO.Add(data.GameObject.Id);
            }
        }

        List<Guid> idList = new List<Guid>();

        // For each group, the stale members are collected first and then removed, because removing
        // while enumerating Members would throw.
        foreach (var group in Groups)
        {
            idList.Clear();

            foreach (var entry in group.Members)
            {
                if (!validGO.Contains(entry.Key))
                {
                    idList.Add(entry.Key);
                }
            }

            foreach (var id in idList)
            {
                group.Members.Remove(id);
            }
        }
    }
}
