/*
 * Shows modal popup messages in a priority-ordered queue, one at a time, on top of the current
 * menu. Show inserts each message by priority, and PreparePopup lays out the top message and picks
 * its button prompts whenever that message changes. Accept, Cancel and MenuActionX each fire the
 * top message's callback and then remove it through DequeueMessage, which lays out the next one.
 * For ReconnectController messages, Tick watches controllers and closes the popup on its own, and
 * HandleKick lets a connected local player drop disconnected local players.
 */
using System;
using System.Collections.Generic;
using CalteRia.Menu;
using CalteRia.Localisation;
using CalteRia.Graphics.Font;
using CalteRia.Menu.Control;
using CalteRia.Controller;
using CalteRia.Input;
using CalteRia.Data;
using CalteRia.Context;
using Microsoft.Xna.Framework;
using CalteRia.Helper;
using CalteRia.Graphics;
using CalteRia.Audio;
using CalteRia.Player;
using CalteRia.Networking;

namespace CalteRia
{
	public class Popup : MenuBase
	{
		private const int BIG_POPUP_WIDTH = 264;

		/// <summary>
		/// Chooses which buttons close the popup: Ok takes Accept, OkBack takes Accept and Cancel,
		/// and ReconnectController is closed by Tick or by the X action.
		/// </summary>
		public enum PopupInputType
		{
			Ok,
			OkBack,
			ReconnectController
		}

		/// <summary>
		/// Members must stay in rising order, because Show compares priorities with the less-than
		/// operator.
		/// </summary>
		public enum PopupPriority
		{
			Regular,
			High,
			Urgent
		}

		public enum PopupType
		{
			Info,
			Warning
		}

		/// <summary>
		/// Immutable record of one queued popup; PreparePopup reads it each time the popup comes to
		/// the top of the queue.
		/// </summary>
		private class PopupMessage
		{
			public Popup.PopupPriority Priority { get; private set; }

			public Popup.PopupInputType InputType { get; private set; }

			public Popup.PopupType Type { get; private set; }

			public string Title { get; private set; }

			public string Message { get; private set; }

			public Popup.PopupChoiceCallback Callback { get; private set; }

			public MenuController Controller { get; private set; }

			public bool TickBaseContext { get; private set; }

			public bool CustomButtonPrompts { get; private set; }

			public List<LocID> Options { get; private set; }

			public bool CenteredText { get; private set; }

			public PopupMessage(Popup.PopupPriority priority, string title, string message, Popup.PopupType type, PopupInputType inputType, MenuController controller, Popup.PopupChoiceCallback callback, bool tickBaseContext, bool customButtonPrompts, List<LocID> options, bool centeredText)
			{
				Title = title;
				Priority = priority;
				Message = message;
				Callback = callback;
				Type = type;
				InputType = inputType;
				Controller = controller;
				TickBaseContext = tickBaseContext;
				CustomButtonPrompts = customButtonPrompts;
				Options = options;
				CenteredText = centeredText;
			}
		}

		public delegate void PopupChoiceCallback(MenuButtons button);

		/// <summary>
		/// Ordered from lowest to highest priority; the last element is the popup on screen.
		/// </summary>
		private List<Popup.PopupMessage> _popupQueue = new List<Popup.PopupMessage>();

		/// <summary>
		/// These offsets are measured once in Init from the layout file, relative to the warning
		/// window, and are reused for both window styles.
		/// </summary>
		private Vector2 _selectionOffsetFromBottomOfWindow = Vector2.Zero;

		private Vector2 _dialogOffsetFromWindow = Vector2.Zero;

		private Vector2 _titleOffsetFromWindow = Vector2.Zero;

		private Vector2 _dialogInitialBoxSize = Vector2.Zero;

		private DialogControl _dialog;

		private NinePatchControl _warningWindow;

		private NinePatchControl _infoWindow;

		private DialogControl _titleText;

		private SelectionMenuControl _selection;

