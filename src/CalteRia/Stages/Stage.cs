using System.Collections.Generic;
using System.IO;
using System.Linq;
using PropertyChanged;
using CalteRia.Attributes;
using CalteRia.Audio;
using CalteRia.Context;
using CalteRia.Controller;
using CalteRia.Data;
using CalteRia.Messaging;
using CalteRia.Scene;

namespace CalteRia.Stages
{
    /// <summary>A stage: a named series of levels (scenes) under one folder of the content.</summary>
    [SyrirenSerializable]
    [AddINotifyPropertyChangedInterface]
    public class StageData : IEditorListItem
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public string Name { get; set; } = "";

        /// <summary>The folder of the stage's scenes, e.g. Level\Scene2d\Stage1.</summary>
        public string Directory { get; set; } = "";

        /// <summary>The scenes of the stage, in play order, by file name within Directory.</summary>
        public List<string> Levels { get; set; } = new List<string>();

        public int CurrentLevelIndex { get; set; }

        public string ItemLabel => Name;

        public string CurrentLevelPath => Directory + Path.DirectorySeparatorChar + Levels[CurrentLevelIndex];

        /// <summary>Starts the stage over from its first level.</summary>
        public void Init()
        {
            CurrentLevelIndex = 0;
        }
    }

    /// <summary>The stages of Global\StageList.</summary>
    [SyrirenSerializable]
    [AddINotifyPropertyChangedInterface]
    public class StageList : EditorList<StageData>
    {
        public const string FILENAME = @"Global\StageList";
        private static StageList _singleton;

        public static StageList Singleton
        {
            get { return _singleton ?? (_singleton = ContextManager.Singleton.LoadContent<StageList>(FILENAME, true, false)); }
            set { _singleton = value; }
        }

        public override List<StageData> Items { get; set; } = new List<StageData>();

        public StageData GetStageDataByIndex(int index)
        {
            return index >= 0 && index < Items.Count ? Items[index] : null;
        }

        public StageData GetStageDataByName(string name)
        {
            return Items.FirstOrDefault(s => s.Name == name);
        }

        public int GetStageIndexByName(string name)
        {
            return Items.FindIndex(s => s.Name == name);
        }

        /// <summary>The stage kept in that folder; the folder may end with a separator or not.</summary>
        public StageData GetStageDataByDirectory(string directory)
        {
            string wanted = Normalize(directory);
            return Items.FirstOrDefault(s => Normalize(s.Directory) == wanted);
        }

        private static string Normalize(string path)
        {
            return (path ?? "").Replace('/', '\\').TrimEnd('\\').ToLowerInvariant();
        }

        /// <summary>Makes the stage current and switches to it; a stage already playing only restarts when forced.</summary>
        public void SwitchToStage(StageData stage, bool force = false, bool reload = false)
        {
            if (stage == null)
                return;
            if (!force && GameInfoBase.Singleton.CurrentStageData == stage && ContextManager.Singleton.CurrentContext is Stage)
                return;
            GameInfoBase.Singleton.CurrentStageData = stage;
            ContextManager.Singleton.SwitchToContext(typeof(Stage).FullName);
        }
    }

    /// <summary>The context that plays the current stage: it runs the stage's current level.</summary>
    public class Stage : Context.Context
    {
        public Scene2d Level { get; private set; }

        public override void Init()
        {
            base.Init();
            Level = (Scene2d)ContextManager.Singleton.LoadContent<Context.Context>(GameInfoBase.Singleton.CurrentStageData.CurrentLevelPath);
            Level.Init();
        }

        public override void Reset()
        {
            base.Reset();
            Level.Reset();
            // The level plays its music only as the current context, and it is the stage that is.
            if (ContextManager.Singleton.CurrentContext == this)
            {
                Level.PlayMusic();
            }
        }

        public override void Load()
        {
            base.Load();
            Level.Load();
        }

        public override void Tick(float deltaTime)
        {
            base.Tick(deltaTime);
            Level.Tick(deltaTime);
        }

        public override void Render()
        {
            Level.Render();
        }

        public override void RenderOverDrapes()
        {
            Level.RenderOverDrapes();
        }

        public override void ContextFadeIn()
        {
            Level.ContextFadeIn();
        }

        public override void Pause(MenuController controller)
        {
            Level.Pause(controller);
        }

        public override void LoseFocus()
        {
            Level.LoseFocus();
        }

        public override void RegainFocus()
        {
            Level.RegainFocus();
        }

        public override void ProcessMessage(SyrirenObject sender, int messageType, MessageExtraInfo param)
        {
            Level.ProcessMessage(sender, messageType, param);
        }

        public override bool ReadContextMessage(BinaryReader packetReader)
        {
            return Level.ReadContextMessage(packetReader);
        }

        public override void WriteNetworkGameSync(BinaryWriter packetWriter)
        {
            Level.WriteNetworkGameSync(packetWriter);
        }

        public override bool ReadNetworkGameSync(BinaryReader packetReader)
        {
            return Level.ReadNetworkGameSync(packetReader);
        }

        public override bool SustainCurrentLoopingSounds => Level.SustainCurrentLoopingSounds;

        public override void Uninit()
        {
            // As in Reset, the music is the level's, stopped for the stage that is current.
            if (ContextManager.Singleton.CurrentContext == this)
            {
                AudioManagerBase.Singleton.StopMusic();
            }
            Level?.Uninit();
            base.Uninit();
        }
    }
}
