/*
 * Gives a controller the fixed set of menu actions, advances each of them every frame for the
 * bound device, and raises a reconnect popup when that device is reported disconnected. Reset
 * creates the action IDs by name and must run before Tick, which dereferences each one;
 * DefaultController creates a shared instance and resets it on first access.
 * GetActionIDFromMenuAction maps abstract menu buttons onto those actions, and SetInputType also
 * caches a controller index derived from the input type.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using CalteRia.Audio;
using CalteRia.Context;
using CalteRia.Graphics;
using CalteRia.Input;
using CalteRia.Localisation;

namespace CalteRia.Controller
{
    public class MenuController : BaseController
    {
        /// <summary>
        /// Lazily created shared instance behind DefaultController.
        /// </summary>
        private static MenuController _defaultControllerInstance = null;

        /// <summary>
        /// The first access creates the instance and calls Reset so its actions exist before any
        /// Tick; later accesses return that same instance.
        /// </summary>
        public static MenuController DefaultController
        {
            get
            {
                if (_defaultControllerInstance == null)
                {
                    _defaultControllerInstance = new MenuController();
                    _defaultControllerInstance.Reset();
                }

                return _defaultControllerInstance;
            }
        }

        /// <summary>
        /// When true, Tick checks the bound device for disconnection every frame; subclasses can
        /// turn this off.
        /// </summary>
        public bool TestControllerDisconnection { get; protected set; } = true;

        public InputDirectionActionID MenuMove { get; private set; }
        public InputDirectionActionID MenuMoveSecondary { get; private set; }
        public InputActionID MenuAccept { get; private set; }
        public InputActionID MenuCancel { get; private set; }
        public InputActionID MenuUp { get; private set; }
        public InputActionID MenuDown { get; private set; }
        public InputActionID MenuLeft { get; private set; }
        public InputActionID MenuRight { get; private set; }
        public InputActionID MenuPause { get; private set; }
        public InputActionID MenuStart { get; private set; }
        public InputActionID MenuBack { get; private set; }
        public InputActionID MenuActionX { get; private set; }
        public InputActionID MenuActionY { get; private set; }
        public InputActionID MenuActionLB { get; private set; }
        public InputActionID MenuActionRB { get; private set; }

        /// <summary>
        /// Cached by SetInputType from GetControllerIndex, so it is only as current as the last
        /// SetInputType call.
        /// </summary>
        protected int _controllerIndex;

        /// <summary>
        /// Replaces every menu action with a new ID built from its name; the names for the four
        /// directions ("MenuMoveUp" and so on) differ from the property names.
        /// </summary>
        public override void Reset()
        {
            base.Reset();

            MenuMove = new InputDirectionActionID("MenuMove");
            MenuMoveSecondary = new InputDirectionActionID("MenuMoveSecondary");
            MenuAccept = new InputActionID("MenuAccept");
            MenuCancel = new InputActionID("MenuCancel");
            MenuUp = new InputActionID("MenuMoveUp");
            MenuDown = new InputActionID("MenuMoveDown");
            MenuLeft = new InputActionID("MenuMoveLeft");
            MenuRight = new InputActionID("MenuMoveRight");
            MenuPause = new InputActionID("MenuPause");
            MenuStart = new InputActionID("MenuStart");
            MenuBack = new InputActionID("MenuBack");
            MenuActionX = new InputActionID("MenuActionX");
            MenuActionY = new InputActionID("MenuActionY");
            MenuActionLB = new InputActionID("MenuActionLB");
            MenuActionRB = new InputActionID("MenuActionRB");
        }

        /// <summary>
        /// Base Tick runs first so the active action set is activated before the actions below are
        /// ticked.
        /// </summary>
        public override void Tick(float deltaTime)
        {
            base.Tick(deltaTime);

            if (TestControllerDisconnection)
            {
                // The popup check prevents a second reconnect popup while one is already open;
                // this controller is passed so the popup knows which device to wait for.
                if (InputManagerBase.Singleton.IsDisconnected(GetControllerType(), InputHandle) && !ContextManager.Singleton.Popup.DisconnectedControllerPopupActive)
                {
                    ContextManager.Singleton.Popup.Show(Popup.PopupPriority.Urgent, LocManager.Singleton.GetString("errControllerDisconnected"), Popup.PopupType.Warning, Popup.PopupInputType.ReconnectController, this);
                }
            }

            // Every action is ticked with the raw input type and handle each frame; an action
            // missing from this list would not update its state.
            MenuMove.Tick(_inputType, InputHandle, deltaTime);
            MenuMoveSecondary.Tick(_inputType, InputHandle, deltaTime);

            MenuAccept.Tick(_inputType, InputHandle, deltaTime);
            MenuCancel.Tick(_inputType, InputHandle, deltaTime);
            MenuUp.Tick(_inputType, InputHandle, deltaTime);
            MenuDown.Tick(_inputType, InputHandle, deltaTime);
            MenuLeft.Tick(_inputType, InputHandle, deltaTime);
            MenuRight.Tick(_inputType, InputHandle, deltaTime);
            MenuPause.Tick(_inputType, InputHandle, deltaTime);
            MenuStart.Tick(_inputType, InputHandle, deltaTime);
            MenuBack.Tick(_inputType, InputHandle, deltaTime);
            MenuActionX.Tick(_inputType, InputHandle, deltaTime);
            MenuActionY.Tick(_inputType, InputHandle, deltaTime);
            MenuActionLB.Tick(_inputType, InputHandle, deltaTime);
            MenuActionRB.Tick(_inputType, InputHandle, deltaTime);
        }

        /// <summary>
        /// Only the nine listed menu actions are mapped; MenuUp, MenuDown, MenuLeft and MenuRight
        /// have no MenuAction case here.
        /// </summary>
        public InputActionID GetActionIDFromMenuAction(MenuAction button)
        {
            switch (button)
            {
                case MenuAction.Accept:
                    return MenuAccept;
                case MenuAction.Back:
                    return MenuBack;
                case MenuAction.Cancel:
                    return MenuCancel;
                case MenuAction.PageLeft:
                    return MenuActionLB;
                case MenuAction.PageRight:
                    return MenuActionRB;
                case MenuAction.Pause:
                    return MenuPause;
                case MenuAction.Start:
                    return MenuStart;
                case MenuAction.X:
                    return MenuActionX;
                case MenuAction.Y:
                    return MenuActionY;
                // Unmapped values get a fresh default InputActionID instead of null, so callers
                // can query the result without a null check.
                default:
                    return new InputActionID();
            }
        }
        
        /// <summary>
        /// Recomputes the cached controller index whenever the device changes.
        /// </summary>
        public override void SetInputType(SyrirenInputType inputType, ulong handle)
        {
            base.SetInputType(inputType, handle);
            _controllerIndex = GetControllerIndex();
        }

        public override GamePadButtonType GetButtonType()
        {
            return InputManagerBase.Singleton.GetButtonType(_inputType);
        }

        /// <summary>
        /// For controller input types the enum value itself is the index; keyboard and any other
        /// non-controller type give 0.
        /// </summary>
        public int GetControllerIndex()
        {
            if (InputManagerBase.IsInputTypeController(_inputType))
            {
                return (int)_inputType;
            }

            return 0;
        }

        public override void LogDump()
        {
            base.LogDump();

            _log.Info($"ControllerIndex={GetControllerIndex()}");
        }
    }
}
