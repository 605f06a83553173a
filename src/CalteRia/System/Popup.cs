/*
 * Keeps a queue of modal messages ordered by priority and shows the last entry, which has the
 * highest priority, in a window sized to fit its text. Show inserts an entry and calls
 * PreparePopup only when that entry becomes the shown one. Accept, Cancel, MenuActionX and, for
 * reconnect popups, Tick each invoke the shown entry's callback and then call DequeueMessage,
 * which removes the entry and lays out the next one. While a reconnect popup is open and more than
 * one local player is present, a player can press X to remove disconnected non-host players and
 * take over the menu. Render shows that player's prompts.
 */
using Microsoft.Xna.Framework;
using CalteRia.Audio;
using CalteRia.Context;
using CalteRia.Controller;
using CalteRia.Data;
using CalteRia.Graphics;
using CalteRia.Graphics.Font;
using CalteRia.Menu;
using CalteRia.Menu.Control;
using CalteRia.System.Localisation;
using CalteRia.System.Networking;
using Syriren.System.Input;
using System;
using System.Collections.Generic;

namespace CalteRia.System
{
    /// <summary>
    /// Primarily used for when a player controller disconnects.
    /// </summary>
    public class Popup : MenuBase
    {
        /// <summary>
        /// Show compares these values with &lt;, so their order matters. A new popup goes ahead of
        /// every entry with a lower value and waits behind entries with an equal or higher value.
        /// </summary>
        public enum PopupPriority
        {
            Regular,
            High,
            Urgent
        }

        /// <summary>
        /// Selects the buttons that PreparePopup enables. Ok enables Accept. OkBack adds Cancel.
        /// ReconnectController enables only X, and only when CanKick allows it, and Tick can also
        /// close it.
        /// </summary>
        public enum PopupType
        {
            Ok,
            OkBack,
            ReconnectController
        }

        public FontID TextFont { get; set; } = new FontID();

        public delegate void PopupChoiceCallback(MenuButtons button);

        /// <summary>
        /// One queued request, with every value fixed when the entry is built in Show.
        /// </summary>
        private class PopupMessage
        {
            public PopupPriority Priority { get; private set; }
            public PopupType Type { get; private set; }
            public string Title { get; private set; }
            public string Message { get; private set; }
            public PopupChoiceCallback Callback { get; private set; }
            public MenuController Controller { get; private set; }
            public bool TickBaseContext { get; private set; }
            public bool CustomButtonPrompts { get; private set; }


            public PopupMessage(PopupPriority priority, string title, string message, PopupType type, MenuController controller, PopupChoiceCallback callback, bool tickBaseContext, bool customButtonPrompts)
            {
                Title = title;
                Priority = priority;
                Message = message;
                Callback = callback;
                Type = type;
                Controller = controller;
                TickBaseContext = tickBaseContext;
                CustomButtonPrompts = customButtonPrompts;
            }
        }

        /// <summary>
        /// Sorted by ascending priority, and the last element is the one on screen. An entry stays
        /// in the list until DequeueMessage removes it.
        /// </summary>
        private List<PopupMessage> _popupQueue = new List<PopupMessage>();

        private CalteRia.Menu.Control.DialogControl _dialog;
        private CalteRia.Menu.Control.NinePatchControl _popupWindow;
        private MenuObject _titleGroup;
        private CalteRia.Menu.Control.MenuTextControl _titleText;

        /// <summary>
        /// Measured once in Init from the loaded layout. PreparePopup uses these offsets to move
        /// the title and the dialog along with the window after recentring it.
        /// </summary>
        private Vector2 _dialogOffsetFromWindow = Vector2.Zero;
        private Vector2 _titleOffsetFromWindow = Vector2.Zero;

        /// <summary>
        /// Restored at the start of each layout so that a widened box from an earlier popup does
        /// not carry over to the next one.
        /// </summary>
        private Vector2 _dialogInitialBoxSize = Vector2.Zero;

