/*
 * A debug overlay that, while the debug cheat is on, lists the folders and level files under the
 * Scene2d level directory and lets the player browse and load them. F2 in Tick toggles Visible,
 * and showing the menu resets the selection and takes the local host's controller. Entering a
 * folder pushes its name onto _currentDirStack and leaving one pops it; each change is followed by
 * UpdateCurrentDirString and BuildTree, which rebuilds _selection's items from disk. Choosing a
 * file stores a context path in _nextContext, and Tick switches to it once the context manager is
 * not loading. MenuActionX instead loads a whole folder as a stage through StageList.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using CalteRia.Context;
using CalteRia.Controller;
using CalteRia.Data;
using CalteRia.Graphics;
using CalteRia.Helper;
using CalteRia.Input;
using CalteRia.Menu.Control;
using CalteRia.Player;
using CalteRia.Stages;
using System;
using System.Collections.Generic;
using System.IO;

namespace CalteRia.Menu
{
	public class DebugLevelSelect : GameMenu
	{
		protected const string CONTENT_FOLDER = "Content";
		protected const string LEVEL_PATH = "Level\\Scene2d\\";

		/// <summary>
		/// The menu starts hidden; within this class only the Visible setter changes this flag.
		/// </summary>
		protected bool _visible = false;
		public bool Visible
		{
			get
			{
				return _visible;
			}
			// Only a change from hidden to visible resets the selection and picks the controller,
			// so setting true again while already shown does nothing. With no local host, the
			// default menu controller is used.
			protected set
			{
				bool wasVisible = _visible;
				_visible = value;

				if (_visible && (_visible != wasVisible))
				{
					_selection.ResetSelection();

					PlayerInfo host = PlayerManager.Singleton.GetLocalHost();
					Controller = host == null ? MenuController.DefaultController : host.Controller;
				}
			}
		}

		/// <summary>
		/// The absolute folder that browsing starts from. Init sets it from either the raw data
		/// path or the working directory's Content folder.
		/// </summary>
		protected string _rootPath;

		protected SelectionMenuControl _selection = new SelectionMenuControl();

		/// <summary>
		/// Holds the names of the folders entered, with the deepest on top. ToArray lists them top
		/// first, so every path builder here walks the array backwards to get root-first order.
		/// </summary>
		protected Stack<string> _currentDirStack = new Stack<string>();

		protected string _currentDirString = "";

		public override void Init()
		{
			HeadingFont = Renderer.Singleton.DebugFontID;
			MainFont = Renderer.Singleton.DebugFontID;

			// The root path and the first listing are built only while the debug cheat is on;
			// otherwise the selection control is still added but stays empty.
			if (CheatManager.Singleton.IsCheatDebugEnabled())
			{
				if (SyrirenContentManager.RawDataMode)
				{
					_rootPath = Path.Combine(SyrirenContentManager.RawDataPath, PathManager.NormalizePath(LEVEL_PATH));
				}
				else
				{
					_rootPath = Path.Combine(Environment.CurrentDirectory, CONTENT_FOLDER, PathManager.NormalizePath(LEVEL_PATH));
				}

				_currentDirStack.Clear();
				BuildTree();
				UpdateCurrentDirString();
			}

			Focus = _selection;
			_selection.Position2D = new Vector2(18, 50);
			_selection.Offset = new Vector2(0, 12);
			// This is the rounded-up number of rows that fit below the list's top: ceil((height -
			// 50) / 12). For a resolution 270 pixels high, (270 - 50 + 12 - 1) / 12 = 231 / 12 =
			// 19 rows.
			_selection.MaxShownItems = (int)(((int)EngineSettings.Singleton.GameResolution.Y - (int)_selection.Position2D.Y + (int)_selection.Offset.Y - 1) / (int)_selection.Offset.Y);
			Add(_selection);

			base.Init();
		}

		/// <summary>
		/// Appends one entry and repositions the list; BuildTree calls this once per folder and
		/// once per file.
		/// </summary>
		public void AddLevel(string i_name, bool isDirectory)
		{
			_selection.Items.Add(new LevelSelectionItem(i_name, isDirectory));
			_selection.RefreshPositioning();
		}

		/// <summary>
		/// Holds a context path waiting to be opened. It is kept until the context manager stops
		/// loading and is cleared just before the switch.
		/// </summary>
		string _nextContext = null;

		/// <summary>
		/// This is generic so that a subclass can be installed as the singleton.
		/// LevelSelectionItem.Render reads MainFont through Singleton, so Singleton has to be set
		/// before any item is drawn.
		/// </summary>
		public static void Create<T>() where T : DebugLevelSelect, new()
		{
			Singleton = new T();
		}

		public static DebugLevelSelect Singleton
		{
			get;
			private set;
		}

		public int HeadingFont
		{
			get;
			set;
		}

		public int MainFont
		{
			get;
			set;
		}

		public override void Tick(float deltaTime)
		{
			if (Visible)
			{
				// When hotswapping is off and the controller is not a keyboard, the keyboard's
				// menu actions are ticked and polled here by hand, so the keyboard can still drive
				// the list alongside base.Tick's controller handling.
				if (!EngineSettings.Singleton.AllowHotswappingInputsOnPC)
				{
					if (Controller != null && Controller.GetControllerType() != SyrirenInputType.Keyboard)
					{
						Controller.MenuUp.Tick(SyrirenInputType.Keyboard, 0, deltaTime);
						Controller.MenuDown.Tick(SyrirenInputType.Keyboard, 0, deltaTime);

						if (Controller.MenuUp.IsJustTriggered(SyrirenInputType.Keyboard))
						{
							PressedUp();
						}
						if (Controller.MenuDown.IsJustTriggered(SyrirenInputType.Keyboard))
						{
							PressedDown();
						}

						if (Controller.MenuAccept.IsJustTriggered(SyrirenInputType.Keyboard))
						{
							Accept();
						}

						if (Controller.MenuBack.IsJustTriggered(SyrirenInputType.Keyboard))
						{
							Cancel();
						}
					}
				}

				base.Tick(deltaTime);
			}

			// A pending context takes precedence over F2, so F2 is ignored while a switch is
			// waiting. Both are handled even while the menu is hidden.
			if (CheatManager.Singleton.IsCheatDebugEnabled())
			{
				if (_nextContext != null)
				{
					if (!ContextManager.Singleton.Loading)
					{
						string switchContext = _nextContext;
						_nextContext = null;
						ContextManager.Singleton.SwitchToContext(switchContext);
					}
				}
				else if (InputManagerBase.Singleton.IsKeyJustPressed(Keys.F2))
				{
					//Toggle menu on F2
					Visible = !Visible;
				}
			}
		}

		public override void Render()
		{
			if (Visible)
			{
				Renderer.Singleton.DrawBox(
					new Rectangle((int)0, (int)0, (int)EngineSettings.Singleton.GameResolution.X, (int)EngineSettings.Singleton.GameResolution.Y),
					new Color(0, 0, 0, 192));

				// The scroll bar appears only when there are more items than rows that fit. For
				// example, 19 rows of 12 pixels give a 228 pixel track; with 38 items the thumb is
				// 19 * 228 / 38 = 114 pixels high, and a BasePosition of 19 places it 19 * 228 /
				// 38 = 114 pixels down.
				if (_selection.Items.Count > 0 && _selection.Items.Count > _selection.MaxShownItems)
				{
					int scrollBarHeight = _selection.MaxShownItems * (int)_selection.Offset.Y;
					int scrollBarTopY = (int)_selection.Position.Y - 11;
					int scrollBarFillHeight = _selection.MaxShownItems * scrollBarHeight / _selection.Items.Count;
					int scrollBarFillY = scrollBarTopY + _selection.BasePosition * scrollBarHeight / _selection.Items.Count;

					//Main box
					Renderer.Singleton.DrawRectangle(
					new Rectangle((int)EngineSettings.Singleton.GameResolution.X - 12, scrollBarTopY + 1, 6, scrollBarHeight),
					Color.Black
					);
					Renderer.Singleton.DrawBox(
					new Rectangle((int)EngineSettings.Singleton.GameResolution.X - 12, scrollBarFillY, 6, scrollBarFillHeight),
					new Color(216, 109, 125)
					);
					Renderer.Singleton.DrawRectangle(
					new Rectangle((int)EngineSettings.Singleton.GameResolution.X - 12, scrollBarFillY, 6, scrollBarFillHeight + 1),
					new Color(255, 199, 215)
					);
					Renderer.Singleton.DrawRectangle(
						new Rectangle((int)EngineSettings.Singleton.GameResolution.X - 12, scrollBarTopY, 6, scrollBarHeight),
						new Color(255, 199, 215)
						);
				}

				// Each line is drawn twice, with the black copy two pixels lower drawn first,
				// which gives a drop shadow under the coloured text.
				string text = "Level Select Menu   [action=MenuAccept] Open folder/Load   [action=MenuCancel] Close folder   [action=MenuActionX] Load folder as Stage";
				Renderer.Singleton.DrawText(HeadingFont, new Vector2(18, 22), text, Color.Black, Color.Transparent);
				Renderer.Singleton.DrawText(HeadingFont, new Vector2(18, 20), text, new Color(240, 209, 136), Color.Transparent);

				Renderer.Singleton.DrawText(HeadingFont, new Vector2(18, 37), _currentDirString, Color.Black, Color.Transparent);
				Renderer.Singleton.DrawText(HeadingFont, new Vector2(18, 35), _currentDirString, new Color(240, 209, 136), Color.Transparent);

				base.Render();
			}
		}

		/// <summary>
		/// base.Accept runs first. A folder is entered and relisted, while a file hides the menu
		/// and queues its path for Tick. For example, after entering folders a and then b, the
		/// queued path is LEVEL_PATH, then a and b each followed by the separator, then the name.
		/// The name has no extension because BuildTree stripped it.
		/// </summary>
		protected override void Accept()
		{
			base.Accept();

			if (CheatManager.Singleton.IsCheatDebugEnabled())
			{
				DebugLevelSelect.LevelSelectionItem current = (DebugLevelSelect.LevelSelectionItem)_selection.SelectedItem;

				if (current != null)
				{
					if (current.IsDirectory)
					{
						_currentDirStack.Push(current.Name);
						UpdateCurrentDirString();
						BuildTree();
					}
					else
					{
						string levelSubPath = LEVEL_PATH;

						string[] dirs = _currentDirStack.ToArray();
						for (int i = dirs.Length - 1; i >= 0; i--)
						{
							levelSubPath += dirs[i] + Path.DirectorySeparatorChar;
						}

						Visible = false;
						_nextContext = levelSubPath + current.Name;
					}
				}
			}
		}

		/// <summary>
		/// Leaves the current folder. At the root the stack is empty, so only base.Cancel runs.
		/// </summary>
		protected override void Cancel()
		{
			base.Cancel();

			if (CheatManager.Singleton.IsCheatDebugEnabled() && _currentDirStack.Count > 0)
			{
				_currentDirStack.Pop();
				UpdateCurrentDirString();
				BuildTree();
			}
		}

		/// <summary>
		/// Only folders can be loaded as a stage. The stage is looked up by its directory under
		/// LEVEL_PATH, built root-first as for a level but with no trailing separator. If no stage
		/// matches, a message is shown and the menu stays open.
		/// </summary>
		protected override void MenuActionX()
		{
			if (CheatManager.Singleton.IsCheatDebugEnabled())
			{
				DebugLevelSelect.LevelSelectionItem current = (DebugLevelSelect.LevelSelectionItem)_selection.SelectedItem;

				if (current != null && current.IsDirectory)
				{
					string levelSubPath = "";

					if (_currentDirStack.Count > 0)
					{
						// The prefix is every folder entered, from the root down, as for a level.
						string[] dirs = _currentDirStack.ToArray();
						for (int i = dirs.Length - 1; i >= 0; i--)
						{
							levelSubPath += dirs[i] + Path.DirectorySeparatorChar;
						}
					}

					StageData data = StageList.Singleton.GetStageDataByDirectory(LEVEL_PATH + levelSubPath + current.Name);

					if (data == null)
					{
						data = StageList.Singleton.GetStageDataByDirectory(LEVEL_PATH + levelSubPath + current.Name);
					}

					if (data != null)
					{
						Visible = false;
						StageList.Singleton.SwitchToStage(data);
					}
					else
					{
						ContextManager.Singleton.DisplayMessage("Stage data not found");
					}
				}
			}
		}

		/// <summary>
		/// Clears the list and the selection first, so a missing folder or a disabled cheat leaves
		/// an empty list. Folders are listed before files, each in the order the file system
		/// returns them.
		/// </summary>
		private void BuildTree()
		{
			_selection.Items.Clear();
			_selection.Selection = 0;

			if (CheatManager.Singleton.IsCheatDebugEnabled())
			{
				string localPath = _rootPath;
				string[] dirs = _currentDirStack.ToArray();
				for (int i = dirs.Length - 1; i >= 0; i--)
				{
					localPath += dirs[i] + Path.DirectorySeparatorChar;
				}

				if (Directory.Exists(localPath))
				{
					//Add folders
					foreach (var dir in Directory.GetDirectories(localPath))
					{
						AddLevel(Path.GetFileName(dir), true);
					}

					//Add files
					foreach (var file in Directory.GetFiles(localPath))
					{
						AddLevel(Path.GetFileNameWithoutExtension(file), false);
					}
				}
			}

			_selection.Refresh();
		}

		/// <summary>
		/// Builds the header path; after entering a and then b, this gives ROOT, a and b joined by
		/// the platform separator.
		/// </summary>
		private void UpdateCurrentDirString()
		{
			_currentDirString = "ROOT";
			string[] dirs = _currentDirStack.ToArray();
			for (int i = dirs.Length - 1; i >= 0; i--)
			{
				_currentDirString += Path.DirectorySeparatorChar + dirs[i];
			}
		}

		/// <summary>
		/// One row of the list, holding the entry's name and whether it is a folder.
		/// </summary>
		protected class LevelSelectionItem : SelectionItem
		{
			public string Name { get; private set; }

			public bool IsDirectory { get; private set; }

			public LevelSelectionItem(string name, bool isDirectory)
			{
				Name = name;
				IsDirectory = isDirectory;
			}

			public override void Render(Vector2 pos, bool selected, Renderer.Alignment alignment, float renderPriority)
			{
				base.Render(pos, selected, alignment, renderPriority);

				Renderer renderer = Renderer.Singleton;

				Color color = selected ?
					new Color(216, 109, 125) :
					new Color(206, 203, 191);

				// The selected row is moved 4 pixels left and drawn in the highlight colour, and
				// every row gets a black copy one pixel below as a shadow.
				Vector2 offset = selected ? pos - Vector2.UnitX * 4 : pos;

				string text = Name;

				if (IsDirectory)
				{
					text = "[" + Name + "]";
				}

				renderer.DrawTextAligned(DebugLevelSelect.Singleton.MainFont, Position2D + offset + Vector2.UnitY, text, Color.Black, Color.Transparent, Renderer.Alignment.Left, 1, renderPriority, false, int.MaxValue);
				renderer.DrawTextAligned(DebugLevelSelect.Singleton.MainFont, Position2D + offset, text, color, Color.Transparent, Renderer.Alignment.Left, 1, renderPriority, false, int.MaxValue);
			}
		}
	}
}
