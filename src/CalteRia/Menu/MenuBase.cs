/*
 * Base menu context that loads an optional menu asset, owns a state machine and an on-screen
 * button prompt display, and turns player input into virtual action calls for subclasses to
 * override. Init resets the controller, initialises the state machine and menu, labels the prompts
 * and calls AddStates last. Each Tick advances the state machine, prompts and menu, then
 * dispatches hotswap, mouse, direction and button input, unless input is disabled or the state
 * machine changed on this tick. Render draws the menu, state machine, hook methods and prompts,
 * and, when a shader effect is set, composites the static primary and secondary render targets
 * through it with an alpha mask.
 */
using CalteRia.Player;
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using NLog;
using CalteRia.Data;
using CalteRia.Graphics;
using CalteRia.Audio;
using CalteRia.Controller;
using CalteRia.Menu.Control;
using CalteRia.Input;
using CalteRia.Context;
using CalteRia.Graphics.Shaders;
using CalteRia.Localisation;

namespace CalteRia.Menu
{
    /// <summary>
    /// Derive from this class to create a new menustate.
    /// </summary>
    public class MenuBase : Context.Context
    {
        private static Logger _log = LogManager.GetCurrentClassLogger();
        protected GameMenu _menu;
        protected ButtonDisplay _buttonDisplay;
        /// <summary>
        /// Static one-pixel transparent texture shared by all menus; it is bound as the mask
        /// whenever AlphaMaskTexture is null.
        /// </summary>
        private static Texture2D _emptyPixelTxt = null;
        /// <summary>
        /// Render's compositing pass, and every parameter below, is used only when this effect is
        /// non-null.
        /// </summary>
        private Effect _shaderEffect;
        private EffectParameter _shaderIntensityParam;
        private EffectParameter _shaderTimerParam;
        private EffectParameter _shaderMaskStrengthParam;
        private EffectParameter _shaderMaskInvertParam;
        private EffectParameter _shaderMaskPosParam;
        private EffectParameter _shaderMaskSizeParam;
        private EffectParameter _shaderColorIntensityParam;
        private EffectParameter _shaderGlowIntensityParam;

        /// <summary>
        /// The state machine is driven from Init, Tick, Render and Uninit; subclasses register its
        /// states in AddStates.
        /// </summary>
        protected FSM _fsm = new FSM();

        protected SoundID ConfirmSound { get; set; } = new SoundID();
        /// <summary>
        /// Played by Tick only when Cancel returns true.
        /// </summary>
        protected SoundID CancelSound { get; set; } = new SoundID();

        /// <summary>
        /// The menu asset is loaded only for a non-empty name; otherwise _menu stays null and every
        /// menu call is skipped. The button display is anchored 9 pixels in from the bottom-right
        /// corner of the game resolution.
        /// </summary>
        public MenuBase(MenuButtons activeButtons, string menu)
        {
            if (!String.IsNullOrEmpty(menu))
                _menu = ContextManager.Singleton.LoadContent<GameMenu>(menu);

            // Because the field is static, the transparent pixel is loaded only by the first menu
            // constructed.
            if (_emptyPixelTxt == null)
                _emptyPixelTxt = ContextManager.Singleton.LoadContent<Texture2D>("Global\\transparentpixel", true, false);

            _buttonDisplay = new ButtonDisplay(EngineSettings.Singleton.GameResolution + new Vector2(-9,-9));
            _buttonDisplay.ActiveButtons = activeButtons;

            RenderProjection = Matrix.Identity;

            // The secondary target is static, so it is created once, at game resolution, and then
            // shared by every menu.
            if (SecondaryTarget == null)
                SecondaryTarget = new RenderTarget2D(Renderer.Singleton.GraphicsDevice, (int)EngineSettings.Singleton.GameResolution.X, (int)EngineSettings.Singleton.GameResolution.Y);
        }

        public virtual bool IsPopupMenu
        {
            get { return false; }
        }

        public static RenderTarget2D RenderTarget { get; private set; }
        public Viewport RenderViewport { get; private set; }
        public Matrix RenderProjection { get; private set; }
        public static RenderTarget2D SecondaryTarget { get; private set; }

