/*
 * Defines the engine-wide configuration object as a flat set of auto-properties, most with
 * defaults from initializers, grouped by Category and sometimes captioned by Description so that
 * System.ComponentModel-aware tools such as a property grid can group and label them. One shared
 * instance is reached through the static Singleton property, which nothing here assigns, so it is
 * null until other code sets it. Property initializers run before the constructor body, which is
 * why the constructor can adjust the OptionalColorID objects they create. Properties without an
 * initializer start at their type's default: false for bools, null for strings and the zero member
 * for enums.
 */
using Microsoft.Xna.Framework;
using CalteRia.Attributes;
using CalteRia.Menu;
using CalteRia.Scene.HUD;
using CalteRia.TypeConverters;
using CalteRia.Types;
using System.Collections.Generic;
using System.ComponentModel;

namespace CalteRia.Data
{
    public class EngineSettings : GlobalSettings
    {
        /// <summary>
        /// Being static readonly rather than const, the string is read from this field at run time
        /// instead of being copied into calling assemblies.
        /// </summary>
        public static readonly string FILENAME = "EngineSettings";
        /// <summary>
        /// Assigning a different instance swaps every setting at once for all readers that go
        /// through this property.
        /// </summary>
        public static EngineSettings Singleton
        {
            get;
            set;
        }
        /// <summary>
        /// Cannot use velocity to reach target in Playfield's (the level geometry) collision steps smaller than this threshold. Trigger assert.
        /// </summary>
        [Category("Debug")]
        public bool AssertOnPlayfieldCollisionStepTooSmall
        {
            get; set;
        } = true;
        [Category("Renderer")]
        public Vector2 GameResolution
        {
            get;
            // Vector2 is a struct, so reading this or any other Vector2 setting returns a copy;
            // changing the copy's X or Y leaves the setting untouched, and a whole new vector must
            // be assigned.
            set;
        } = new Vector2(320,180);
        [Category("Renderer")]
        public int CircleDegreeIncrement
        {
            get;
            set;
        } = 10;
        [Category("Renderer")]
        public float ShadowOpacity
        {
            get;
            set;
        } = 0.75f;
        [Category("Renderer")]
        public string ShadowPriority
        {
            get;
            // This holds a text key, not a number. If it is looked up with
            // RenderPriorityManager.GetRenderPriority, an ID missing from the loaded priority list
            // yields 0 instead of an error.
            set;
        } = "BG/Overlay02";
        [Category("Renderer")]
        public Color DefaultFontGradientColor
        {
            get;
            // The three-argument XNA Color constructor takes red, green and blue components and
            // sets alpha to fully opaque.
            set;
        } = new Color(255, 251, 63);
        [Category("Renderer")]
        public Color DefaultFontGradientColor2
        {
            get;
            set;
        } = Color.White;
        [Category("Renderer")]
        public bool DefaultFontGradientSmooth
        {
            get;
            set;
        } = true;
        [Category("Renderer")]
        public List<TemplateColors> DefinedColors
        {
            get;
            // Lists start as empty instances, not null, so callers can enumerate or add without a
            // null check; the getter hands out the same list object, so items added through it
            // change the setting itself.
            set;
        } = new List<TemplateColors>();
        [Category("Camera")]
        public Vector2 CameraDeadzoneHorizontal
        {
            get;
            set;
        } = new Vector2(8,28);
        [Category("Camera")]
        public Vector2 CameraDeadzoneVertical
        {
            get; set;
        } = new Vector2(8, 8);
        [Category("Camera")]
        [ActorPath]
        public string DefaultCameraTemplate
        {
            get; set;
        } = @"GameCamera\GameCamera";
        /// <summary>
        /// Allowing a player to have authority on their machine. This basically allows a semi P2P, semi server-client architecture.
        /// </summary>
        [Category("Networking")]
        [Description("Do all local players have authority on themselves? This means this is not strictly a server-client setup; it means players have authority on their machine and replicate to all others including the host.")]
        public bool LocalPlayersAuthoritative
        {
            get; set;
        } = true;