		/// <summary>
		/// Local player whose controller is swapped in while rendering, so the kick prompt is drawn
		/// for a device that is still connected.
		/// </summary>
		private PlayerController _kickDisplayController;

		public FontID TextFont { get; set; } = new FontID();

		public override Color ClearColor
		{
			get
			{
				return Color.Transparent;
			}
		}

		public override bool IsPopupMenu
		{
			get
			{
				return true;
			}
		}

		public bool Visible
		{
			get
			{
				return this._popupQueue.Count > 0;
			}
		}

		public bool TickBaseContext
		{
			get
			{
				// The base context keeps ticking when nothing is shown, when the message asked for
				// it, or during a network session.
				return !this.Visible || this.CurrentPopup == null || this.CurrentPopup.TickBaseContext || NetworkManagerBase.Singleton.IsConnected;
			}
		}

		public bool DisconnectedControllerPopupActive
		{
			get
			{
				return this.CurrentPopup != null && this.CurrentPopup.InputType == PopupInputType.ReconnectController;
			}
		}

		public int SelectedChoice
		{
			get
			{
				// Reports 0 when there is no selection control, the same value as the first
				// choice.
				if (this._selection != null)
				{
					return this._selection.Selection;
				}
				return 0;
			}
		}

		private Popup.PopupMessage CurrentPopup
		{
			get
			{
				if (this._popupQueue.Count == 0)
				{
					return null;
				}
				// The queue keeps its highest priority at the end, so the last entry is the one
				// shown.
				return this._popupQueue[this._popupQueue.Count - 1];
			}
		}

		/// <summary>
		/// Loads the popup layout from this menu path with no active buttons until a message is
		/// prepared.
		/// </summary>
		public Popup() : base(MenuButtons.None, "Menu\\Project\\Popup")
		{
		}

		public override void Init()
		{
			base.Init();
			ButtonDisplay.SetupStyle(MenuHelper.GetButtonDisplayStyle());
			this._warningWindow = (NinePatchControl)this._menu.GetMenuObjectByName("Warning");
			this._infoWindow = (NinePatchControl)this._menu.GetMenuObjectByName("Info");
			this._dialog = (DialogControl)this._menu.GetMenuObjectByName("DialogControl");
			// With ClearOnDone turned off, the text stays after playback finishes, so the message
			// remains readable until the popup closes.
			this._dialog.Dlg.ClearOnDone = false;
			this._selection = (SelectionMenuControl)this._menu.GetMenuObjectByName("SelectionMenuControl");
			this._titleText = (DialogControl)this._menu.GetMenuObjectByName("TitleText");
			this._titleText.Dlg.ClearOnDone = false;
			// The box size is kept so that PreparePopup can reset the width before measuring each
			// new message.
			this._dialogInitialBoxSize = this._dialog.BoxSize;
			this._dialogOffsetFromWindow = this._dialog.Position2D - this._warningWindow.Position2D;
			this._titleOffsetFromWindow = this._titleText.Position2D - this._warningWindow.Position2D;
			// This is the distance from the window's bottom edge up to the selection control.
			this._selectionOffsetFromBottomOfWindow = this._warningWindow.Position2D + new Vector2(0f, (float)this._warningWindow.Size.Height) - this._selection.Position2D;
		}

		public void SetupButtonDisplayBackground(NinePatchControl background, Point backgroundPositionOffset, Point backgroundSizeOffset)
		{
			this.ButtonDisplay.Background = background;
			this.ButtonDisplay.BackgroundPositionOffset = backgroundPositionOffset;
			this.ButtonDisplay.BackgroundSizeOffset = backgroundSizeOffset;
			// Each setup call ends with a layout refresh so that position, size or text changes
			// take effect at once.
			this.ButtonDisplay.RefreshLayout();
		}