        /// <summary>
        /// Forwards to the button display, so this value and the prompts that are shown cannot
        /// differ.
        /// </summary>
        protected virtual MenuButtons ActiveButtons { get { return _buttonDisplay.ActiveButtons; } set { _buttonDisplay.ActiveButtons = value; } }

        public MenuController Controller   { get; protected set; }

        protected ButtonDisplay ButtonDisplay { get { return _buttonDisplay; } }

        /// <summary>
        /// While true, Tick dispatches no input and clears the menu's controller, and Render draws
        /// no button prompts.
        /// </summary>
        public virtual bool DisableInput { get; set; }

        /// <summary>
        /// Null selects the transparent pixel and a mask strength of 0 in the shader pass.
        /// </summary>
        public Texture2D AlphaMaskTexture { get; set; }
        /// <summary>
        /// Given in pixels of the mask texture; Render divides it by the texture size before
        /// passing it to the shader.
        /// </summary>
        public Rectangle AlphaMaskSampleRegion { get; set; }
        public bool AlphaMaskInvert { get; set; }

        public bool DisableButtonFlashing { get; set; }

        public override void Init()
        {
            base.Init();

            // The controller is fetched before the state machine and menu initialise, so both
            // start with player one's controller already in place.
            ResetController();
            _fsm.Init();

   
            if (_menu != null)
                _menu.Init();

            if (_buttonDisplay != null)
            {
                // Binds localisation keys to the accept, cancel and back prompts, then rebuilds
                // the layout so it uses these labels.
                _buttonDisplay.SetLocID(MenuButtons.Accept, new LocID("mnuConfirm"));
                _buttonDisplay.SetLocID(MenuButtons.Cancel , new LocID("mnuBack"));
                _buttonDisplay.SetLocID(MenuButtons.Back, new LocID("mnuHelp"));
                _buttonDisplay.RefreshLayout();
            }

            UpdateActiveShader();

            // Subclass states are added last, after the menu, prompts and shader setup are done.
            AddStates();
        }

        public override void Reset()
        {
            base.Reset();

            if (_menu != null)
                _menu.Reset();

            // A reset always re-enables input.
            DisableInput = false;
        }

       protected virtual void AddStates()
        {
        }

        public override void Uninit()
        {
            base.Uninit();

            _fsm.Uninit();

            if (_menu != null)
                _menu.Uninit();
            // With _menu null, this instance skips all later menu ticks and renders, because only
            // the constructor loads it.
            _menu = null;
        }

