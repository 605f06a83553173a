/*
 * Drives menus, popups, dialog, cutscenes, the video context, the save editor and the cheat menu
 * by hand instead of through the game loop. Setup builds the engine with cheats on and returns its
 * input manager. A test then feeds one key per frame through InputTests.Frame and ticks, in order,
 * the controller and then the control under test. Most key sequences put a frame with no key
 * between presses. The debug menus are opened by their function keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using CalteRia.Context;
using CalteRia.Controller;
using CalteRia.Cutscenes;
using CalteRia.Data;
using CalteRia.DialogSystem;
using CalteRia.Input;
using CalteRia.Menu;
using CalteRia.Menu.Control;
using CalteRia.Player;
using CalteRia.Save;
using Xunit;
using Assert = Xunit.Assert;

namespace CalteRia.Tests
{
    /// <summary>
    /// Being in the "Device" collection, these tests run one at a time with ContextTests and
    /// NetworkTests, which share the same engine singletons.
    /// </summary>
    [Collection("Device")]
    public class MenuTests
    {
        /// <summary>
        /// Subclass that exposes the level list and the protected Accept and Cancel of
        /// DebugLevelSelect to the test.
        /// </summary>
        class LevelSelect : DebugLevelSelect
        {
            /// <summary>
            /// Folders come out bracketed and levels bare: the folder Stage1 reads "[Stage1]" and
            /// the level Level1 reads "Level1".
            /// </summary>
            public List<string> Names => _selection.Items.Cast<LevelSelectionItem>().Select(i => i.IsDirectory ? "[" + i.Name + "]" : i.Name).ToList();
            public void Choose() => Accept();
            public void Back() => Cancel();
        }

        /// <summary>The engine as the program starts it (see DeviceTests), with the cheats on.</summary>
        internal static InputManagerBase Setup()
        {
            InputManagerBase input = InputTests.Input();
            // Enabled is set before the CheatManager is made, and the cheat menu test sets it back
            // to true at its end, so every test that calls Setup finds cheats on.
            CheatManager.Enabled = true;
            new CheatManager();
            return input;
        }

        /// <summary>A menu controller on the keyboard.</summary>
        static MenuController Keyboard()
        {
            var keyboard = new MenuController();
            // Reset comes before SetInputType, which binds the controller to keyboard index 0.
            keyboard.Reset();
            keyboard.SetInputType(SyrirenInputType.Keyboard, 0);
            return keyboard;
        }

        [Fact]
        public void LevelSelect_OpensOnF2_ListingTheStageFolders_AndTheirLevels()
        {
            InputManagerBase input = Setup();
            // Created as the subclass so that the cast of the singleton on the next line holds.
            DebugLevelSelect.Create<LevelSelect>();
            var select = (LevelSelect)DebugLevelSelect.Singleton;
            select.Init();

            // The F2 frame must come before Tick, which reads the key and opens the list.
            InputTests.Frame(input, Keys.F2);
            select.Tick(1f / 60);
            Assert.True(select.Visible);
            Assert.Equal(new[] { "[Stage1]" }, select.Names);

            // Choose enters the selected folder, and Back returns to the folder list.
            select.Choose();
            Assert.Equal(new[] { "Level1" }, select.Names);
            select.Back();
            Assert.Equal(new[] { "[Stage1]" }, select.Names);

            // F2 is let go for a frame before the next F2, which then closes the list.
            InputTests.Frame(input);
            InputTests.Frame(input, Keys.F2);
            select.Tick(1f / 60);
            Assert.False(select.Visible);
        }

        [Fact]
        public void Popups_ShowTheHigherPriorityFirst_ThenInTheOrderAsked()
        {
            Setup();
            var popup = new Popup();
            popup.Init();
            var answered = new List<string>();
            // Two regular popups, A and C, with the urgent popup B shown between them; each answer
            // records its letter.
            popup.Show(Popup.PopupPriority.Regular, "A", Popup.PopupType.Info, Popup.PopupInputType.Ok, null, b => answered.Add("A"));
            popup.Show(Popup.PopupPriority.Urgent, "B", Popup.PopupType.Warning, Popup.PopupInputType.Ok, null, b => answered.Add("B"));
            popup.Show(Popup.PopupPriority.Regular, "C", Popup.PopupType.Info, Popup.PopupInputType.Ok, null, b => answered.Add("C"));

            // Accept(false) answers the popup on top and returns true. The loop ends when no popup
            // is left, giving the order B, A, C.
            while (popup.Visible)
                Assert.True(popup.Accept(false));
            Assert.Equal(new[] { "B", "A", "C" }, answered);

            // A higher priority popup shown by an answer comes up next, and the answered one goes.
            popup.Show(Popup.PopupPriority.Regular, "D", Popup.PopupType.Info, Popup.PopupInputType.Ok, null, b =>
            {
                answered.Add("D");
                popup.Show(Popup.PopupPriority.Urgent, "E", Popup.PopupType.Warning, Popup.PopupInputType.Ok, null, c => answered.Add("E"));
            });
            // The first Accept answers D, whose callback queues the urgent E; the second Accept
            // answers E.
            Assert.True(popup.Accept(false));
            Assert.True(popup.Accept(false));
            Assert.False(popup.Visible);
            Assert.Equal(new[] { "B", "A", "C", "D", "E" }, answered);
        }

        class HeardHUD : CalteRia.Scene.HUD.GameHUD
        {
            /// <summary>
            /// Counts the calls to OnLanguageChanged.
            /// </summary>
            public int Changed;
            public override void OnLanguageChanged() => Changed++;
        }

        [Fact]
        public void LanguageSwitch_ReachesALinkedHUD()
        {
            Setup();
            var hud = new HeardHUD();
            hud.Init();
            var strings = CalteRia.Localisation.LocManager.Singleton;
            // Setting the language to the one already current still counts as a change for the
            // HUD: the test expects one call.
            strings.CurrentLanguage = strings.CurrentLanguage;
            // Uninit comes before the count is checked, and the count stays at the single call.
            hud.Uninit();
            Assert.Equal(1, hud.Changed);
        }

        class ShownPopup : Popup
        {
            /// <summary>
            /// Reaches the popup's Dialog through the menu object named "DialogControl".
            /// </summary>
            public Dialog Text => ((DialogControl)_menu.GetMenuObjectByName("DialogControl")).Dlg;
        }

        [Fact]
        public void Popup_LaysOutItsSentence_AndReturnsTheChoiceMade()
        {
            InputManagerBase input = Setup();
            MenuController keyboard = Keyboard();
            var popup = new ShownPopup();
            popup.Init();
            MenuButtons answer = MenuButtons.None;
            // Two choices, mnuBack and then mnuConfirm; the callback stores the button that
            // answers.
            popup.Show(Popup.PopupPriority.Regular, "Save the game?", Popup.PopupType.Info, Popup.PopupInputType.Ok, keyboard, b => answer = b,
                options: new List<CalteRia.Localisation.LocID> { new("mnuBack"), new("mnuConfirm") });
            // The short sentence fits in one line.
            Assert.Equal(new[] { "Save the game?" }, popup.Text.Lines);

            // The second choice lies to the right of the first.
            foreach (Keys key in new[] { Keys.None, Keys.Right, Keys.None, Keys.Enter, Keys.None })
            {
                // Right moves to the second choice and Enter takes it, so the callback gets
                // MenuButtons.Accept and the popup closes.
                InputTests.Frame(input, key);
                keyboard.Tick(1f / 60);
                popup.Tick(1f / 60);
            }
            Assert.Equal(MenuButtons.Accept, answer);
            Assert.False(popup.Visible);
        }

        [Fact]
        public void Menu_MovesItsSelectionWithTheKeys_AndAcceptsTheSelectedItem()
        {
            InputManagerBase input = Setup();
            var list = new SelectionMenuControl();
            var chosen = new List<object>();
            for (int i = 0; i < 3; i++)
                list.Items.Add(new SelectionItem { Tag = i, SelectCallback = item => chosen.Add(item.Tag) });
            var menu = new GameMenu();
            menu.Add(list);
            menu.Init();
            // Focus and Controller are set after Init, so the keys move this list.
            menu.Focus = list;
            MenuController keyboard = Keyboard();
            menu.Controller = keyboard;

            foreach (Keys key in new[] { Keys.None, Keys.Down, Keys.None, Keys.Down, Keys.None, Keys.Up, Keys.None, Keys.Enter })
            {
                // Down, Down, Up moves the selection 0 to 1 to 2 to 1, and Enter chooses item 1.
                InputTests.Frame(input, key);
                keyboard.Tick(1f / 60);
                menu.Tick(1f / 60);
            }

            Assert.Equal(1, list.Selection);
            Assert.Equal(new object[] { 1 }, chosen);

            // Without looping, a move onto a hidden last item stays on the item it left.
            list.Items[2].Hidden = true;
            // With looping off, setting the selection onto the hidden last item leaves it on 1.
            list.CanSelectionLoop = false;
            list.Selection = 2;
            Assert.Equal(1, list.Selection);
        }

        [Fact]
        public void Dialog_ShowsOneLineABox_AndAdvancesOnAccept_UntilItEnds()
        {
            InputManagerBase input = Setup();
            MenuController keyboard = Keyboard();
            // The box is 10 high, as is the line offset, so each box holds a single line.
            var dialog = new Dialog { LineOffset = new Vector2(0, 10), BoxSize = new Vector2(300, 10), IsInteractive = true };
            dialog.Init();
            // The "\n" splits the text into two lines.
            dialog.Play("The first line\nThe second line", keyboard);
            Assert.Equal(new[] { "The first line", "The second line" }, dialog.Lines);

            void Frames(params Keys[] keys)
            {
                foreach (Keys key in keys)
                {
                    InputTests.Frame(input, key);
                    keyboard.Tick(1f / 60);
                    dialog.Tick(1f / 60);
                }
            }
            // 120 idle frames (two seconds) without Enter leave the dialog on its first line.
            Frames(Enumerable.Repeat(Keys.None, 120).ToArray());
            Assert.False(dialog.OnLastLineOfDialog);
            // Enter and a frame of release advance to the second and last line, and the dialog
            // still plays.
            Frames(Keys.Enter, Keys.None);
            Assert.True(dialog.OnLastLineOfDialog);
            Assert.True(dialog.IsPlaying);
            Frames(Enumerable.Repeat(Keys.None, 120).ToArray());
            Frames(Keys.Enter, Keys.None);
            // A second Enter on the last line ends the dialog.
            Assert.False(dialog.IsPlaying);
        }

        [Fact]
        public void Cutscene_RunsItsActionsInOrder_ABlockingOneFirst_AndEnds()
        {
            Setup();
            var hero = new CutsceneCast { Name = "Hero" };
            var cutscene = new Cutscene { Casting = { hero } };
            // The hero moves to x = 32 over 0.5 s; the flip comes after it.
            cutscene.Actions.Add(new EasingTranslationAction { Cast = hero.ID, Target = new Vector3(32, 0, 0), Duration = 0.5f });
            cutscene.Actions.Add(new SetHorizontalFlipCutsceneAction { Cast = hero.ID, IsFlipped = true });
            var player = new CutscenePlayer { Cutscene = cutscene };
            player.Init();
            player.Play();

            // 15 frames are 0.25 s, halfway through: x lies strictly between 0 and 32, and the
            // flip waits on the blocking move.
            for (int frame = 0; frame < 15; frame++)
                player.Tick(1f / 60);
            Assert.InRange(hero.Position.X, 1f, 31f);
            Assert.False(hero.HorizontalFlipped);
            Assert.True(player.IsPlaying);

            // 30 more frames bring the total to 0.75 s, past the move's 0.5 s, so the hero stands
            // at 32, flipped, and the cutscene ends.
            for (int frame = 0; frame < 30; frame++)
                player.Tick(1f / 60);
            Assert.Equal(new Vector3(32, 0, 0), hero.Position);
            Assert.True(hero.HorizontalFlipped);
            Assert.False(player.IsPlaying);

            // Skipped, a cutscene ends as played: the music that it starts and stops is stopped.
            var audio = (CalteRia.Audio.AudioManager)CalteRia.Audio.AudioManagerBase.Singleton;
            cutscene.Actions.Add(new PlayMusicCutsceneAction { Music = new CalteRia.Audio.MusicID { ID = "Stage1" } });
            cutscene.Actions.Add(new StopMusicCutsceneAction());
            // Init again before the second play, which now also has the two music actions.
            player.Init();
            player.Play();
            // Skip runs the cutscene to its end, so no music event is left playing.
            player.Skip();
            Assert.DoesNotContain(audio.FMODMusicEvents, music => music.IsPlaying);
        }

        [Fact]
        public void VideoContext_EndsItsVideo_AndSwitchesToTheContextAfterIt()
        {
            Setup();
            string file = System.IO.Path.Combine(AppContext.BaseDirectory, "Content", "Video", "Intro.json");
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(file));
            // An empty JSON object is written at Content/Video/Intro.json under the test's base
            // directory, the file that the VideoPath below names.
            System.IO.File.WriteAllText(file, "{}");
            VideoContext.VideoPath = "Video\\Intro";
            VideoContext.NextContext = "Level\\Scene2d\\Stage1\\Level1";
            ContextManager.Singleton.SwitchToContext(typeof(VideoContext).FullName);
            // Settle runs frames until the context after the video has loaded.
            Assert.IsType<CalteRia.Scene.Scene2d>(ContextTests.Settle());
            Assert.Equal(VideoContext.NextContext, ContextManager.Singleton.CurrentContextPath);
        }

        [Fact]
        public void SaveEditor_OpensOnF6_OnTheHostsSave_AndWritesTheChangedStat()
        {
            InputManagerBase input = Setup();
            string home = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "calteria-editor-" + Guid.NewGuid().ToString("N"));
            // XDG_DATA_HOME points at a new folder under a unique name, so no save from another
            // run is there.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", home);
            ContextManager.ThreadedSaveSystem = false;
            PlayerManager.Singleton.Uninit();
            var saves = new SaveSystem();
            PlayerInfo host = PlayerManager.Singleton.AddPlayer(SyrirenInputType.Keyboard, 0);
            saves.Tick();
            DebugSaveGameEditor.Create<DebugSaveGameEditor>();
            var editor = DebugSaveGameEditor.Singleton;
            editor.Init();

            // F6 opens the editor on the host's save. Right, Right change the first stat, then
            // Escape and Enter close the editor and ask for the save.
            foreach (Keys key in new[] { Keys.None, Keys.F6, Keys.None, Keys.Right, Keys.None, Keys.Right, Keys.None, Keys.Escape, Keys.None, Keys.Enter, Keys.None })
            {
                InputTests.Frame(input, key);
                host.Controller.Tick(1f / 60);
                editor.Tick(1f / 60);
                if (key == Keys.F6)
                    Assert.Same(host.Save, editor.CurrentSave);
            }
            Assert.False(editor.Visible);
            Assert.True(host.Save.RequestSave);
            // This Tick writes the requested save, and a new SaveSystem reads it back into a fresh
            // GamePlayerSave.
            saves.Tick();

            var again = new SaveSystem();
            var read = new GamePlayerSave(host.Save.PlayerIndex);
            again.AddSave(read);
            again.Tick();
            Assert.True(read.Loaded);
            // The changed first stat reads back as 0.2, to three places.
            Assert.Equal(0.2, read.Stats[0].GetValue(), 3);
        }

        [Fact]
        public void CheatMenu_OpensOnF1_AndSetsTheSelectedCheat_OnlyWhenCheatsAreOn()
        {
            InputManagerBase input = Setup();
            var cheats = CheatManager.Singleton;
            // The second value of the Cheats enum, which Down selects in the menu.
            Cheats second = Enum.GetValues(typeof(Cheats)).Cast<Cheats>().ElementAt(1);
            foreach (Keys key in new[] { Keys.None, Keys.F1, Keys.None, Keys.Down, Keys.None, Keys.Right, Keys.None, Keys.F1 })
            {
                // F1 opens the menu, Down selects the second cheat, Right sets it to 1, and F1
                // closes the menu.
                InputTests.Frame(input, key);
                cheats.Tick(1f / 60);
                if (key == Keys.Right)
                    Assert.True(cheats.Visible);
            }
            Assert.False(cheats.Visible);
            Assert.Equal(1, cheats.GetValue(second));

            // With cheats off, F1 opens nothing, and the same cheat reads 0 though it was set to
            // 1.
            CheatManager.Enabled = false;
            InputTests.Frame(input, Keys.F1);
            cheats.Tick(1f / 60);
            Assert.False(cheats.Visible);
            Assert.Equal(0, cheats.GetValue(second));
            CheatManager.Enabled = true;
        }
    }
}