		public void SetupButtonDisplayText(Color textColor, Color outlineColor, TextCase textCase)
		{
			this.ButtonDisplay.TextColor = textColor;
			this.ButtonDisplay.TextOutlineColor = outlineColor;
			this.ButtonDisplay.TextCase = textCase;
			this.ButtonDisplay.RefreshLayout();
		}

		public void SetButtonDisplayText(MenuButtons button, LocID loc)
		{
			this.ButtonDisplay.SetLocID(button, loc);
		}

		public void SetButtonDisplayFont(FontID fontID)
		{
			this.ButtonDisplay.Font = fontID;
		}

		public void SetButtonDisplayOrigin(Vector2 origin)
		{
			this.ButtonDisplay.Origin = origin;
		}

		public void SetButtonDisplayIconAnimationPath(string path)
		{
			this.ButtonDisplay.Icons.AnimationSetPath = path;
			this.ButtonDisplay.Icons.Init();
		}

		public void SetButtonDisplayIcon(MenuButtons button, string icon)
		{
			this.ButtonDisplay.SetIcon(button, icon);
		}

		public void Show(Popup.PopupPriority priority, string text, Popup.PopupType type, Popup.PopupInputType inputType, MenuController controller, Popup.PopupChoiceCallback callback = null, bool tickBaseContext = false, bool customPrompt = false, List<LocID> options = null)
		{
			// This overload leaves the title empty and the text uncentered, and plays the warning
			// sound only for Warning popups.
			this.Show(priority, "", text, type, inputType, controller, callback, tickBaseContext, customPrompt, options, type == Popup.PopupType.Warning, false);
		}

		public void Show(Popup.PopupPriority priority, string title, string text, Popup.PopupType type, Popup.PopupInputType inputType, MenuController controller, Popup.PopupChoiceCallback callback, bool tickBaseContext = false, bool customPrompt = false, List<LocID> options = null, bool playWarningSound = false, bool centeredText = false)
		{
			Popup.PopupMessage item = new Popup.PopupMessage(priority, title, text, type, inputType, controller, callback, tickBaseContext, customPrompt, options, centeredText);
			// Scans from the top for the first message with lower priority and inserts just above
			// it. With [Regular A], a new Regular B goes to index 0, giving [B, A], so A stays on
			// screen and equal priorities are shown first come, first served. A High message added
			// to [C, B, A] goes to the end and shows at once.
			int insertIndex = 0;
			for (int i = this._popupQueue.Count - 1; i >= 0; i--)
			{
				if (this._popupQueue[i].Priority < priority)
				{
					insertIndex = i + 1;
					break;
				}
			}
			this._popupQueue.Insert(insertIndex, item);
			// Layout is redone only when the new message became the top of the queue; otherwise it
			// waits until the messages above it are dequeued.
			if (insertIndex == this._popupQueue.Count - 1)
			{
				this.PreparePopup();
			}
			if (playWarningSound)
			{
				AudioManagerBase.Singleton.PlaySound(MenuSettings.Singleton.MenuWarningSound, -1);
			}
		}

