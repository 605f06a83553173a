/*
 * Overlay menu that tells the player a required DLC is missing and follows its Steam download,
 * using a three-state machine: Idle (hidden and not rendered), MissingDLC (popup offering the
 * store page) and Installing (progress dialog). Callers register DLCs with Add and test access
 * with IsUnlocked or GetFirstMissingDLCFromFlag, where bit n of the flag stands for DLC id n.
 * ShowMissingRequirement opens the popup, and Tick advances the machine. Leaving either active
 * state calls RefreshDLCState, so IsUnlocked reflects any purchase or install made while the popup
 * was up.
 */
using CalteRia.Player;
using Microsoft.Xna.Framework;
using CalteRia.Controller;
using CalteRia.Data;
using CalteRia.Menu;
using CalteRia.Menu.Control;
using CalteRia.Localisation;
using CalteRia.Helper;
using Steamworks;
using System;
using System.Collections.Generic;

namespace CalteRia.DLC
{
    public class DLCManager : MenuBase
    {
        protected enum States
        {
            Idle,
            MissingDLC,
            Installing
        }

        /// <summary>
        /// List position doubles as DLC id: IsUnlocked and the state methods index this list
        /// directly, so the Nth call to Add defines id N-1.
        /// </summary>
        protected List<DLCInfo> DLCs { get; set; } = new List<DLCInfo>();
        /// <summary>
        /// Index into DLCs for the DLC the popup is about; set only by ShowMissingRequirement.
        /// </summary>
        protected int _missingDLCId;
        /// <summary>
        /// Set by ShowMissingRequirement and cleared at the end of every Tick, so an Accept
        /// arriving in the same frame that opened the popup falls through to base.Accept instead of
        /// opening the store.
        /// </summary>
        protected bool _justShowedMissingPopup = false;

        protected ColoredBoxControl _coloredBoxControl;
        /// <summary>
        /// Seconds spent in MissingDLC, driving the overlay fade-in.
        /// </summary>
        protected float _fadeTimer = 0.0f;
        protected MenuTextControl _confirmLabel;
        protected MenuTextControl _cancelLabel;
        protected AnimatedObjectControl _cancelIcon;

        private NinePatchControl _installDLCPopup;
        private DialogControl _installingDLCDlg;
        private DialogControl _installDLCDlg;
        private GroupControl _missingDLCPopupGroup;

        /// <summary>
        /// Sentinel for "no DLC". Because it is negative, IsUnlocked treats it as unlocked.
        /// </summary>
        public static readonly int NO_DLC = -1;

        protected static DLCManager _singleton = null;

        public DLCManager() : base(MenuButtons.None, "")
        {
        }
        public static DLCManager Singleton
        {
            get { return _singleton; }
        }
       