        public override void Tick(float deltaTime)
        {
            // The state machine's PreTick runs before the base context tick, and its Tick runs
            // after it.
            _fsm.PreTick();
            base.Tick(deltaTime);

            _fsm.Tick(deltaTime);
            _buttonDisplay.Tick(deltaTime);

            if (_menu != null)
            {
                // Keeps the menu's controller in step: it is cleared while input is disabled and
                // otherwise set to this menu's controller whenever the two differ.
                if (DisableInput && _menu.Controller != null)
                    _menu.Controller = null;
                else if (!DisableInput && _menu.Controller != Controller)
                    _menu.Controller = Controller;

                _menu.Tick(deltaTime);
            }
            // Input is handled only with a controller, with input enabled and when the state
            // machine did not change on this tick, so a press is not also handled in the tick that
            // switched state.
            if (Controller != null && !DisableInput && !_fsm.HasChanged)
            {
                // With hotswapping, input from any device reassigns player one and this controller
                // to that device. The prompts are laid out again only if the shown button type
                // changed.
                if (EngineSettings.Singleton.AllowHotswappingInputsOnPC)
                {
                    ulong providerid = 0;
                    SyrirenInputType p = InputManagerBase.Singleton.SomeonePressedSomething(false, true, out providerid);
                    if (p != SyrirenInputType.None)
                    {
                        // The button type shown before the swap, or Unknown when there is no
                        // current controller, kept to compare with the type after it.
                        int old = Renderer.Singleton.ButtonRender.CurrentController != null ? (int)Renderer.Singleton.ButtonRender.CurrentController.GetButtonType() : (int)GamePadButtonType.Unknown;

                        if (PlayerManager.Singleton.Players.Count > 0 && PlayerManager.Singleton.Players[0] != null)
                            PlayerManager.Singleton.Players[0].Reassign(p, providerid);

                        if (Controller != null)
                            Controller.SetInputType(p, providerid);
                        Renderer.Singleton.ButtonRender.CurrentController = Controller;
                        GamePadButtonType newb = (GamePadButtonType)( Renderer.Singleton.ButtonRender.CurrentController != null ? (int)Renderer.Singleton.ButtonRender.CurrentController.GetButtonType() : (int)GamePadButtonType.Unknown);

                        if (old != (int)newb)
                        {
                            _buttonDisplay.RefreshLayout();
                        }
                    }
                }

                // A left-button release counts as Accept only if no prompt was clicked on this
                // tick; prompt clicks are handled by the checks below.
                if (!Renderer.Singleton.HasNoMouse && EngineSettings.Singleton.MenuAllowMouse)
                {
                    // Mouse accept
                    if (_buttonDisplay.JustClickedButton == MenuButtons.None && InputManagerBase.Singleton.IsMouseButtonJustReleased(SyrirenMouseButton.Left))
                    {
                        Accept(mouseClick: true);
                    }
                }

                // Positive Y means up and positive X means right. At most one vertical and one
                // horizontal move is sent per tick, and both can fire together.
                Vector2 dir = Controller.GetDirection(Controller.MenuMove, true);

                if (dir.Y > 0)
                    PressedUp();
                else if (dir.Y < 0)
                    PressedDown();

                if (dir.X < 0)
                    PressedLeft();
                else if (dir.X > 0)
                    PressedRight();

                // Each action fires on a click of its on-screen prompt or on a just-triggered
                // controller button, whichever happens.
                if (_buttonDisplay.JustClickedButton == MenuButtons.MenuActionX || Controller.IsJustTriggered(Controller.MenuActionX))
                    MenuActionX();
                if (_buttonDisplay.JustClickedButton == MenuButtons.MenuActionY || Controller.IsJustTriggered(Controller.MenuActionY))
                    MenuActionY();
                if (_buttonDisplay.JustClickedButton == MenuButtons.MenuActionLB || Controller.IsJustTriggered(Controller.MenuActionLB))
                    MenuActionLB();
                if (_buttonDisplay.JustClickedButton == MenuButtons.MenuActionRB || Controller.IsJustTriggered(Controller.MenuActionRB))
                    MenuActionRB();

                if (_buttonDisplay.JustClickedButton == MenuButtons.Accept || Controller.IsJustTriggered(Controller.MenuAccept))
                {
                    Accept(mouseClick: false);
                }

                if (_buttonDisplay.JustClickedButton == MenuButtons.Cancel || Controller.IsJustTriggered(Controller.MenuCancel))
                {
                    if (Cancel())
                        AudioManager.Singleton.PlaySound(CancelSound);
                }
                // LB and RB also page, so a controller press calls MenuActionLB or MenuActionRB
                // and then the matching page method. A prompt click calls only the action.
                if (Controller.IsJustTriggered(Controller.MenuActionLB))
                    MenuPageLeft();
                if (Controller.IsJustTriggered(Controller.MenuActionRB))
                    MenuPageRight();

                if (_buttonDisplay.JustClickedButton == MenuButtons.Back || Controller.IsJustTriggered(Controller.MenuBack))
                    MenuActionBack();

                if (_buttonDisplay.JustClickedButton == MenuButtons.MenuPause || Controller.IsJustTriggered(Controller.MenuPause))
                    MenuActionPause();
                if (_buttonDisplay.JustClickedButton == MenuButtons.MenuStart || Controller.IsJustTriggered(Controller.MenuStart))
                {
                    MenuActionStart();
                    return;
                }
            }
            else
            {
                // With no controller, disabled input or a state change on this tick, the
                // controller is fetched again from player one instead of handling input.
                ResetController();
            }
        }

        public override void RegainFocus()
        {
            base.RegainFocus();

            // make sure we're using the correct input set
            InputActionManager.Singleton.GetActionSet("Menu").Reset();
        }

        /// <summary>
        /// Takes player one's controller, cast to PlayerController, for the menu and its prompts,
        /// then switches every player's controller to the Menu action set. With no players, the
        /// current controller is kept.
        /// </summary>
        public void ResetController()
        {
            if (PlayerManager.Singleton.Players.Count > 0)
            {
                Controller = (PlayerController)PlayerManager.Singleton.Players[0].Controller;
                _buttonDisplay.CurrentController = Controller;
            }

            foreach (var pl in PlayerManager.Singleton.Players)
            {
                pl.Controller.ActiveSet = "Menu";
            }
        }