		private void PreparePopup()
		{
			if (this._popupQueue.Count <= 0)
			{
				return;
			}
			Popup.PopupMessage currentPopup = this.CurrentPopup;
			// The padding below the choices, and the vertical spacing between stacked choices.
			int bottomPadding = 16;
			int choiceSpacing = 24;
			// Resets the width before measuring, so a previous wide popup does not carry over.
			this._dialog.BoxSize = this._dialogInitialBoxSize;
			this._dialog.Dlg.Play(currentPopup.Message, null);
			// Jumping to the end of the block lays out the whole message, so LineCount and the
			// selection zone match the full text.
			this._dialog.Dlg.GoToEndOfBlock();
			this._dialog.Dlg.CenterTextHorizontal = currentPopup.CenteredText;
			this._titleText.Visible = !string.IsNullOrEmpty(currentPopup.Title);
			this._titleText.Dlg.Play(currentPopup.Title, null);
			this._titleText.Dlg.GoToEndOfBlock();
			// A message of five or more lines is widened to 264 and played again, so that its line
			// wrapping is recomputed at the new width.
			if (this._dialog.Dlg.LineCount >= 5)
			{
				this._dialog.BoxSize = SyrirenMath.WithX(this._dialog.BoxSize, 264f);
				this._dialog.Dlg.Play(currentPopup.Message, null);
				this._dialog.Dlg.GoToEndOfBlock();
			}
			int choicesHeight = 0;
			if (currentPopup.Options != null)
			{
				// When there are options, focus moves to the selection control so the player can
				// move between the choices.
				this._menu.Focus = this._selection;
				this._selection.Visible = true;
				this._selection.Items.Clear();
				TextSelectionItem.TextSelectionStyle defaultTextSelectionStyle = MenuHelper.GetDefaultTextSelectionStyle();
				this._selection.Case = defaultTextSelectionStyle.Case;
				foreach (LocID current in currentPopup.Options)
				{
					this._selection.Add(new TextSelectionItem(current, defaultTextSelectionStyle), -1);
				}
				// Two choices sit side by side. With a box 200 wide, quarterBoxWidth is 50, so the
				// items are 100 apart, starting 50 from the dialog's left edge.
				if (currentPopup.Options.Count == 2)
				{
					float quarterBoxWidth = this._dialogInitialBoxSize.X / 4f;
					this._selection.Offset = new Vector2(quarterBoxWidth * 2f, 0f);
					this._selection.Position = SyrirenMath.WithX(this._selection.Position, this._dialog.Dlg.Position.X + quarterBoxWidth);
				}
				else
				{
					// With one choice or three or more, the choices are stacked vertically,
					// centred on the screen, 24 apart.
					this._selection.Position = SyrirenMath.WithX(this._selection.Position, EngineSettings.Singleton.GameResolution.X * 0.5f);
					this._selection.Offset = new Vector2(0f, choiceSpacing);
				}
				// The choices height is the tallest of the control's zone and each child's zone,
				// so one row of choices is reserved in the window.
				choicesHeight = this._selection.GetSelectionZone().Height;
				foreach (GameObject2d child in this._selection.Children)
				{
					int height = child.GetSelectionZone().Height;
					if (height > choicesHeight)
					{
						choicesHeight = height;
					}
				}
			}
			else
			{
				this._selection.Visible = false;
				this._menu.Focus = null;
			}
			int width = (int)this._dialog.BoxSize.X;
			// Window height is the text zone, plus the text offset above and below, plus the
			// choices row, plus 16 padding, plus the title block when there is a title.
			int windowHeight = this._dialog.GetSelectionZone().Height + (int)this._dialog.TextOffset.Y * 2 + choicesHeight + bottomPadding;
			int titleHeight = 0;
			if (this._titleText.Visible)
			{
				int titleTextHeight = this._titleText.GetSelectionZone().Height;
				titleHeight = (int)this._titleOffsetFromWindow.Y + titleTextHeight;
				windowHeight += titleHeight;
			}
			NinePatchControl ninePatchControl = (currentPopup.Type == Popup.PopupType.Warning) ? this._warningWindow : this._infoWindow;
			this._warningWindow.Visible = (ninePatchControl == this._warningWindow);
			this._infoWindow.Visible = (ninePatchControl == this._infoWindow);
			// Centres the window on the game resolution and rounds to whole pixels; for example, a
			// width of 264 on a 640-wide screen gives X = 188.
			ninePatchControl.Position = new Microsoft.Xna.Framework.Vector3((float)Math.Round((double)((EngineSettings.Singleton.GameResolution.X - width) * 0.5f)), (float)Math.Round((double)((EngineSettings.Singleton.GameResolution.Y - windowHeight) * 0.5f)), 0f);
			ninePatchControl.Size = new Microsoft.Xna.Framework.Rectangle(ninePatchControl.Size.X, ninePatchControl.Size.Y, width, windowHeight);
			this._titleText.Position = SyrirenMath.WithY(this._titleText.Position, this._titleOffsetFromWindow.Y + (float)ninePatchControl.Position.Y);
			this._dialog.Position = new Microsoft.Xna.Framework.Vector3(ninePatchControl.Position.X + this._dialogOffsetFromWindow.X, ninePatchControl.Position.Y + this._dialogOffsetFromWindow.Y + titleHeight, 0f);
			// The dialog box fills the window below the title, so the choices placed later sit
			// inside it.
			this._dialog.BoxSize = new Vector2(width, windowHeight - titleHeight);
			if (this._selection.Visible)
			{
				int choicesLift = 0;
				if (currentPopup.Options.Count > 2)
				{
					// Stacked choices grow downward from the selection's position, so the control
					// is raised by the spacing times one less than the item count. With three
					// choices at 24 apart, it moves up 48.
					choicesLift += (int)this._selection.Offset.Y * (this._selection.Items.Count - 1);
				}
				this._selection.Position = SyrirenMath.WithY(this._selection.Position, ninePatchControl.Position.Y + ninePatchControl.Size.Height - bottomPadding - choicesLift);
				this._selection.RefreshPositioning();
				this._selection.ResetSelection();
			}
			Renderer.Singleton.ButtonRender.CurrentController = currentPopup.Controller;
			this._menu.Controller = currentPopup.Controller;
			this.Controller = currentPopup.Controller;
			// Buttons are rebuilt from scratch for each message, so prompts from the previous
			// popup never leak through.
			this.ActiveButtons = MenuButtons.None;
			this._kickDisplayController = null;
			if (currentPopup.InputType == Popup.PopupInputType.ReconnectController && this.CanKick())
			{
				// This loop does not stop early, so the kick prompt follows the last local player
				// whose controller is still connected.
				foreach (PlayerInfo playerInfo in PlayerManager.Singleton.Players)
				{
					if (playerInfo != null && playerInfo.IsLocalPlayer)
					{
						MainController controller = playerInfo.Controller;
						if (controller != null)
						{
							PlayerController playerController = controller as PlayerController;
							if (playerController != null && !InputManagerBase.Singleton.IsDisconnected(controller.GetControllerType(), controller.InputHandle))
							{
								this._kickDisplayController = playerController;
							}
						}
					}
				}
				this.ActiveButtons |= MenuButtons.MenuActionX;
				if (!currentPopup.CustomButtonPrompts)
				{
					this.ButtonDisplay.SetLocID(MenuButtons.MenuActionX, new LocID("mnuNetworkKick"));
				}
			}
			if (currentPopup.InputType == Popup.PopupInputType.Ok || currentPopup.InputType == Popup.PopupInputType.OkBack)
			{
				this.ActiveButtons |= MenuButtons.Accept;
				if (!currentPopup.CustomButtonPrompts)
				{
					this.ButtonDisplay.SetLocID(MenuButtons.Accept, new LocID("mnuConfirm"));
				}
			}
			if (currentPopup.InputType == Popup.PopupInputType.OkBack)
			{
				this.ActiveButtons |= MenuButtons.Cancel;
				if (!currentPopup.CustomButtonPrompts)
				{
					this.ButtonDisplay.SetLocID(MenuButtons.Cancel, new LocID("mnuBack"));
				}
			}
			if (currentPopup.InputType == Popup.PopupInputType.ReconnectController && currentPopup.Controller != null)
			{
				// Pauses the context for the controller that lost its connection while the
				// reconnect popup is up.
				ContextManager.PauseCurrentContext(currentPopup.Controller);
			}
			this.ButtonDisplay.RefreshLayout();
		}

