using System;
using System.Linq;
using Microsoft.Xna.Framework;
using CalteRia;
using CalteRia.Achievements;
using CalteRia.AssetPacks;
using CalteRia.Audio;
using CalteRia.Context;
using CalteRia.Controller;
using CalteRia.Data;
using CalteRia.DLC;
using CalteRia.Graphics;
using CalteRia.Graphics.Animations;
using CalteRia.Input;
using CalteRia.Localisation;
using CalteRia.Menu;
using CalteRia.Messaging;
using CalteRia.Networking;
using CalteRia.Player;
using CalteRia.Profiler;
using CalteRia.Save;
using CalteRia.Stages;
using CalteRia.Stats;
using CalteRia.IAP;
using CalteRia.Leaderboards;
using CalteRia.UGC;

// The tests stand in for game objects that listen to the engine's internal trigger interface.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("CalteRia.Tests")]

/// <summary>
/// The start of the program: creates the engine's managers in the order they read each other,
/// starts the preloading of the global assets, switches to the first stage of the stage list,
/// then ticks and draws each frame. Options: --cheats (cheat menu on F1, level select on F2,
/// save-game editor on F6, record on F7, play the recording on F8), --frames N (exit after N frames).
/// </summary>
public static class Program
{
    [STAThread]
    public static void Main(string[] args)
    {
        // The engine finds its Content folder and SyrirenSerializers.dll in the working directory.
        Environment.CurrentDirectory = AppContext.BaseDirectory;
        using var game = new CalteRiaGame(args);
        game.Run();
    }
}

/// <summary>The game's debug settings: the engine's own, with nothing added.</summary>
public class GameDebugSettings : DebugSettings
{
    public GameDebugSettings()
    {
        _singleton = this;
    }
}

/// <summary>The animation messages of the engine only.</summary>
public class GameAnimationMessageSystem : AnimationMessageSystem
{
    public GameAnimationMessageSystem()
    {
        _singleton = this;
    }
}

/// <summary>The DLC popup of the engine, with no DLC registered.</summary>
public class GameDLCManager : DLCManager
{
    public GameDLCManager()
    {
        _singleton = this;
    }
}

/// <summary>A player's save, one file per player slot.</summary>
[Serializable]
public class GamePlayerSave : PlayerSave
{
    public GamePlayerSave(int playerIndex) : base(playerIndex)
    {
    }

    public override string Filename => $"player{PlayerIndex}.sav";
}

/// <summary>A local player's controller: moves with the menu move direction.</summary>
public class LocalPlayerController : PlayerController
{
    public override Vector2 GetDirection(bool justPressed)
    {
        return GetDirection(MenuMove, justPressed);
    }
}

public class CalteRiaGame : Game
{
    private readonly GraphicsDeviceManager _graphics;
    private readonly int _maxFrames;
    private int _frames;

    public CalteRiaGame(string[] args)
    {
        _graphics = new GraphicsDeviceManager(this);
        Content.RootDirectory = "Content";
        CheatManager.Enabled = args.Contains("--cheats");
        int framesAt = Array.IndexOf(args, "--frames");
        _maxFrames = framesAt >= 0 && framesAt + 1 < args.Length ? int.Parse(args[framesAt + 1]) : int.MaxValue;
    }

    protected override void Initialize()
    {
        base.Initialize();
        StartEngine(this, _graphics);
        StageList.Singleton.SwitchToStage(StageList.Singleton.GetStageDataByIndex(0));
    }