        #region Rendering
        public void UpdateActiveShader()
        {
            Renderer renderer = Renderer.Singleton;
        }

        /// <summary>
        /// Draws in this order: base context, menu, state machine, RenderAboveMenu,
        /// RenderBelowButtonDisplay, prompts, then the shader pass. Button flash rendering follows
        /// DisableButtonFlashing for this frame and is turned back on at the end.
        /// </summary>
        public override void Render()
        {
            Renderer renderer = Renderer.Singleton;

            renderer.ButtonRender.DisableButtonFlashRendering = DisableButtonFlashing;
            
            base.Render();

            if (Controller != null)
            {
                // The button type shown before this frame's controller is chosen, used to decide
                // whether the prompts need a new layout.
                var oldb = (GamePadButtonType)(renderer.ButtonRender.CurrentController != null ? (int)renderer.ButtonRender.CurrentController.GetButtonType() : (int)GamePadButtonType.Unknown);
                if (!Controller.Disconnected())
                {
                    renderer.ButtonRender.CurrentController = Controller;

                }
                else
                {
                    // For a disconnected controller, prompts use the default controller, set to
                    // the first connected input type among enum values 0 to 5. If none of them is
                    // connected, its input type is left unchanged.
                    renderer.ButtonRender.CurrentController = MenuController.DefaultController;
                    for (int i = 0; i < 6; ++i)
                    {
                        if (!InputManagerBase.Singleton.IsDisconnected((SyrirenInputType)(0 + i), 0))
                        {
                            renderer.ButtonRender.CurrentController.SetInputType((SyrirenInputType)(0 + i), 0);
                            break;
                        }
                    }
                }

                if (_buttonDisplay != null)
                {
                    _buttonDisplay.CurrentController = renderer.ButtonRender.CurrentController;
                    GamePadButtonType newb = (GamePadButtonType)(renderer.ButtonRender.CurrentController != null ? (int)renderer.ButtonRender.CurrentController.GetButtonType() : (int)GamePadButtonType.Unknown);

                    if (oldb != newb)
                    {
                        _buttonDisplay.RefreshLayout();
                    }
                }
            }
            else
            {
                renderer.ButtonRender.CurrentController = MenuController.DefaultController;

                if (_buttonDisplay != null)
                {
                    _buttonDisplay.CurrentController = MenuController.DefaultController;
                }
            }

            if (_menu != null)
                _menu.Render();

            _fsm.Render();

            RenderAboveMenu();

            if (Controller != null)
                InputManagerBase.IsInputTypeController(Controller.GetControllerType());

            RenderBelowButtonDisplay();

            // Prompts are drawn only while input is enabled, and only for a popup menu or when no
            // popup is visible.
            if (_buttonDisplay != null)
                if (IsPopupMenu || !Context.ContextManager.Singleton.Popup.Visible)
                {
                    if (!DisableInput)
                    {
                        _buttonDisplay.Render();
                    }
                }

            // The current batch is ended, and RenderSecondaryView is drawn into the secondary
            // target. Then the primary render target and the secondary target are each drawn
            // full-screen through the effect, with the mask invert flag flipped between the two
            // draws.
            if (_shaderEffect != null)
            {
                RenderAboveButtonDisplay();

                renderer.End(useShadow: true);

                renderer.SetRenderTarget(SecondaryTarget, RenderProjection);
                renderer.Begin(true, Vector2.Zero ,RenderViewport);

                RenderSecondaryView();

                renderer.End(useShadow: true);

                Texture2D maskTexture = AlphaMaskTexture == null ? _emptyPixelTxt : AlphaMaskTexture;

                _shaderTimerParam.SetValue(0f);
                _shaderIntensityParam.SetValue(0f);

                _shaderColorIntensityParam.SetValue(0f);
                _shaderGlowIntensityParam.SetValue(0f);

                renderer.GraphicsDevice.Textures[1] = maskTexture;
                // Strength is 0 when no mask texture is set, while the transparent pixel is still
                // bound to texture slot 1.
                _shaderMaskStrengthParam.SetValue(AlphaMaskTexture != null ? 1f : 0f);

                _shaderMaskInvertParam.SetValue(AlphaMaskInvert ? 1f : 0f);

                _shaderEffect.Parameters["DiffuseColor"].SetValue(new Vector4(Color.White.ToVector3(), 1f));
                _shaderEffect.Parameters["MaskPos"].SetValue(new Vector2(0f, 0f));
                _shaderEffect.Parameters["MaskSize"].SetValue(new Vector2(0f, 0f));

                // The region becomes 0–1 texture coordinates; for example, X 64 on a 256-wide mask
                // gives 0.25, and width 128 gives a size of 0.5.
                _shaderMaskPosParam.SetValue(new Vector2(AlphaMaskSampleRegion.X / (float)maskTexture.Width, AlphaMaskSampleRegion.Y / (float)maskTexture.Height));
                _shaderMaskSizeParam.SetValue(new Vector2(AlphaMaskSampleRegion.Width/ (float)maskTexture.Width, AlphaMaskSampleRegion.Height/ (float)maskTexture.Height));

                renderer.Begin(true, Vector2.Zero, Renderer.INVALID_VIEWPORT, 1f, false, _shaderEffect);
                renderer.DrawTexture(RenderTarget, Vector2.Zero, Vector2.Zero, Vector2.Zero, new Vector2(renderer.ScreenSize.X, renderer.ScreenSize.Y));
                renderer.End();

                _shaderMaskInvertParam.SetValue(AlphaMaskInvert ? 0f : 1f);
                _shaderGlowIntensityParam.SetValue(0f);

                renderer.Begin(false, Vector2.Zero, Renderer.INVALID_VIEWPORT, 1f, false, _shaderEffect);
                renderer.DrawTexture(SecondaryTarget, Vector2.Zero, Vector2.Zero, Vector2.Zero, new Vector2(renderer.ScreenSize.X, renderer.ScreenSize.Y));
                renderer.End();

                // A batch is begun again, so drawing stays open after the pass just as it was
                // before it.
                renderer.Begin(false, Vector2.Zero);
            }

            renderer.ButtonRender.DisableButtonFlashRendering = false;
        }