        /// <summary>
        /// Allow game on online multiplayer through platform's network infrastructure (PC, Switch, etc.)
        /// </summary>
        [Category("Networking")]
        public bool HasOnlineMultiplayer
        {
            // There is no initializer, so online multiplayer is off until this is set to true.
            get; set;
        }
        /// <summary>
        /// The maximum distance in units a replicated actor can be from its replicated position before it gets corrected.
        /// </summary>
        [Category("Networking")]
        public float NetworkActorPositionCorrectionThreshold
        {
            get;set;
        } = 5;

        /// <summary>
        /// The three rumble presets default to rising values (0.25, 0.5, 0.75), but the setters do
        /// not enforce that order, so an edit can leave MidRumble above BigRumble.
        /// </summary>
        [Category("Rumble")]
        public float LightRumble
        {
            get;
            set;
        } = 0.25f;
        [Category("Rumble")]
        public float MidRumble
        {
            get;
            set;
        } = 0.5f;
        [Category("Rumble")]
        public float BigRumble
        {
            get;
            set;
        } = 0.75f;
        /// <summary>
        /// Allow game toUGC - user generated content (level maker and sharing, character designer and wallpaper, etc.)
        /// </summary>
        [Category("UGC")]
        public bool HasUGC
        {
            // There is no initializer, so this starts false.
            get; set;
        }
        [Category("UGC")]
        public List<string> UGCTagsToKeep
        {
            get;
            set;
        } = new List<string>();
        [Category("UGC")]
        public int UGCLimitToKeepIfNotOwner
        {
            get; set;
        } = 30;
        [Category("GameAnalytics")]
        public string GAGameKey
        {
            get; set;
        } = "";
        [Category("GameAnalytics")]
        public string GASecretKey
        {
            get; set;
        } = "";
        [Category("GameAnalytics")]
        public string GAApiKey
        {
            get; set;
        } = "";

        /// <summary>
        /// None of the AutoScroll setters validate their input; zero or negative factors and
        /// offsets are stored as given.
        /// </summary>
        [Category("AutoScroll")]
        public float AutoScrollEdgeSpawnOffset
        {
            get; set;
        } = 960;
        [Category("AutoScroll")]
        public float AutoScrollPickupScrollSpeedFactor
        {
            get; set;
        } = 0.35f;
        [Category("AutoScroll")]
        public float AutoScrollParticleSpeedFactor
        {
            get; set;
        } = 0.35f;
        [Category("AutoScroll")]
        public float AutoScrollActiveCharacterSpeedFactor
        {
            get; set;
        } = 1;
        [Category("AutoScroll")]
        public float AutoScrollDeadCharacterSpeedFactor
        {
            get; set;
        } = 0.35f;
        [Category("AutoScroll")]
        public float AutoScrollGroundHazardSpeedFactor
        {
            get; set;
        } = 1;
        [Category("AutoScroll")]
        public float AutoScrollAirHazardSpeedFactor
        {
            get; set;
        } = 0.35f;
        [Category("AutoScroll")]
        public float AutoScrollDespawnBorder
        {
            get; set;
        } = 128;
        [Category("AutoScroll")]
        public float AutoScrollHazardWarningTimeThreshold
        {
            get; set;
        } = 2;

        [Category("Gameplay")]
        public int MaxPlayers
        {
            get; set;
        } = 1;
        [Category("Gameplay")]
        public float AttackFreezeDuration
        {
            get; set;
        } = 0.1f;
        [Category("Gameplay")]
        public float DamageTakerInvulnerabilityHurtDuration
        {
            get; set;
        } = 1;
        [Category("Gameplay")]
        public float DamageTakerInvulnerabilityBlinkFrequency
        {
            get; set;
        } = 0.05f;
        /// <summary>
        /// Default to 3D function calls unless at 2D is explicitly stated. I do this cause there may be more than one 3D and a single 2D implementation.
        /// </summary>
        [Category("Gameplay")]
        public bool Default3DScenes
        {
            get;set;
        } = false;
        [Category("Scene")]
        public bool ShouldSpawnDropFromCeiling
        {
            get; set;
        } = false;
        [Category("Scene")]
        public Vector2 SceneSectorSize
        {
            get;
            set;
        } = new Vector2(512, 512);
        [Category("Scene")]
        public int SceneSectorReach
        {
            get;
            set;
        } = 1;

