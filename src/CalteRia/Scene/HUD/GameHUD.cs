/*
 * Provides the base HUD for a game scene. It owns a state machine, an optional on-screen button
 * display, and the controller whose input drives it. Tick advances the state machine, then routes
 * controller presses and button clicks to empty virtual handlers for subclasses to override, and
 * can switch the input device to whichever one was last pressed. Init clears the pause and
 * initialises the machine before states are added, and Render draws the machine and then the
 * buttons.
 */
using System.IO;
using Microsoft.Xna.Framework;
using CalteRia;
using CalteRia.Controller;
using CalteRia.Data;
using CalteRia.Graphics;
using CalteRia.Graphics.Playfield;
using CalteRia.Input;
using CalteRia.Localisation;
using CalteRia.Menu.Control;
using CalteRia.Messaging;
using CalteRia.Player;

namespace CalteRia.Scene.HUD
{
	public class GameHUD : SyrirenObject
	{
		public GameHUD()
		{
		}

		public virtual bool DisableInput { get; set; }

		public virtual bool Paused
		{
			get
			{
				return this._paused;
			}
			set
			{
				this._paused = value;
				// Every assignment resets the "Menu" action set, even when the value does not
				// change.
				InputActionManager.Singleton.GetActionSet("Menu").Reset();
			}
		}

		public virtual MenuController PauseOwner
		{
			get
			{
				return this._controller;
			}
			set
			{
				this._controller = value;
				// Keeps the button prompts tied to the new owner's input device, and skips this
				// when no display has been set up.
				if (this._buttonDisplay != null)
				{
					this._buttonDisplay.CurrentController = this._controller;
				}
			}
		}

		public virtual bool CanMenuPause
		{
			get
			{
				// Pausing through the menu is allowed only when the HUD is not already paused.
				return !this.Paused;
			}
		}

		public bool IgnoreFreezeFrame { get; set; }

		public virtual bool ShouldUpdateGameTime
		{
			get
			{
				return true;
			}
		}

		public virtual bool InMenu
		{
			get
			{
				return this.Paused;
			}
		}

		public ButtonDisplay ButtonDisplay
		{
			get
			{
				return this._buttonDisplay;
			}
		}

		public override void Init()
		{
			base.Init();
			this.Paused = false;
			// The machine is initialised before AddStates so that subclasses add their states to a
			// machine that is ready.
			this._fsm.Init();
			this.AddStates();
		}

		public virtual void ContextFadeIn()
		{
		}

		protected virtual void AddStates()
		{
		}

		protected override void AddMessageLinks()
		{
			base.AddMessageLinks();
			this.LinkMessage((int)MessageType.LanguageChange);
		}

		public override void ProcessMessage(SyrirenObject sender, int messageType, MessageExtraInfo param)
		{
			base.ProcessMessage(sender, messageType, param);
			// A language change refreshes the button layout so the prompts are shown in the new
			// language.
			if (messageType == (int)MessageType.LanguageChange)
			{
				this.OnLanguageChanged();
			}
		}

		public override void Uninit()
		{
			base.Uninit();
			this._fsm.Uninit();
		}

		public virtual void Load()
		{
		}

		public virtual void PostReset()
		{
		}

		public virtual void Tick(float deltaTime)
		{
			this._fsm.PreTick();
			this._fsm.Tick(deltaTime);
			// Only one controller action is dispatched per tick, the first match in this order.
			// LB and RB also page, as in MenuBase, so one press runs both the action and the page
			// handler.
			if (this._controller != null && !this.DisableInput && !this._fsm.HasChanged)
			{
				if (this._controller.IsJustTriggered(this._controller.MenuActionX))
				{
					this.MenuActionX();
				}
				else if (this._controller.IsJustTriggered(this._controller.MenuActionY))
				{
					this.MenuActionY();
				}
				else if (this._controller.IsJustTriggered(this._controller.MenuActionLB))
				{
					this.MenuActionLB();
					this.MenuPageLeft();
				}
				else if (this._controller.IsJustTriggered(this._controller.MenuActionRB))
				{
					this.MenuActionRB();
					this.MenuPageRight();
				}
				else if (this._controller.IsJustTriggered(this._controller.MenuAccept))
				{
					this.Accept();
				}
				else if (this._controller.IsJustTriggered(this._controller.MenuCancel))
				{
					this.Cancel();
				}
				else if (this._controller.IsJustTriggered(this._controller.MenuBack))
				{
					this.MenuActionBack();
				}
			}
			if (this._buttonDisplay != null)
			{
				this._buttonDisplay.Tick(deltaTime);
				// On-screen clicks also run at most one handler per tick, but an LB or RB click
				// does not page. Clicks are handled even without a controller or after a state
				// change this tick.
				if (!this.DisableInput)
				{
					if (this._buttonDisplay.JustClickedButton == MenuButtons.MenuActionX)
					{
						this.MenuActionX();
					}
					else if (this._buttonDisplay.JustClickedButton == MenuButtons.MenuActionY)
					{
						this.MenuActionY();
					}
					else if (this._buttonDisplay.JustClickedButton == MenuButtons.MenuActionLB)
					{
						this.MenuActionLB();
					}
					else if (this._buttonDisplay.JustClickedButton == MenuButtons.MenuActionRB)
					{
						this.MenuActionRB();
					}
					else if (this._buttonDisplay.JustClickedButton == MenuButtons.Accept)
					{
						this.Accept();
					}
					else if (this._buttonDisplay.JustClickedButton == MenuButtons.Cancel)
					{
						this.Cancel();
					}
					else if (this._buttonDisplay.JustClickedButton == MenuButtons.Back)
					{
						this.MenuActionBack();
					}
				}
			}
			// When hotswapping is on, a press on any device reassigns player 0 and the HUD
			// controller to that device, then refreshes the prompts.
			if (EngineSettings.Singleton.AllowHotswappingInputsOnPC)
			{
				ulong id;
				SyrirenInputType syrirenInputType = InputManagerBase.Singleton.SomeonePressedSomething(false, true, out id);
				if (syrirenInputType != SyrirenInputType.None)
				{
					// The check guards against an empty player list or a missing first player.
					if (PlayerManager.Singleton.Players.Count > 0 && PlayerManager.Singleton.Players[0] != null)
					{
						PlayerManager.Singleton.Players[0].Reassign(syrirenInputType, id);
					}
					if (this._controller != null)
					{
						this._controller.SetInputType(syrirenInputType, id);
					}
					// The renderer's controller is set even when this HUD has no controller, which
					// leaves it null.
					Renderer.Singleton.ButtonRender.CurrentController = this._controller;
					if (this._buttonDisplay != null)
					{
						this._buttonDisplay.RefreshLayout();
					}
				}
			}
		}

