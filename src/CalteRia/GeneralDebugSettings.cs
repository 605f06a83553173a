using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace CalteRia
{
    /// <summary>
    /// Some general purpose debug settings that are not covered by other categories.
    /// </summary>
    public class GeneralDebugSettings : DebugSettingsCategory
    {
        /// <summary>
        /// Show the current framerate.
        /// </summary>
        public bool FPS { get; set; }
    }

    /// <summary>
    /// Log settings that pertain more to the output of a log rather than when the assert should be fired and is called.
    /// </summary>
    public class NetworkLogOutputDebugSettings : DebugSettingsCategory
    {
        /// <summary>
        /// Output certain information about which objects are replicated.
        /// </summary>
        public bool Replication { get; set; }

        /// <summary>
        /// Output certain information about which objects are syned over network.
        /// </summary>
        public bool NetworkSync { get; set; }

        /// <summary>
        /// Output logging info regarding network packets.
        /// </summary>
        public bool Packet { get; set; }
    }

    /// <summary>
    /// Log settings that pertain more to the output of a log rather than when the assert should be fired and is called.
    /// </summary>
    public class GameObjectLogOutputDebugSettings : DebugSettingsCategory
    {
        /// <summary>
        /// Output logs for the (new Logic_StateMachine) Finite State Machine.
        /// </summary>
        public bool FSM { get; set; }
        /// <summary>
        /// Output info about the enemy combat.
        /// </summary>
        public bool EnemyCombat { get; set; }
        /// <summary>
        /// Output info about the movement combat.
        /// </summary>
        public bool CombatMovement { get; set; }
        /// <summary>
        /// Output info about the enemy combat ring.
        /// </summary>
        public bool CombatRing { get; set; }
        /// <summary>
        /// Output info about the debug combat.
        /// </summary>
        public bool DebugCombat { get; set; }
        /// <summary>
        /// Output info about the object life cycle.
        /// </summary>
        public bool ObjectLifeCycle { get; set; }

        /// <summary>
        /// Output debugging information for the animation system.
        /// </summary>
        public bool Animation { get; set; }
    }

    /// <summary>
    /// Debug options that pertain to the output of the log.
    /// </summary>
    public class LogOutputDebugSettings : DebugSettingsCategory
    {
        /// <summary>
        /// Nested categories are created up front so that a path like Network.Packet never hits a
        /// null parent. Assigning null here would break that for every reader.
        /// </summary>
        public NetworkLogOutputDebugSettings Network { get; set; } = new NetworkLogOutputDebugSettings();
        /// <summary>
        /// Created eagerly for the same reason as Network. Each nested category has its own Enabled
        /// flag, separate from this one.
        /// </summary>
        public GameObjectLogOutputDebugSettings GameObject { get; set; } = new GameObjectLogOutputDebugSettings();
        /// <summary>
        /// Output various information that pertains to the audio system.
        /// </summary>
        public bool Sound { get; set; }

        /// <summary>
        /// Output extra information about missing assets
        /// </summary>
        public bool AssetLoading { get; set; }
    }
    
    /// <summary>
    /// Camera debug switches. Like every category, these only apply while Enabled is true.
    /// </summary>
    public class CameraDebugSettings : DebugSettingsCategory
    {
        /// <summary>
        /// Shows camera block information when on.
        /// </summary>
        public bool CameraBlockInfo { get; set; }
        /// <summary>
        /// Shows the camera waves debug view when on.
        /// </summary>
        public bool DebugCameraWaves { get; set; }
    }

    /// <summary>
    /// Has no options of its own yet; it carries only the inherited Enabled flag.
    /// </summary>
    public class MultiplayerDebugSettings : DebugSettingsCategory
    {
    }
    
    /// <summary>
    /// All the network debug settings that should be shown.
    /// </summary>
    public class NetworkDebugSettings : DebugSettingsCategory
    {
        /// <summary>
        /// Show information that pertains to the outgoing packets by the PacketManager class.
        /// </summary>
        public bool PacketManager { get; set; }

        /// <summary>
        /// Show information that pertains to the replication of objects.
        /// </summary>
        public bool Replication { get; set; }
    }
    /// <summary>
    /// All the different effects that can be shown on game objects.
    /// </summary>
    public class GameObjectDebugInfo
    {
        /// <summary>
        /// Show the FSM2 current state.
        /// </summary>
        public bool ShowState { get; set; }
        /// <summary>
        /// Show the name of the object.
        /// </summary>
        public bool ShowName { get; set; }
        /// <summary>
        /// Show the HP of the object.
        /// </summary>
        public bool ShowHP { get; set; }
        /// <summary>
        /// Show the current active status effects on the object.
        /// </summary>
        public bool ShowStatusEffects { get; set; }
        /// <summary>
        /// Show the physics rigid body related debug information.
        /// </summary>
        public bool ShowPhysicInfo { get; set; }
        /// <summary>
        /// Show the attack information including collision boxes.
        /// </summary>
        public bool ShowAttackInfo { get; set; }
        /// <summary>
        /// Show information related to movement such as a vector2 to show the target, current positions, etc.
        /// </summary>
        public bool ShowMovement { get; set; }
        /// <summary>
        /// Shows the anchor points on the physics.
        /// </summary>
        public bool ShowAnchorPoints { get; set; }
        /// <summary>
        /// Shows the current animations and the transform it is pointing towards.
        /// </summary>
        public bool ShowAnimationInfo { get; set; }
        /// <summary>
        /// Shows information about the network.
        /// </summary>
        public bool ShowNetworkInfo { get; set; }
        /// <summary>
        /// Shows the ZoneB2 this object can see/detect.
        /// </summary>
        public bool ShowVisibilityZone { get; set; }
        /// <summary>
        /// Shows a ZoneB2 in which this object can hear.
        /// </summary>
        public bool ShowAudibilityZone { get; set; }
        /// <summary>
        /// Shows the combat ring, if this is an enemy.
        /// </summary>
        public bool ShowCombatRing { get; set; }

        /// <summary>
        /// Show all the modifier zones on the object.
        /// </summary>
        public bool ShowModifierZones { get; set; }
        
        /// <summary>
        /// Defaults to an empty string rather than null, so readers can test its contents without a
        /// null check.
        /// </summary>
        public string ViewSpecificEnemyAttack { get; set; } = "";
    }

    /// <summary>
    /// Contains all the settings that relate to the debug overlays on top of (game) objects including movement zones, names, ...
    /// </summary>
    public class GameObjectDebugSettings : DebugSettingsCategory
    {
        /// <summary>
        /// List of all the debug information that should be shown from each IGameObject.
        /// </summary>
        public GameObjectDebugInfo DebugInfo { get; set; } = new GameObjectDebugInfo();

        /// <summary>
        /// Comma seperated list of types to show.
        /// </summary>
        [Description("Comma seperated list of types to show.")]
        public string FilterType { get; set; } = "";

        /// <summary>
        /// Comma seperated list of names to show.
        /// </summary>
        [Description("Comma seperated list of names to show.")]
        public string FilterName { get; set; } = "";

        /// <summary>
        /// Cached split of FilterType. Null means it has not been built since the last Reload, so a
        /// change to FilterType is not reflected until Reload is called.
        /// </summary>
        private string[] _types;
        /// <summary>
        /// Cached split of FilterName, kept in step with _types: both are cleared together in
        /// Reload.
        /// </summary>
        private string[] _names;
        /// <summary>
        /// Resolved Type objects for the type filter. Reload does not clear this array.
        /// </summary>
        private Type[] _localTypes;

        /// <summary>
        /// Reloads the object debug. Call this function when changing a value in FilterType or FilterName.
        /// </summary>
        public void Reload()
        {
            // Only the parsed name and type caches are cleared here; _localTypes keeps whatever it
            // held, so anything that depends on it is not reset by this call.
            _types = null;
            _names = null;
        }

        /// <summary>
        /// Determines whether the debug overlay should be shown for the (game) object.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public bool ShouldShowGameObjectDebug(GameObject2d obj)
        {
            return false;
        }
    }
    
    /// <summary>
    /// Carries only the inherited Enabled flag.
    /// </summary>
    public class PlayfieldDebugSettings : DebugSettingsCategory
    {
    }

    /// <summary>
    /// Carries only the inherited Enabled flag.
    /// </summary>
    public class SavegameDebugSettings : DebugSettingsCategory
    {
    }

    /// <summary>
    /// Carries only the inherited Enabled flag.
    /// </summary>
    public class StatDebugSettings : DebugSettingsCategory
    {
    }

    /// <summary>
    /// Audio options that are not about logging. Audio log output is controlled by
    /// LogOutputDebugSettings.Sound instead.
    /// </summary>
    public class AudioDebugSettings : DebugSettingsCategory
    {
    }

    /// <summary>
    /// Contains settings that relate to the physics engine.
    /// </summary>
    public class PhysicDebugSettings : DebugSettingsCategory
    {
        /// <summary>
        /// Physics switches: draw rigid bodies, draw hit boxes, or print the active bodies. Each
        /// flag is independent, and all of them depend on Enabled.
        /// </summary>
        public bool ShowRigidBodies { get; set; }
        public bool ShowHitBoxes { get; set; }
        public bool PrintActiveRigidBodies { get; set; }
    }
}