        [Category("Scene")]
        public float StartTriggeredFadeDuration
        {
            get; set;
        } = 0.5f;

        [Category("Scene")]
        public float StopTriggeredFadeDuration
        {
            get; set;
        } = 0.5f;

        [Category("Assets")]
        public string GameFontList
        {
            get; set;
        } = @"Global\Fonts";
        /// <summary>
        /// A CSV file that defines all the action sets we can use for input.
        /// </summary>
        [Category("Assets")]
        public string ActionSets
        {
            get; set;
        } = @"Global\InputActionSets";

        [Category("Assets")]
        public string GameCursor
        {
            get; set;
        } = @"Animations\HUD\Cursor\Cursor";
        [Category("Input")]
        public float DoubleTapTime
        {
            get; set;
        } = 0.3f;
        [Category("Audio")]
        public string SoundsSettings
        {
            get;set;
        } = @"Audio\SoundsSettings";
        /// <summary>
        /// The three default volumes share 0.8 and, like VideoVolumeFactor, are not clamped by
        /// their setters.
        /// </summary>
        [Category("Audio")]
        public float DefaultMusicVolume
        {
            get; set;
        } = 0.8f;
        [Category("Audio")]
        public float DefaultSoundVolume
        {
            get; set;
        } = 0.8f;
        [Category("Audio")]
        public float DefaultVoiceOverVolume
        {
            get; set;
        } = 0.8f;
        [Category("Audio")]
        public float VideoVolumeFactor
        {
            get; set;
        } = 1;
        [Category("Save System")]
        public string SaveSystemFilename
        {
            get;set;
        } = "gamesave.sav";
        [Category("Save System")]
        [Description("On a single account share the save file. PC only supports one account. Most consoles support multiple accounts.")]
        public bool ShareSavePerAccount
        {
            get; set;
        } = false;
        [Category("Save System")]
        public int SaveSlots
        {
            get; set;
        } = 1;
        /// <summary>
        /// Each of the four OptionalColorID properties gets its own instance from its initializer,
        /// so changing one in the constructor does not affect the others.
        /// </summary>
        [Category("Menu")]
        public OptionalColorID ButtonDisplayTextColor
        {
            get; set;
        } = new OptionalColorID();
        [Category("Menu")]
        public OptionalColorID ButtonDisplayTextGradientColor
        {
            get; set;
        } = new OptionalColorID();
        [Category("Menu")]
        public OptionalColorID ButtonDisplayDropShadowColor
        {
            get; set;
        } = new OptionalColorID();
        [Category("Menu")]
        public OptionalColorID ButtonDisplayOutlineColor
        {
            get; set;
        } = new OptionalColorID();
        [Category("Menu")]
        public Vector2 ButtonDisplayButtonOffset
        {
            get; set;
        } = new Vector2(7, 0);
        /// <summary>
        /// With no initializer this starts at the TextCase member whose value is 0.
        /// </summary>
        [Category("Menu")]
        public TextCase ButtonDisplayTextCase
        {
            get;
            set;
        }
        [Category("Menu")]
        public bool ButtonDisplayButtonVerticalCenter
        {
            get; set;
        } = true;
        [Category("Menu")]
        public Vector2 ButtonDisplayTextOffset
        {
            get; set;
        } = new Vector2(1, 1);
        [Category("Menu")]
        public Vector2 ButtonDisplayIconOffset
        {
            get; set;
        } = new Vector2(2, 0);
        [Category("Menu")]
        public bool ButtonDisplayIgnoreButtonSize
        {
            get; set;
        } = false;
        [Category("Menu")]
        public bool MenuAllowMouse
        {
            get; set;
        } = false;
        [Category("Menu")]
        public bool AllowHotswappingInputsOnPC
        {
            get; set;
        } = true;
        /// <summary>
        /// The value stays a plain string; the DerivedTypeConverter&lt;GameHUD&gt; attached through
        /// TypeConverterAttribute is what ComponentModel tools consult when converting it to and
        /// from text.
        /// </summary>
        [Category("Menu")]
        [TypeConverter(typeof(DerivedTypeConverter<GameHUD>))]
        public string DefaultHUD
        {
            get;set;
        } = "";
        [Category("Achievements")]
        public Direction ToastStartDirection
        {
            get; set;
        } = Direction.Left;
        [Category("Achievements")]
        public bool ToastSetAchievementName
        {
            get; set;
        } = false;
        /// <summary>
        /// The toast timings default to 0.3 to slide in, 3 on screen and 0.1 to slide out, and none
        /// is checked for negative values.
        /// </summary>
        [Category("Achievements")]
        public float ToastSlideInDuration
        {
            get; set;
        } = 0.3f;
        [Category("Achievements")]
        public float ToastSlideOutDuration
        {
            get; set;
        } = 0.1f;
        [Category("Achievements")]
        public float ToastShowDuration
        {
            get; set;
        } = 3;