		public override void Tick(float deltaTime)
		{
			if (!this.Visible)
			{
				return;
			}
			base.Tick(deltaTime);
			// Reconnect popups close on their own, and only while the game window is active and a
			// controller is assigned.
			if (this.CurrentPopup != null && this.CurrentPopup.InputType == Popup.PopupInputType.ReconnectController && InputManagerBase.Singleton.GameActive && this._menu.Controller != null)
			{
				bool closePopup = false;
				if (!this._menu.Controller.Disconnected())
				{
					closePopup = true;
				}
				else
				{
					// A controller that no local player owns any more has nothing to reconnect, so
					// the popup closes.
					bool ownedByLocalPlayer = false;
					foreach (PlayerInfo playerInfo in PlayerManager.Singleton.Players)
					{
						if (playerInfo != null && playerInfo.IsLocalPlayer && playerInfo.Controller == this._menu.Controller)
						{
							ownedByLocalPlayer = true;
							break;
						}
					}
					if (!ownedByLocalPlayer)
					{
						closePopup = true;
					}
					ulong handle = 0UL;
					// Any device pressing A takes over the missing controller's input; the accept
					// action is reset so the same press does not also confirm something else.
					SyrirenInputType syrirenInputType = InputManagerBase.Singleton.SomeonePressedA(false, true, out handle);
					if (syrirenInputType != SyrirenInputType.None)
					{
						this._menu.Controller.SetInputType(syrirenInputType, handle);
						this._menu.Controller.MenuAccept.Action.Reset();
						closePopup = true;
					}
				}
				// The current message is captured before its callback runs, so DequeueMessage
				// removes that exact message even if the callback queues new popups.
				Popup.PopupMessage currentPopup = this.CurrentPopup;
				// A kick takes precedence over closing, and the callback gets MenuActionX instead
				// of Accept.
				if (this.HandleKick())
				{
					if (this.CurrentPopup.Callback != null)
					{
						this.CurrentPopup.Callback(MenuButtons.MenuActionX);
					}
					this.DequeueMessage(currentPopup);
					return;
				}
				if (closePopup)
				{
					if (this.CurrentPopup.Callback != null)
					{
						this.CurrentPopup.Callback(MenuButtons.Accept);
					}
					this.DequeueMessage(currentPopup);
				}
			}
		}