		public virtual void MenuActionX()
		{
		}

		public virtual void MenuActionY()
		{
		}

		public virtual void MenuActionLB()
		{
		}

		public virtual void MenuActionRB()
		{
		}

		public virtual void Accept()
		{
		}

		public virtual void Cancel()
		{
		}

		public virtual void MenuPageLeft()
		{
		}

		public virtual void MenuPageRight()
		{
		}

		public virtual void MenuActionBack()
		{
		}

		public virtual void OnLanguageChanged()
		{
			ButtonDisplay buttonDisplay = this._buttonDisplay;
			if (buttonDisplay == null)
			{
				return;
			}
			buttonDisplay.RefreshLayout();
		}

		public void SetupButtonDisplay(Vector2 origin)
		{
			// This replaces any existing display. Here only the Accept and Cancel buttons get
			// labels, "mnuConfirm" and "mnuBack".
			this._buttonDisplay = new ButtonDisplay(origin);
			this._buttonDisplay.SetLocID(MenuButtons.Accept, new LocID("mnuConfirm"));
			this._buttonDisplay.SetLocID(MenuButtons.Cancel, new LocID("mnuBack"));
		}

		public void StartRender()
		{
			// With a controller, the renderer is always synced, and the layout is refreshed only
			// when the display's controller differs. Without one, both fall back to
			// DefaultController and the layout is always refreshed.
			if (this._controller != null)
			{
				Renderer.Singleton.ButtonRender.CurrentController = this._controller;
				if (this._buttonDisplay != null && this._buttonDisplay.CurrentController != this._controller)
				{
					this._buttonDisplay.CurrentController = this._controller;
					this._buttonDisplay.RefreshLayout();
					return;
				}
			}
			else
			{
				Renderer.Singleton.ButtonRender.CurrentController = MenuController.DefaultController;
				if (this._buttonDisplay != null && this._buttonDisplay != null)
				{
					this._buttonDisplay.CurrentController = MenuController.DefaultController;
					this._buttonDisplay.RefreshLayout();
				}
			}
		}

		public void StopRender()
		{
		}

		protected void RenderGameObjectForHUD()
		{
			// Lets each active game object in the active scene draw its HUD part, skipping null
			// and inactive objects.
			foreach (GameObjectData gameObjectData in Scene2d.Active.GameObject2dList)
			{
				GameObject2d gameObject = gameObjectData.GameObject;
				if (gameObject != null && gameObject.Active)
				{
					gameObject.RenderHUD();
				}
			}
		}

		public virtual void Render()
		{
			this._fsm.Render();
			// Button prompts are hidden while input is disabled.
			if (this._buttonDisplay != null && !this.DisableInput)
			{
				this._buttonDisplay.Render();
			}
		}

		public virtual void RenderSecondaryView()
		{
		}

		public virtual void RenderMainHUDForCamera()
		{
		}

		public virtual void RenderOverDrapes()
		{
		}

		public virtual void RenderUnderGame()
		{
		}

		public virtual void RenderOverFade()
		{
		}

		public virtual void RenderWrapped()
		{
		}

		public virtual void WriteNetworkGameSync(BinaryWriter writer)
		{
		}

		public virtual bool ReadNetworkGameSync(BinaryReader reader)
		{
			// By default nothing is read and the result is true.
			return true;
		}

		public virtual bool ReadContextMessage(BinaryReader reader)
		{
			return true;
		}

		protected bool _paused;

		protected MenuController _controller;

		protected ButtonDisplay _buttonDisplay;

		protected FSM _fsm = new FSM();
	}
}