        [Category("Discord")]
        public long DiscordClientID
        {
            get; set;
        } = 0;

        /// <summary>The user-content server's API (UGCWebAPI).</summary>
        [Category("Web")]
        public string UGCServerURL { get; set; } = "http://ugc.gamestudio.example/api/";

        /// <summary>The mod service's host (ModAPI).</summary>
        [Category("Web")]
        public string ModServerHost { get; set; } = "ugc.modservice.example";

        /// <summary>The Steam Web API (asynchronous multiplayer sessions).</summary>
        [Category("Web")]
        public string SteamWebAPIURL { get; set; } = "https://api.steampowered.com/";

        /// <summary>The time server asked for the date (DateHelper).</summary>
        [Category("Web")]
        public string TimeServerHost { get; set; } = "pool.ntp.org";

        [Category("DLC")]
        public float DLCMissingPopupOverlayFadeDuration
        {
            get; set;
        } = 0.3f;

        /// <summary>
        /// The nine strings in this group have no initializers, so each is null until assigned.
        /// </summary>
        [Category("Epic")]
        public string EpicProductID
        {
            get; set;
        }
        [Category("Epic")]
        public string EpicClientID
        {
            get; set;
        }
        [Category("Epic")]
        public string EpicClientSecret
        {
            get; set;
        }
        [Category("Epic")]
        public string EpicSandboxID
        {
            get; set;
        }
        [Category("Epic")]
        public string EpicSandboxIDDev
        {
            get; set;
        }

        [Category("Epic")]
        public string EpicSandboxIDStaging
        {
            get; set;
        }
        [Category("Epic")]
        public string EpicDevIDDev
        {
            get; set;
        }
        [Category("Epic")]
        public string EpicDevIDStaging
        {
            get; set;
        }
        [Category("Epic")]
        public string EpicDevIDRetail
        {
            get; set;
        }

        /// <summary>
        /// Gives three of the four button-display colors a transparent fallback;
        /// ButtonDisplayTextColor keeps whatever ColorWhenEmpty its OptionalColorID instance starts
        /// with.
        /// </summary>
        public EngineSettings()
        {
            ButtonDisplayOutlineColor.ColorWhenEmpty = Color.Transparent;
            ButtonDisplayTextGradientColor.ColorWhenEmpty = Color.Transparent;
            ButtonDisplayDropShadowColor.ColorWhenEmpty = Color.Transparent;


        }
    }
}