		public bool CanKick()
		{
			// Kicking needs at least two local players and a host whose controller is still
			// connected.
			if (PlayerManager.Singleton.GetLocalPlayerCount() <= 1u)
			{
				return false;
			}
			PlayerInfo localHostPlayer = PlayerManager.Singleton.LocalHostPlayer;
			return !(localHostPlayer == null || localHostPlayer.Controller == null || localHostPlayer.Controller.Disconnected());
		}

		private bool HandleKick()
		{
			if (!this.CanKick())
			{
				return false;
			}
			List<PlayerInfo> players = PlayerManager.Singleton.Players;
			PlayerInfo playerInfo = null;
			// The first local player who has just pressed X is the one who triggers the kick.
			for (int i = 0; i < players.Count; i++)
			{
				PlayerInfo playerInfo2 = players[i];
				if (playerInfo2 != null && playerInfo2.IsLocalPlayer && playerInfo2.Controller != null && playerInfo2.Controller.MenuActionX.IsJustTriggered(playerInfo2.Controller.GetControllerType()))
				{
					playerInfo = playerInfo2;
					break;
				}
			}
			if (playerInfo != null && playerInfo.Controller != null)
			{
				PlayerInfo localHostPlayer = PlayerManager.Singleton.LocalHostPlayer;
				// Walks backwards so that, if RemovePlayer shrinks this same list, no entry is
				// skipped; the local host is never removed, even when disconnected.
				for (int j = players.Count - 1; j >= 0; j--)
				{
					PlayerInfo playerInfo3 = players[j];
					if (playerInfo3 != null && playerInfo3.IsLocalPlayer)
					{
						MainController controller = playerInfo3.Controller;
						if (controller == null || InputManagerBase.Singleton.IsDisconnected(controller.GetControllerType(), controller.InputHandle))
						{
							if (playerInfo3 != localHostPlayer)
							{
								PlayerManager.Singleton.RemovePlayer(playerInfo3.PlayerID);
							}
						}
					}
				}
				// The menu control passes to the player who kicked, and their X press is reset so
				// it is not handled twice.
				this._menu.Controller = playerInfo.Controller;
				this._menu.Controller.MenuActionX.Action.Reset();
				return true;
			}
			return false;
		}