    /// <summary>
    /// Creates the engine's managers in the order they read each other, starts preloading the
    /// global assets and has the first local player join on the keyboard (as there is no title
    /// screen to join from). The tests start the engine the same way.
    /// </summary>
    public static void StartEngine(Game game, GraphicsDeviceManager graphics)
    {
        SteamHelper.Init();
        new ContextManager(game);
        ContextManager.Singleton.GlobalContentManager = new SyrirenContentManager(game.Services, "Content");
        EngineSettings.Singleton = (EngineSettings)GlobalSettings.CreateOrLoad<EngineSettings>(EngineSettings.FILENAME);
        MenuSettings.Singleton = (MenuSettings)GlobalSettings.CreateOrLoad<MenuSettings>(MenuSettings.FILENAME);

        Vector2 resolution = EngineSettings.Singleton.GameResolution;
        graphics.PreferredBackBufferWidth = (int)resolution.X * 3;
        graphics.PreferredBackBufferHeight = (int)resolution.Y * 3;
        graphics.ApplyChanges();
        game.Window.Title = "CalteRia";

        new GameDebugSettings().Init();
        new LocManager().Load(@"Global\Strings");
        new GameInfoBase();
        new CheatManager();
        new Renderer(graphics).Init();
        new InputActionManager().Init();
        new InputManager().Init();

        new SaveSystem().Init();
        PlayerManager.SaveGameType = typeof(GamePlayerSave);
        PlayerManager.LocalControllerType = typeof(LocalPlayerController);
        PlayerManager.NetworkControllerType = typeof(LocalPlayerController);

        new GameAnimationMessageSystem().Init();
        new GameDLCManager().Init();
        DLCManager.Singleton.Reset();
        DebugLevelSelect.Create<DebugLevelSelect>();
        DebugLevelSelect.Singleton.Init();
        DebugSaveGameEditor.Create<DebugSaveGameEditor>();
        DebugSaveGameEditor.Singleton.Init();
        // The stage is played online on channel 0; a context with no channel (255) never has
        // everyone ready, so an online game could not end its loading.
        NetworkManagerBase.Singleton.NetworkChannels = new System.Collections.Generic.List<NetworkChannelInfo> { new NetworkChannelInfo { Name = nameof(Stage), Channel = 0 } };
        AssetPackManager.Enabled = true;
        AssetPackManager.Create();
        AssetPackManager.Singleton.LoadPacksFromDefaultFolder();
        new LeaderboardManager().Init();
        StatsManagerBase.Singleton.Init();
        AchievementManagerBase.Singleton.Init();
        InAppPurchaseManager.Singleton.Init();
        DiscordManager.Singleton.Init();
        new GameRecorder();
        if (CheatManager.Enabled)
        {
            GameRecorder.Singleton.RecordKey = Microsoft.Xna.Framework.Input.Keys.F7;
            GameRecorder.Singleton.PlayKey = Microsoft.Xna.Framework.Input.Keys.F8;
        }

        ContextManager.Singleton.Init();
        ContextManager.Singleton.StartPreLoadingGlobalAssets();
        PlayerManager.Singleton.AddPlayer(SyrirenInputType.Keyboard, 0);
    }

    protected override void Update(GameTime gameTime)
    {
        TickEngine((float)gameTime.ElapsedGameTime.TotalSeconds, IsActive);

        if (InputManagerBase.Singleton.IsFullscreenHotkeyJustPressed())
            _graphics.ToggleFullScreen();
        if (ContextManager.Singleton.ShouldExit || ++_frames >= _maxFrames)
            Exit();
        base.Update(gameTime);
    }

    /// <summary>One frame of the engine: input, platform services, network, players, saves, contexts, audio.</summary>
    public static void TickEngine(float deltaTime, bool isActive)
    {
        InputManagerBase.Singleton.GameActive = isActive;
        InputManager.Singleton.Tick(deltaTime);
        SteamHelper.Tick();
        EpicHelper.Tick(deltaTime);
        NetworkManagerBase.Singleton.Tick(deltaTime);
        DiscordManager.Singleton.Tick(deltaTime);
        PlayerManager.Singleton.Tick(deltaTime);
        GameRecorder.Singleton.Tick(deltaTime);
        SaveSystemBase.Singleton.Tick();
        ContextManager.Singleton.FrameChanged = true;
        ContextManager.Singleton.Tick(deltaTime);
        MessageSystem.Singleton.Tick();
        if ((ContextManager.Singleton.PreloadState & ContextManager.PreloadingState.Audio) != 0)
            AudioManagerBase.Singleton.Tick(deltaTime, isActive, ContextManager.Singleton.FrameChanged);
        LeaderboardManagerBase.Singleton.Tick();
        InAppPurchaseManager.Singleton.Tick();
        UGCWebAPI.Singleton.Tick();
        UGCManager.Singleton.Tick();
        DebugSettings.Singleton.Tick(deltaTime);
    }

    protected override void Draw(GameTime gameTime)
    {
        DrawEngine();
        base.Draw(gameTime);
    }

    /// <summary>One frame drawn: the contexts inside the renderer's frame (fades and loading screens advance as they draw).</summary>
    public static void DrawEngine()
    {
        Renderer.Singleton.BeginFrame();
        ContextManager.Singleton.Render();
        Renderer.Singleton.EndFrame();
    }

    protected override void OnExiting(object sender, ExitingEventArgs args)
    {
        ContextManager.Singleton?.Uninit();
        SaveSystemBase.Singleton?.Uninit();
        AchievementManagerBase.Singleton.Uninit();
        DiscordManager.Singleton.Uninit();
        EpicHelper.Uninit();
        SteamHelper.Shutdown();
        base.OnExiting(sender, args);
    }
}