        public bool HasFocus
        {
            // True in both MissingDLC and Installing.
            get { return !_fsm.IsInState((int)States.Idle); }
        }
        public override Color ClearColor
        {
            get { return Color.Transparent; }
        }
        public override void Init()
        {
            base.Init();

            // Refreshes the states of DLCs already added, and only when Steam is initialised.
            PlatformInit();

            ButtonDisplay.Icons.AnimationSetPath = "2d\\Animations\\Menu\\Common\\Icons\\Icons";
            ButtonDisplay.Icons.Init();

            ButtonDisplay.SetIcon(MenuButtons.Cancel, "BackWhite");

            ButtonDisplay.Font.ID = "NutshellNewsOutline";
            ButtonDisplay.TextOutlineColor = new Color(0, 80, 208);

            ButtonDisplay.TextCase = TextCase.Uppercase;

            _menu = Context.ContextManager.Singleton.LoadContent<GameMenu>(@"Menu\Project\DLC");
            _menu.Init();

            // Controls are looked up by name in the DLC menu asset and cast directly, so a renamed
            // or retyped control fails here.
            _coloredBoxControl = (ColoredBoxControl) _menu.GetMenuObjectByName("ColoredBoxControl");
            _confirmLabel = (MenuTextControl) _menu.GetMenuObjectByName("ConfirmLabel");
            _cancelLabel = (MenuTextControl) _menu.GetMenuObjectByName("CancelLabel");
            _cancelIcon = (AnimatedObjectControl) _menu.GetMenuObjectByName("CancelIcon");

            _cancelLabel.Visible = false;
            _cancelIcon.Visible = true;

            _missingDLCPopupGroup = (GroupControl) _menu.GetMenuObjectByName("MissingDLCPopupGroup");
            _missingDLCPopupGroup.Visible = false;

            _installDLCPopup = (NinePatchControl) _menu.GetMenuObjectByName("InstallDLCPopup");
            _installDLCPopup.Visible = false;

            _installingDLCDlg = (DialogControl) _menu.GetMenuObjectByName("DLCInstalling");
            _installDLCDlg = (DialogControl) _menu.GetMenuObjectByName("DLCNotInstalled");
        }
        protected override void AddStates()
        {
            base.AddStates();

            // Added in the same order as the States enum values, which are cast to int for
            // SetState, ChangeState and IsInState.
            _fsm.AddState(new FSM.State(StateIdle));
            _fsm.AddState(new FSM.State(StateMissingDLC));
            _fsm.AddState(new FSM.State(StateInstalling));
        }
        public override void Reset()
        {
            base.Reset();

            _menu.Reset();
            _fadeTimer = 0.0f;
            // SetState forces Idle even if already idle, unlike Hide, which changes state only
            // when not idle.
            _fsm.SetState((int)States.Idle);
        }
        public override void Tick(float deltaTime)
        {
            base.Tick(deltaTime);
            _fsm.Tick(deltaTime);
            // Cleared after the state tick, so the flag lasts until the first Tick after
            // ShowMissingRequirement.
            _justShowedMissingPopup = false;
        }
        public override void Render()
        {
            if (_fsm.IsInState((int)States.Idle))
                return;

            base.Render();
        }
        public void Hide()
        {
            if (!_fsm.IsInState((int)States.Idle))
            {
                _fsm.ChangeState((int)States.Idle);
            }
        }
        public int ConvertDLCIdToFlag(int dlcId)
        {
            // Example: id 3 gives 1 << 3 = 8, the bit tested for id 3 by
            // GetFirstMissingDLCFromFlag.
            return 1 << dlcId;
        }
        public int GetFirstMissingDLCFromFlag(int requirementFlags)
        {
            // Walks the bits from lowest to highest, with dlcId tracking the bit position. For
            // flags 10 (binary 1010), bit 0 is clear, then id 1 is checked and returned if locked,
            // and otherwise id 3 is checked. A flag of zero or below skips the loop and yields
            // NO_DLC.
            int dlcId = 0;

            while (requirementFlags > 0)
            {
                if ((requirementFlags & 1) == 1)
                {
                    if (!IsUnlocked(dlcId))
                    {
                        return dlcId;
                    }
                }

                requirementFlags >>= 1;
                dlcId++;
            }

            return NO_DLC;
        }
        public void RefreshDLCState()
        {
            foreach (DLCInfo info in DLCs)
            {
                info.UpdateState();
            }
        }
        public void ShowMissingRequirement(int dlcId)
        {
            // Takes input from the local host player's controller while the popup is shown.
            Controller = (PlayerController)PlayerManager.Singleton.LocalHostPlayer.Controller;
            _missingDLCId = dlcId;
            _justShowedMissingPopup = true;

            _fsm.ChangeState((int)States.MissingDLC);
        }
        public bool IsUnlocked(int id)
        {
            // Negative ids, including NO_DLC, count as no requirement.
            if (id < 0)
                return true;

            // Ids past the registered list are treated as locked.
            if (id >= DLCs.Count)
            {
                return false;
            }

            return DLCs[id].State != DLCInfo.States.Locked;
        }
        public override bool Accept(bool mouseClick)
        {
            if (!_justShowedMissingPopup && _fsm.IsInState((int)States.MissingDLC) )
            {
                // Opens the Steam store page for the missing DLC instead of running the base
                // accept.
                SteamHelper.ShowStoreApp(DLCs[_missingDLCId].AppID);
                return true;
            }

            return base.Accept(mouseClick);
        }
        public override bool Cancel()
        {
            // Returns to Idle before the base cancel handling runs.
            Hide();
            return base.Cancel();
        }
        public DLCInfo Add(int id)
        {
            DLCInfo info = new DLCInfo(id);

            DLCs.Add(info);

            return info;
        }
        public static LocID GetOpenShopText()
        {
            return new LocID("mnuOpenSteam");
        }
        public virtual void StateIdle(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    // No prompts are shown while hidden.
                    ActiveButtons = MenuButtons.None;
                    break;
            }
        }
        public virtual void StateMissingDLC(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    _missingDLCPopupGroup.Visible = true;

                    _confirmLabel.Text = GetOpenShopText();
                    // The same shop text is used for the popup label and the Accept button prompt.
                    ButtonDisplay.SetLocID(MenuButtons.Accept, GetOpenShopText());

                    ActiveButtons = MenuButtons.Accept | MenuButtons.Cancel;
                    // The overlay starts fully transparent and fades toward the box's own colour
                    // in Tick.
                    _coloredBoxControl.OverrideColor = Color.Transparent;
                    _fadeTimer = 0.0f;

                    // Starts the install request as soon as the popup opens. Tick then watches for
                    // the download to begin.
                    DLCs[_missingDLCId].InstallDLC();

                    break;

                case FSM.StateStep.Tick:
                    _fadeTimer += deltaTime;
                    // Fraction of the configured fade duration, clamped to 0..1. With a duration
                    // of 0.5, after 0.25 s fade is 0.5, so the overlay sits halfway between
                    // transparent and the box colour.
                    float fade = SyrirenMath.Clamp(_fadeTimer / EngineSettings.Singleton.DLCMissingPopupOverlayFadeDuration, 0.0f, 1.0f);

                    _coloredBoxControl.OverrideColor = SyrirenMath.Lerp(Color.Transparent, _coloredBoxControl.Color, fade);
                    _menu.Tick(deltaTime);

                    UInt64 BytesDownloaded = 0;
                    UInt64 BytesTotal = 0;

                    if (SteamHelper.Initialized)
                    {
                        // Once Steam reports download progress for this DLC's app, the popup is
                        // swapped for the installing dialog.
                        if (SteamApps.GetDlcDownloadProgress(DLCs[_missingDLCId].AppID, out BytesDownloaded, out BytesTotal))
                        {
                            _fsm.ChangeState((int)States.Installing);
                        }
                    }
                    break;

                case FSM.StateStep.Destructor:
                    // Re-reads every DLC's state so a purchase made through the store is picked
                    // up.
                    RefreshDLCState();
                    _coloredBoxControl.OverrideColor = Color.Transparent;
                    _missingDLCPopupGroup.Visible = false;
                    break;
            }
        }
        public virtual void StateInstalling(FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case FSM.StateStep.Constructor:
                    // Only Cancel is offered, which hides the overlay and leaves the download
                    // running.
                    ActiveButtons = MenuButtons.Cancel;

                    _installDLCPopup.Visible = true;
                    _installDLCDlg.Visible = false;
                    // The install popup holds two dialogs: the "installing" one is shown and the
                    // "not installed" one is hidden.
                    _installingDLCDlg.Visible = true;

                    break;

                case FSM.StateStep.Tick:

                    UInt64 BytesDownloaded = 0;
                    UInt64 BytesTotal = 0;

                    // The overlay closes either when the DLC reports installed or when Steam no
                    // longer reports progress for it.
                    if (SteamApps.GetDlcDownloadProgress(DLCs[_missingDLCId].AppID, out BytesDownloaded, out BytesTotal))
                    {
                        if (DLCs[_missingDLCId].IsInstalled())
                            Hide();
                    }
                    else
                    {
                        Hide();
                    }

                    break;

                case FSM.StateStep.Destructor:
                    // Refreshes states so a finished install unlocks the DLC immediately.
                    RefreshDLCState();

                    _installDLCPopup.Visible = false;

                    break;
            }
        }
        protected void PlatformInit()
        {
            // DLC states are refreshed from Steam only when the Steam API is initialised.
            // Otherwise they keep whatever state DLCInfo starts with.
            if ( SteamHelper.Initialized )
            {
                foreach ( DLCInfo info in DLCs )
                {
                    info.UpdateState();
                }
            }
        }
    }
}
