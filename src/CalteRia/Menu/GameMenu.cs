/*
 * Base for menus built from MenuObject trees, which are serialized with the menu and receive its
 * Init, Reset and Uninit calls. Tick updates the visible top-level objects. Then, if there is a
 * controller and a focus and input is not disabled, it turns controller actions into calls to
 * virtual handlers; by default each handler passes the call on to the focused object, and
 * subclasses override them. Setting Focus moves the IsMenuFocus flag, and JustSwitchedFocus stays
 * true until the end of the next Render. BeginRead and BeginWrite must each be paired with their
 * End call, because together they save and restore the shared serializing scope.
 */
using Microsoft.Xna.Framework;
using NLog;
using CalteRia.Attributes;
using CalteRia.Context;
using CalteRia.Controller;
using CalteRia.Data;
using CalteRia.Graphics;
using CalteRia.Helper;
using CalteRia.Input;
using CalteRia.Player;
using CalteRia.Stages;
using CalteRia.Types;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace CalteRia.Menu
{
	[XmlInclude(typeof(Vector3))]
	[XmlInclude(typeof(Rectangle))]
	[XmlInclude(typeof(List<Vector2>))]
	[XmlInclude(typeof(List<Vector3>))]
	[XmlInclude(typeof(List<Rectangle>))]
	[XmlInclude(typeof(List<PropertyVector2>))]
	[SyrirenSerializable]
	public class GameMenu
	{
		private static Logger log = LogManager.GetCurrentClassLogger();

		public List<MenuObject> ObjectList { get; set; } = new List<MenuObject>();

		[XmlIgnore]
		public MenuController Controller { get; set; }

		private MenuObject _focusedObject;

		[XmlIgnore]
		public MenuObject Focus
		{
			get
			{
				return _focusedObject;
			}
			set
			{
				// Assigning the current object again does nothing. A change clears the old
				// object's flag, sets the new one's, raises _justSwitchedFocus and resets the
				// "Menu" action set.
				if (_focusedObject != value)
				{
					if (_focusedObject != null)
					{
						_focusedObject.IsMenuFocus = false;
					}

					_focusedObject = value;

					if (_focusedObject != null)
					{
						_focusedObject.IsMenuFocus = true;
					}
					_justSwitchedFocus = true;
					InputActionManager.Singleton.GetActionSet("Menu").Reset();
				}
			}
		}

		/// <summary>
		/// This is true from a focus change until the end of the next Render call.
		/// </summary>
		bool _justSwitchedFocus = false;

		[XmlIgnore]
		public bool JustSwitchedFocus
		{
			get
			{
				return _justSwitchedFocus;
			}
		}

		[XmlIgnore]
		public bool DisableInput { get; set; }

		[XmlIgnore]
		public IEnumerable<GameObject2d> RecursiveObjectList
		{
			get
			{
				// Flattens each top-level object's RecursiveChildren into a single sequence;
				// GetMenuObjects, OnLanguageChanged and ResetIds all walk this sequence.
				return ObjectList.SelectMany(x => x.RecursiveChildren);
			}
		}

		public virtual void Init()
		{
			foreach (MenuObject obj in ObjectList)
			{
				obj.Init();
			}

			// In editor mode, validation runs after every object is initialised, with a log
			// created from the default validation log type.
			if (ContextManager.Singleton.EditorMode)
			{
				ContextValidator validator = new ContextValidator((IContextValidateLog)Activator.CreateInstance(Context.Context.DefaultValidationLogType));
				ValidateSetup(validator);
			}
		}

		public void Reset()
		{
			foreach (MenuObject p in ObjectList)
			{
				p.Reset();
			}
		}

		public void Uninit()
		{
			foreach (MenuObject p in ObjectList)
			{
				p.Uninit();
			}
		}

		protected virtual void PressedUp()
		{
			if (Focus != null)
			{
				Focus.PressedUp();
			}
		}

		protected virtual void PressedDown()
		{
			if (Focus != null)
			{
				Focus.PressedDown();
			}
		}

		protected virtual void PressedLeft()
		{
			if (Focus != null)
			{
				Focus.PressedLeft();
			}
		}

		protected virtual void PressedRight()
		{
			if (Focus != null)
			{
				Focus.PressedRight();
			}
		}

		protected virtual void Accept()
		{
			if (Focus != null)
			{
				Focus.Accept();
			}
		}

		protected virtual void Cancel()
		{
			if (Focus != null)
			{
				Focus.Cancel();
			}
		}

		protected virtual void MouseClick()
		{
			if (Focus != null)
			{
				Focus.MouseClick();
			}
		}

		protected virtual void MenuActionX()
		{
			if (Focus != null)
			{
				Focus.MenuActionX();
			}
		}

		protected virtual void MenuActionY()
		{
			if (Focus != null)
			{
				Focus.MenuActionY();
			}
		}

		protected virtual void FlipPageLeft()
		{
			if (Focus != null)
			{
				Focus.MenuPageLeft();
			}
		}

		protected virtual void FlipPageRight()
		{
			if (Focus != null)
			{
				Focus.MenuPageRight();
			}
		}

		public virtual void ValidateSetup(ContextValidator validator)
		{
			foreach (MenuObject obj in GetMenuObjects<MenuObject>())
			{
				obj.ValidateSetup(validator);
			}
		}

		public IEnumerable<T> GetMenuObjects<T>() where T : MenuObject
		{
			return RecursiveObjectList.OfType<T>();
		}

		/// <summary>
		/// Checks each top-level object's own name, then its descendants via GetChildObject, and
		/// returns the first match in list order, or null when nothing matches.
		/// </summary>
		public MenuObject GetMenuObjectByName(string name)
		{
			foreach (var obj in ObjectList)
			{
				if (obj.Name == name)
				{
					return obj;
				}

				MenuObject child = (MenuObject)(obj.GetChildObject(name));

				if (child != null)
				{
					return child;
				}
			}
			return null;
		}

		/// <summary>
		/// Returns null when the type name cannot be resolved. When shouldInitialize is set, Init
		/// and then Reset run after the position is set.
		/// </summary>
		public static MenuObject CreateObject(string fullName, Vector2 pos, bool shouldInitialize)
		{
			Type type = Helpers.GetType(fullName);

			if (type == null)
			{
				return null;
			}

			MenuObject obj = (MenuObject)Activator.CreateInstance(type);
			if (obj != null)
			{
				obj.Position2D = pos;

				if (shouldInitialize)
				{
					obj.Init();
					obj.Reset();
				}
			}

			return obj;
		}

		/// <summary>
		/// The counter is appended to the original name, not to the previous attempt: if "Button"
		/// and "Button1" are both taken, the result is "Button2".
		/// </summary>
		public string FindUniqueName(string name)
		{
			string currentName = name;
			int count = 1;

			while (IsNameAlreadyInUse((ObjectList.Cast<GameObject2d>()).ToList(), currentName))
			{
				currentName = name + count;
				count++;
			}

			return currentName;
		}

		/// <summary>
		/// Searches depth-first through each object's Children, returning at the first match.
		/// </summary>
		public bool IsNameAlreadyInUse(List<GameObject2d> objectList, string name)
		{
			foreach (MenuObject obj in objectList)
			{
				if (obj.Name == name)
				{
					return true;
				}

				if (IsNameAlreadyInUse(obj.Children, name))
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// An index of -1 appends the object; any other value is passed to Insert.
		/// </summary>
		public void Add(MenuObject obj, int index = -1)
		{
			if (index == -1)
			{
				ObjectList.Add(obj);
			}
			else
			{
				ObjectList.Insert(index, obj);
			}
		}

		public void Remove(MenuObject obj)
		{
			ObjectList.Remove(obj);
		}

		public virtual void OnLanguageChanged()
		{
			foreach (GameObject2d obj in RecursiveObjectList)
			{

				obj.OnLanguageChanged();

			}
		}

		public virtual void Tick(float deltaTime)
		{
			foreach (var obj in ObjectList)
			{
				if (obj.Visible)
				{
					obj.Tick(deltaTime);
				}
			}

			// Input is handled only when there is a controller, a focused object and input is
			// enabled; otherwise the focus's input direction is set to zero so that it does not
			// keep the last one.
			if (Controller != null && Focus != null && !DisableInput)
			{
				Focus.TickFocus(deltaTime);

				// The reading with the second argument set to true decides the one-off presses
				// below, while the reading with false is handed to the focus on every tick.
				Vector2 dir = Controller.GetDirection(Controller.MenuMove, true, false);
				Focus.SetInputDirection(Controller.GetDirection(Controller.MenuMove, false, false));

				// Page flips take priority over movement. A vertical and a horizontal press can
				// both fire in one tick, and a positive Y means up. Accept, Cancel and the X and Y
				// actions run only when no page or direction input fired, and then at most one of
				// them runs, in that order.
				bool executedDirInput = false;
				if (Controller.IsJustTriggered(Controller.MenuActionLB))
				{
					FlipPageLeft();
					executedDirInput = true;
				}
				else if (Controller.IsJustTriggered(Controller.MenuActionRB))
				{
					FlipPageRight();
					executedDirInput = true;
				}
				else
				{
					if (dir.Y > 0)
					{
						PressedUp();
						executedDirInput = true;
					}
					else if (dir.Y < 0)
					{
						PressedDown();
						executedDirInput = true;
					}

					if (dir.X < 0)
					{
						PressedLeft();
						executedDirInput = true;
					}
					else if (dir.X > 0)
					{
						PressedRight();
						executedDirInput = true;
					}
				}

				if (!executedDirInput)
				{
					if (Controller.IsJustTriggered(Controller.MenuAccept))
					{
						Accept();
					}
					else if (Controller.IsJustTriggered(Controller.MenuCancel))
					{
						Cancel();
					}
					else if (Controller.IsJustTriggered(Controller.MenuActionX))
					{
						MenuActionX();
					}
					else if (Controller.IsJustTriggered(Controller.MenuActionY))
					{
						MenuActionY();
					}
				}
			}
			else
			{
				if (Focus != null)
				{
					Focus.SetInputDirection(Vector2.Zero);
				}
			}

			// A mouse click counts only when a mouse is present, the settings allow it and the
			// first player uses a keyboard or touch controller. The click fires when the left
			// button is released.
			if (!Renderer.Singleton.HasNoMouse && EngineSettings.Singleton.MenuAllowMouse)
			{
				PlayerInfo localHost = PlayerManager.Singleton.Players.FirstOrDefault();
				if (localHost != null)
				{
					if (localHost.Controller.GetControllerType() == SyrirenInputType.Keyboard || localHost.Controller.GetControllerType() == SyrirenInputType.Touch)
					{
						if (InputManagerBase.Singleton.IsMouseButtonJustReleased(SyrirenMouseButton.Left))
						{
							MouseClick();
						}
					}
				}
			}
		}

		public virtual void Render()
		{
			foreach (var obj in ObjectList)
			{
				if (obj.Visible)
				{
					obj.Render();
				}
			}

			// Editor overlays are drawn only after every visible object has rendered normally.
			if (ContextManager.Singleton.EditorMode)
			{
				foreach (var obj in ObjectList)
				{
					if (obj.Visible)
					{
						obj.RenderEditor();
					}
				}
			}

			// Clearing the flag here ends the JustSwitchedFocus window that a focus change opened.
			_justSwitchedFocus = false;
		}

		public virtual void RenderDebug()
		{
			foreach (var obj in ObjectList)
			{
				if (obj.Visible)
				{
					obj.RenderDebug();
				}
			}
		}

		Attributes.GameObjectAttributes.PropertyScope _previousInstanceSetting;

		/// <summary>
		/// Saves the current scope in a single field and switches to Instance, and EndRead restores
		/// it. Because there is only one saved value, Begin and End calls must not nest.
		/// </summary>
		public void BeginRead(BinaryReader reader)
		{
			_previousInstanceSetting = SyrirenObject.SerializingScope;
			SyrirenObject.SerializingScope = Attributes.GameObjectAttributes.PropertyScope.Instance;
		}

		public void EndRead(BinaryReader reader)
		{
			SyrirenObject.SerializingScope = _previousInstanceSetting;
		}

		public void BeginWrite(BinaryWriter writer)
		{
			_previousInstanceSetting = SyrirenObject.SerializingScope;
			SyrirenObject.SerializingScope = Attributes.GameObjectAttributes.PropertyScope.Instance;
		}

		public void EndWrite(BinaryWriter writer)
		{
			SyrirenObject.SerializingScope = _previousInstanceSetting;
		}

		/// <summary>
		/// Gives every object in the flattened tree a new GUID.
		/// </summary>
		public void ResetIds()
		{
			foreach (GameObject2d obj in RecursiveObjectList)
			{
				obj.Id = GuidHelper.NewGuid();
			}
		}
	}
}