		/// <summary>
		/// Drops the given popup wherever its callback left it in the queue and lays out the
		/// visible one; with an empty queue PreparePopup returns at once.
		/// </summary>
		private void DequeueMessage(Popup.PopupMessage message)
		{
			this._popupQueue.Remove(message);
			this.PreparePopup();
		}

		public override bool Accept(bool mouseClick)
		{
			Popup.PopupMessage currentPopup = this.CurrentPopup;
			if (currentPopup != null)
			{
				PopupInputType inputType = currentPopup.InputType;
				if (inputType == Popup.PopupInputType.Ok || inputType == Popup.PopupInputType.OkBack)
				{
					// With exactly two visible choices, the first maps to Cancel and the second to
					// Accept. Every other case reports Accept.
					if (this._selection.Visible && this._selection.Items.Count == 2)
					{
						if (currentPopup.Callback != null)
						{
							MenuButtons obj = (this._selection.Selection == 0) ? MenuButtons.Cancel : MenuButtons.Accept;
							currentPopup.Callback(obj);
						}
					}
					else if (currentPopup.Callback != null)
					{
						currentPopup.Callback(MenuButtons.Accept);
					}
					this.DequeueMessage(currentPopup);
					MenuController controller = this._menu.Controller;
					if (controller != null)
					{
						// Resets the accept action after dequeuing, so the press that closed this
						// popup is not read again by the next popup or the underlying menu.
						controller.MenuAccept.Action.Reset();
					}
					return true;
				}
			}
			// Reconnect popups ignore Accept here and fall through to the base menu.
			return base.Accept(mouseClick);
		}

		public override bool Cancel()
		{
			Popup.PopupMessage currentPopup = this.CurrentPopup;
			if (currentPopup != null && currentPopup.InputType == Popup.PopupInputType.OkBack)
			{
				AudioManagerBase.Singleton.PlaySound(this.CancelSound, -1);
				if (this._selection.Visible)
				{
					if (currentPopup.Callback != null)
					{
						// Backing out of a popup with choices reports Back, which keeps it
						// separate from choosing the first option, since that reports Cancel.
						currentPopup.Callback(MenuButtons.Back);
					}
				}
				else if (currentPopup.Callback != null)
				{
					currentPopup.Callback(MenuButtons.Cancel);
				}
				this.DequeueMessage(currentPopup);
				MenuController controller = this._menu.Controller;
				if (controller != null)
				{
					controller.MenuCancel.Action.Reset();
				}
				return true;
			}
			return base.Cancel();
		}

		public override void MenuActionX()
		{
			Popup.PopupMessage currentPopup = this.CurrentPopup;
			if (currentPopup != null && currentPopup.InputType == Popup.PopupInputType.ReconnectController)
			{
				AudioManagerBase.Singleton.PlaySound(this.ConfirmSound, -1);
				if (currentPopup.Callback != null)
				{
					currentPopup.Callback(MenuButtons.MenuActionX);
				}
				this.DequeueMessage(currentPopup);
				MenuController controller = this._menu.Controller;
				if (controller != null)
				{
					controller.MenuActionX.Action.Reset();
				}
			}
			// The base handler runs for every popup type, including after a reconnect popup has
			// been dequeued.
			base.MenuActionX();
		}

		public override void Render()
		{
			if (this.Visible)
			{
				MenuController controller = this.Controller;
				if (this._kickDisplayController != null)
				{
					// Swaps in the kick controller only for drawing and puts the menu controller
					// back afterwards, so input handling is not affected.
					this.Controller = this._kickDisplayController;
				}
				base.Render();
				this.Controller = controller;
			}
		}
	}
}