        /// <summary>
        /// Set by PreparePopup for a reconnect popup when kicking is possible. Render swaps it in
        /// as the controller while drawing.
        /// </summary>
        PlayerController _kickDisplayController;

        /// <summary>
        /// Width given to the dialog box once the message wraps to five or more lines at the
        /// initial width.
        /// </summary>
        const int BIG_POPUP_WIDTH = 264;

        public Popup() : base(MenuButtons.None, "Menu\\Project\\Popup")
        {

        }

        override public Color ClearColor
        {
            get
            {
                return Color.Transparent;
            }
        }

        override public bool IsPopupMenu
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
                // Tick and Render do nothing while the queue is empty.
                return _popupQueue.Count > 0;
            }
        }

        /// <summary>
        /// The base context should only tick while this is active if we're online and the popup's tickBaseContext is enabled or if the popup 
        /// is hidden, and the base context appears normally. Hiding the base context while online could cause unwanted desynchronization.
        /// </summary>
        public bool TickBaseContext
        {
            get
            {
                // True when no popup is shown, when the shown popup asked for ticking, or when the
                // network manager reports a connection. Any of these conditions is enough on its
                // own.
                return !Visible || CurrentPopup == null || CurrentPopup.TickBaseContext || NetworkManagerBase.Singleton.IsConnected;
            }
        }

        /// <summary>
        /// Is the game currently handling a popup for controller reconnection?
        /// We use this to pause reconnection attempts while open and immediately show the popup if the current active context doesn't enable it.
        /// </summary>
        public bool DisconnectedControllerPopupActive
        {
            get
            {
                return CurrentPopup != null && CurrentPopup.Type == PopupType.ReconnectController;
            }
        }

        private PopupMessage CurrentPopup
        {
            get
            {
                if (_popupQueue.Count == 0)
                    return null;
                // The last element is the shown popup, because Show puts higher priorities later
                // in the list.
                return _popupQueue[_popupQueue.Count-1];
            }
        }

        public override void Init()
        {
            base.Init();

            _popupWindow = (NinePatchControl)_menu.GetMenuObjectByName("Popup");
            _dialog = (DialogControl)_menu.GetMenuObjectByName("DialogControl");
            _dialog.Dlg.ClearOnDone = false;

            _titleGroup = (MenuObject)_menu.GetMenuObjectByName("TitleSection");
            _titleText = (MenuTextControl)_menu.GetMenuObjectByName("TitleText");

            // The box size and offsets are captured after the layout is loaded, so they reflect
            // the authored positions before any popup moves them.
            _dialogInitialBoxSize = _dialog.BoxSize;

            _dialogOffsetFromWindow = _dialog.Position2D - _popupWindow.Position2D;
            _titleOffsetFromWindow = _titleGroup.Position2D - _popupWindow.Position2D;
        }

        /// <summary>
        /// Configures the background of the button selected control. Should be called after init.
        /// </summary>
        public void SetupButtonDisplayBackground(NinePatchControl background, Point backgroundPositionOffset, Point backgroundSizeOffset)
        {
            ButtonDisplay.Background = background;
            ButtonDisplay.BackgroundPositionOffset = backgroundPositionOffset;
            ButtonDisplay.BackgroundSizeOffset = backgroundSizeOffset;

            ButtonDisplay.RefreshLayout();
        }

        /// <summary>
        /// Configures the appearance of the button selected control text. Should be called after init.
        /// </summary>
        public void SetupButtonDisplayText(Color textColor, Color outlineColor, TextCase textCase)
        {
            ButtonDisplay.TextColor = textColor;
            ButtonDisplay.TextOutlineColor = outlineColor;
            ButtonDisplay.TextCase = textCase;

            ButtonDisplay.RefreshLayout();
        }

        /// <summary>
        /// Modifies the text assigned to a specific button.
        /// </summary>
        public void SetButtonDisplayText(MenuButtons button, LocID loc)
        {
            ButtonDisplay.SetLocID(button, loc);
        }

        /// <summary>
        /// Modifies the font
        /// </summary>
        public void SetButtonDisplayFont(FontID fontID)
        {
            ButtonDisplay.Font = fontID;
        }

        /// <summary>
        /// Modifies the origin of the button text
        /// </summary>
        public void SetButtonDisplayOrigin(Vector2 origin)
        {
            ButtonDisplay.Origin = origin;
        }

        /// <summary>
        /// Modifies the button icon animation path
        /// </summary>
        public void SetButtonDisplayIconAnimationPath(string path)
        {
            ButtonDisplay.Icons.AnimationSetPath = path;
            // Init runs again after the path changes so that the icons reload from the new
            // animation path.
            ButtonDisplay.Icons.Init();
        }

        /// <summary>
        /// Changes the icon setting of a specific button.
        /// Animation setting will reset after changing depending on selected input type.
        /// </summary>
        public void SetButtonDisplayIcon(MenuButtons button, string icon)
        {
            ButtonDisplay.SetIcon(button, icon);
        }

        public void Show(PopupPriority priority, string text, PopupType popupType, MenuController controller, PopupChoiceCallback callback, bool tickBaseContext = false, bool customPrompt = false)
        {
            // An empty title makes PreparePopup hide the title section.
            Show(priority, "", text, popupType, controller, callback, tickBaseContext, customPrompt);
        }

        public void Show(PopupPriority priority, string title, string text, PopupType popupType, MenuController controller, PopupChoiceCallback callback, bool tickBaseContext = false, bool customPrompt = false)
        {
            // Show a popup dialogue.
            var newPopup = new PopupMessage(priority, title, text, popupType, controller, callback, tickBaseContext, customPrompt);

            // insertIndex ends one past the highest-index entry with a lower priority, or 0 if
            // there is none. An Urgent popup added to [Regular] gets index 1 and goes to the end.
            // A Regular popup added to [High] gets index 0 and waits behind it, and so does an
            // equal priority.
            int insertIndex = 0;
            for (int i = _popupQueue.Count-1; i >= 0; --i)
            {
                if (_popupQueue[i].Priority < priority)
                {
                    insertIndex = i + 1;
                    break;
                }
            }

            _popupQueue.Insert(insertIndex, newPopup);

            // Layout runs only when the new entry landed at the end and became the shown popup.
            // Otherwise the current popup stays on screen and the new one waits.
            if (insertIndex == _popupQueue.Count - 1)
                PreparePopup();
        }

        private void PreparePopup()
        {
            if (_popupQueue.Count > 0)
            {
                var currentPopup = CurrentPopup;

                // The message is played and jumped to its end so that LineCount reflects the
                // wrapped text at this width before the size is chosen.
                _dialog.BoxSize = _dialogInitialBoxSize;
                _dialog.Dlg.Play(currentPopup.Message, null);
                _dialog.Dlg.GoToEndOfBlock();

                _titleGroup.Visible = !String.IsNullOrEmpty(currentPopup.Title);
                _titleText.OverrideString = currentPopup.Title;

                // Use larger window width when needed.
                if (_dialog.Dlg.LineCount >= 5)
                {
                    // The message is played again at the wider size so that LineCount counts the
                    // lines re-wrapped to 264.
                    _dialog.BoxSize = SyrirenMath.WithX(_dialog.BoxSize, BIG_POPUP_WIDTH);
                    _dialog.Dlg.Play(currentPopup.Message, null);
                    _dialog.Dlg.GoToEndOfBlock();
                }

                int width = (int)_dialog.BoxSize.X;
                // The height is the number of lines times the line spacing plus the text padding
                // at the top and bottom. For example, 3 lines at 12 with a padding of 4 gives 36 +
                // 8 = 44.
                int height = _dialog.Dlg.LineCount * (int)_dialog.LineOffset.Y + (int)_dialog.TextOffset.Y * 2;
                int titleHeight = 0;

                if (_titleGroup.Visible)
                {
                    var titleSize = _titleGroup.GetSelectionZone();
                    int titleRequiredHeight = titleSize.Height;
                    // This is the distance from the window top to the top of the title zone plus
                    // the title's own height. It is measured against the window position from
                    // before the recentring below.
                    titleHeight = (int)(titleSize.Y - _popupWindow.Position.Y) + titleRequiredHeight;

                    height += titleHeight;

                }

                // The window is centred on the game resolution and rounded to whole pixels. For
                // example, a resolution width of 480 and a window width of 200 give X = 140.
                _popupWindow.Position = new Vector3((float)Math.Round((EngineSettings.Singleton.GameResolution.X - width) * 0.5f), (float)Math.Round((EngineSettings.Singleton.GameResolution.Y - height) * 0.5f), 0);

                _popupWindow.Size = new Rectangle(_popupWindow.Size.X, _popupWindow.Size.Y, width, height);

                _titleGroup.Position = SyrirenMath.WithY(_titleGroup.Position, _titleOffsetFromWindow.Y + _popupWindow.Position.Y);

                // The dialog keeps its authored offset from the window and is pushed down by the
                // title height. Its box then fills the rest of the window height.
                _dialog.Position = new Vector3(_popupWindow.Position.X + _dialogOffsetFromWindow.X, _popupWindow.Position.Y + _dialogOffsetFromWindow.Y + titleHeight, 0);
                _dialog.BoxSize = new Vector2(width, height - titleHeight);

                // The renderer, the inner menu and this menu all take the popup's controller, so
                // prompts and input follow the player the popup is for. A null controller is
                // passed through as it is.
                Renderer.Singleton.ButtonRender.CurrentController = currentPopup.Controller;

                _menu.Controller = currentPopup.Controller;
                Controller = currentPopup.Controller;
                // The buttons are cleared before the type checks below add them back, so buttons
                // from the previous popup never stay enabled.
                ActiveButtons = MenuButtons.None;

                _kickDisplayController = null;

                if (currentPopup.Type == PopupType.ReconnectController)
                {
                    if (CanKick())
                    {
                        // The loop does not break, so the last local player with a connected
                        // PlayerController is the one chosen.
                        foreach (PlayerInfo p in PlayerManager.Singleton.Players)
                        {
                            if (p != null)
                            {
                                if (p.IsLocalPlayer)
                                {
                                    var controller = p.Controller;
                                    if (controller != null)
                                    {
                                        if (controller is PlayerController && !InputManagerBase.Singleton.IsDisconnected(controller.GetControllerType(), controller.InputHandle))
                                        {
                                            _kickDisplayController = (PlayerController)controller;
                                        }
                                    }
                                }
                            }
                        }

                        // X becomes active only when CanKick holds. Without it, a reconnect popup
                        // has no active buttons and closes only through Tick.
                        ActiveButtons |= MenuButtons.MenuActionX;

                        if (!currentPopup.CustomButtonPrompts)
                        {
                            ButtonDisplay.SetLocID(MenuButtons.MenuActionX, new LocID("mnuNetworkKick"));
                        }
                    }
                }

                if (currentPopup.Type == PopupType.Ok || currentPopup.Type == PopupType.OkBack)
                {
                    ActiveButtons |= MenuButtons.Accept;

                    if (!currentPopup.CustomButtonPrompts)
                    {
                        ButtonDisplay.SetLocID(MenuButtons.Accept, new LocID("mnuConfirm"));
                    }
                }

                if (currentPopup.Type == PopupType.OkBack)
                {
                    ActiveButtons |= MenuButtons.Cancel;

                    if (!currentPopup.CustomButtonPrompts)
                    {
                        ButtonDisplay.SetLocID(MenuButtons.Cancel, new LocID("mnuBack"));
                    }
                }

                if (currentPopup.Type == PopupType.ReconnectController)
                {
                    if (currentPopup.Controller != null)
                    {
                        // The current context is paused for the popup's controller only when a
                        // controller was given.
                        ContextManager.PauseCurrentContext(currentPopup.Controller);
                    }
                }

                // The layout is refreshed once, after all labels and active buttons for this popup
                // are set.
                ButtonDisplay.RefreshLayout();
            }
        }

        override public void Tick(float deltaTime)
        {
            if (Visible)
            {
                base.Tick(deltaTime);

                // Automatic closing applies only to reconnect popups, only while the game is
                // active, and only when the menu has a controller to check.
                if (CurrentPopup != null && (CurrentPopup.Type == PopupType.ReconnectController) && InputManagerBase.Singleton.GameActive && _menu.Controller != null)
                {
                    bool closePopup = false;

                    // Check if the player reconnects their controller.
                    if (!_menu.Controller.Disconnected())
                    {
                        // The menu's controller has reconnected, so the popup can close.
                        closePopup = true;
                    }
                    else
                    {
                        // try to choose any valid controller
                        bool foundPlayerController = false;

                        foreach (PlayerInfo p in PlayerManager.Singleton.Players)
                        {
                            if (p != null)
                            {
                                if (p.IsLocalPlayer)
                                {
                                    if (p.Controller == _menu.Controller)
                                    {
                                        foundPlayerController = true;
                                        break;
                                    }
                                }
                            }
                        }

                        // The controller no longer belongs to any local player, so there is no one
                        // left to wait for.
                        if (!foundPlayerController)
                        {
                            closePopup = true;
                        }

                        ulong handle;
                        SyrirenInputType pit = InputManagerBase.Singleton.SomeonePressedA(false, true, out handle);

                        if (pit != SyrirenInputType.None)
                        {
                            // The input that pressed A is bound to the menu controller. The Accept
                            // action is then reset so the same press is not handled again as
                            // Accept.
                            _menu.Controller.SetInputType(pit, handle);
                            _menu.Controller.MenuAccept.Action.Reset();
                            closePopup = true;
                        }
                    }

                    // The shown entry is captured before callbacks run, so DequeueMessage removes
                    // that entry even if a callback queues new popups.
                    var shownPopup = CurrentPopup;
                    // A kick takes precedence over closing. Its callback receives MenuActionX,
                    // while an ordinary close reports Accept.
                    if (HandleKick())
                    {
                        CurrentPopup.Callback?.Invoke(MenuButtons.MenuActionX);
                        DequeueMessage(shownPopup);

                    }
                    else if (closePopup)
                    {
                        CurrentPopup.Callback?.Invoke(MenuButtons.Accept);
                        DequeueMessage(shownPopup);
                    }
                }
            }
        }

        public bool CanKick()
        {
            // We can't kick if there's only one player.
            if (PlayerManager.Singleton.GetLocalPlayerCount() <= 1)
                return false;

            // Kicking needs at least two local players and a host whose controller is present and
            // connected.
            PlayerInfo host = PlayerManager.Singleton.LocalHostPlayer;

            // If there's no host or host has disconnected, don't try to kick.
            return !(host == null || host.Controller == null || host.Controller.Disconnected());
        }

        /// <summary>
        /// Returns true only when some local player pressed X this frame. The first such player, in
        /// list order, becomes the one who takes over.
        /// </summary>
        private bool HandleKick()
        {
            if (!CanKick())
                return false;

            var players = PlayerManager.Singleton.Players;

            PlayerInfo newController = null;

            for (int i = 0; i < players.Count; ++i)
            {
                PlayerInfo pi = players[i];

                if (pi != null && pi.IsLocalPlayer && pi.Controller != null && pi.Controller.MenuActionX.IsJustTriggered(pi.Controller.GetControllerType()))
                {
                    newController = pi;
                    break;
                }
            }

            if (newController != null && newController.Controller != null)
            {
                PlayerInfo host = PlayerManager.Singleton.LocalHostPlayer;

                // Every local player except the host whose controller is null or disconnected is
                // removed. The list is walked from the end.
                for (int i = players.Count - 1; i >= 0; --i)
                {
                    PlayerInfo pi = players[i];

                    if (pi != null && pi.IsLocalPlayer)
                    {
                        var controller = pi.Controller;
                       
                        // If there's no controller present.
                        if (controller == null || InputManagerBase.Singleton.IsDisconnected(controller.GetControllerType(), controller.InputHandle))
                        {
                            // Don't kick the host or any non-local players.
                            if (pi != host)
                                PlayerManager.Singleton.RemovePlayer(pi.PlayerID);
                        }
                    }
                }

                // take override of menu
                _menu.Controller = newController.Controller;
                // The menu switches to the pressing player's controller, and that controller's X
                // action is reset so the same press is not reused.
                _menu.Controller.MenuActionX.Action.Reset();

                return true;
            }

            return false;
        }
        /// <summary>
        /// Removes the given popup wherever its callback left it in the queue and lays out the
        /// shown one. On an empty queue PreparePopup does nothing and Visible turns false.
        /// </summary>
        private void DequeueMessage(PopupMessage message)
        {
            _popupQueue.Remove(message);

            PreparePopup();
        }

        override public bool Accept(bool mouseClick)
        {
            // Only Ok and OkBack popups are consumed here, and they return true without calling
            // the base Accept. Every other case falls through to the base Accept.
            var currentPopup = CurrentPopup;
            if (currentPopup != null)
            {
                PopupType type = currentPopup.Type;

                if (type == PopupType.Ok || type == PopupType.OkBack)
                {
                    AudioManager.Singleton.PlaySound(ConfirmSound, -1);
                    currentPopup.Callback?.Invoke(MenuButtons.Accept);
                    DequeueMessage(currentPopup);
                    _menu.Controller?.MenuAccept.Action.Reset();
                    return true;
                }
            }

            return base.Accept(mouseClick);
        }

        override public bool Cancel()
        {
            var currentPopup = CurrentPopup;
            if (currentPopup != null)
            {
                PopupType type = currentPopup.Type;

                // Only OkBack reacts to Cancel. The base Cancel runs afterwards in every case.
                if (type == PopupType.OkBack)
                {
                    AudioManager.Singleton.PlaySound(CancelSound, -1);
                    currentPopup.Callback?.Invoke(MenuButtons.Cancel);
                    DequeueMessage(currentPopup);
                    _menu.Controller?.MenuCancel.Action.Reset();
                }
            }

            return base.Cancel();
        }

        override public void MenuActionX()
        {
            var currentPopup = CurrentPopup;
            if (currentPopup != null)
            {
                PopupType type = currentPopup.Type;

                // Only reconnect popups react here. The base MenuActionX still runs afterwards in
                // every case.
                if (type == PopupType.ReconnectController)
                {
                    AudioManager.Singleton.PlaySound(ConfirmSound, -1);
                    currentPopup.Callback?.Invoke(MenuButtons.MenuActionX);
                    DequeueMessage(currentPopup);
                    _menu.Controller?.MenuActionX.Action.Reset();
                }
            }

            base.MenuActionX();
        }

        override public void Render()
        {
            if (Visible)
            {
                var prevController = Controller;

                // If there is a controller being used in the kick process, we need to
                // temporarily override the menu object's controller when rendering.
                if (_kickDisplayController != null)
                {
                    Controller = _kickDisplayController;
                }

                base.Render();

                // The controller is restored after drawing so that input handling keeps the
                // popup's own controller.
                Controller = prevController;
            }
        }

    }
}