        /// <summary>
        /// Called only from the shader pass, while drawing into the secondary target.
        /// </summary>
        public virtual void RenderSecondaryView() { }

        /// <summary>
        /// Drawn after the menu and state machine, before the button prompts.
        /// </summary>
        public virtual void RenderAboveMenu() { }

        public virtual void RenderBelowButtonDisplay() { }

        /// <summary>
        /// Called only in the shader pass, just before the batch ends.
        /// </summary>
        public virtual void RenderAboveButtonDisplay() { }

        #endregion

        #region ActionFunctions

        /// <summary>
        /// Tick calls at most one of PressedUp and PressedDown per tick, based on the sign of the
        /// vertical direction.
        /// </summary>
        public virtual void PressedUp()
        {

        }

        public virtual void PressedDown()
        {

        }

        public virtual void PressedLeft()
        {

        }

        public virtual void PressedRight()
        {

        }

        /// <summary>
        /// Overwrite this for a custom action assigned to the X button.
        /// </summary>
        public virtual void MenuActionX()
        {

        }

        /// <summary>
        /// Overwrite this for a custom action assigned to the Y button.
        /// </summary>
        public virtual void MenuActionY()
        {

        }

        public virtual void MenuActionLB()
        {

        }

        public virtual void MenuActionRB()
        {

        }

        /// <summary>
        /// Called after MenuActionLB when LB is just triggered on the controller.
        /// </summary>
        public virtual void MenuPageLeft()
        {
            // Previous tab
        }

        public virtual void MenuPageRight()
        {
            // Next tab
        }
        public virtual void SeekToCategory(int i)
        {
        }


        public virtual void MenuActionBack()
        {

        }

        public virtual void MenuActionPause()
        {

        }

        public virtual void MenuActionStart()
        {

        }

        /// <summary>
        /// Overwrite this for a custom action assigned to the A button.
        /// </summary>
        public virtual bool Accept(bool mouseClick)
        {
            // Tick ignores what Accept returns, whether from the mouse or the accept button.
            return false;
        }

        /// <summary>
        /// Overwrite this for a custom action assigned to the B button.
        /// </summary>
        public virtual bool Cancel()
        {
            // Returning true makes Tick play CancelSound.
            return false;
        }
        #endregion
    }
}
