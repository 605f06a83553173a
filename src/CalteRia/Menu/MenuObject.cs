/*
 * Base for menu elements that form a tree of child objects; changes to a parent's position,
 * initial position and render offset pass to its initialized children as deltas. Visibility is
 * inherited: an object counts as visible only when it and every ancestor are. Tick, Render,
 * RenderDebug and RenderEditor skip invisible children, while Init, Uninit and Reset reach all of
 * them. Render applies this object's forced text color and button-flash setting to the renderer
 * for itself and its subtree, then restores the previous renderer state.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using CalteRia.Attributes;
using CalteRia.Controller;
using CalteRia.Graphics;
using CalteRia.Localisation;
using static CalteRia.Attributes.GameObjectAttributes;

namespace CalteRia.Menu
{
	public class MenuObject : GameObject2d, System.ICloneable
	{
		protected const string CATEGORY_COLOR = "Color";
		protected const string CATEGORY_DISPLAY = "Display";
		protected const string CATEGORY_TEXT = "Text";

		// Properties

		public List<string> Dependencies { get; set; } = new List<string>();

		public MenuObject()
		{
		}

		public override bool IgnoreOriginPositionCheck
		{
			get
			{
				return true;
			}
		}

		public virtual bool IsMenuFocus { get; set; }

		#region FIELDS

		/// <summary>
		/// Set by SetParent, by Init for each MenuObject child and by Clone; Visible walks up the
		/// tree through it.
		/// </summary>
		MenuObject _parent;
		/// <summary>
		/// Raised only for the duration of a NonRecursivePosition write, so the Position setter
		/// skips moving children.
		/// </summary>
		bool _ignoreChildPositioning;
		bool _visible = true;

		#region Accessors

		public bool DisableButtonFlashing { get; set; }
		public bool IgnoreParentForceTextColor { get; set; }
		public override bool CanBeTreatedByCollisionManager {
			get { return false; }
		}
		public MenuObject Parent
		{
			get { return _parent; }
		}
		public virtual MenuController Controller { get; set; }
		public object Tag { get; set; }
		public Color? ForcedTextColor { get; set; }
		#endregion
		// display stuff
		Vector2 _renderOffset = Vector2.Zero;
		#endregion


		// Implement the child system
		#region GameObject2d overrides
		public Vector3 NonRecursivePosition
		{
			get { return Position; }
			set
			{
				// Moves only this object: its children keep their place, and the flag is lowered
				// again right after the write.
				_ignoreChildPositioning = true;
				Position = value;
				_ignoreChildPositioning = false;
			}
		}

		public override Vector3 Position
		{
			get { return base.Position; }
			set
			{
				// Children move by the same delta rather than taking the new value, so their
				// offsets are kept. For example, moving a parent from x 10 to 15 adds 5 to each
				// initialized child, and each child's own setter passes it further down. Every
				// child is cast to MenuObject, so all children must be MenuObjects.
				var delta = value - base.Position;
				base.Position = value;
				if (Initialized && !_ignoreChildPositioning)
				{
					foreach (var child in Children)
					{
						if (((MenuObject)child).Initialized)
							((MenuObject)child).Position += delta;
					}
				}
			}
		}

		public override Vector3 InitialPosition
		{
			get
			{
				return base.InitialPosition;
			}

			set
			{
				var delta = value - base.InitialPosition;
				base.InitialPosition = value;
				if (Initialized && !_ignoreChildPositioning)
				{
					foreach (var child in Children)
					{
						if (((MenuObject)child).Initialized)
							((MenuObject)child).InitialPosition += delta;
					}
				}
			}
		}

		public virtual Vector2 RenderOffset
		{
			get { return _renderOffset; }
			set
			{
				var delta = value - _renderOffset;
				_renderOffset = value;
				// Unlike Position, there is no flag here to stop the delta from reaching children.
				if (Initialized)
				{
					foreach (var child in Children)
					{
						if (((MenuObject)child).Initialized)
						{
							((MenuObject)child).RenderOffset += delta;
						}
					}
				}
			}
		}

		public bool Visible
		{
			// The setter stores only this object's own flag; the getter combines it with every
			// ancestor's.
			get { return _visible && (_parent == null || _parent.Visible); }
			set { _visible = value; }
		}

		#endregion


		#region Methods
		public bool SetParent(MenuObject newParent, int index = -1)
		{
			// When this object is already in the new parent's list, only the back-pointer is set,
			// and a non-negative index moves the entry to that slot; this branch returns false.
			// Init relies on it with index -1, so no reordering happens there.
			if (newParent != null && newParent.Children.Contains(this))
			{
				// already parent of that one
				_parent = newParent;
				if (index >= 0)
				{
					// Move child to proper index
					_parent.RemoveChild(this);
					_parent.AddChild(this, index);
				}
			}
			else if (CanBecomeParent(Children, newParent))
			{
				// Once the cycle check passes, the object leaves its old parent's list before
				// joining the new one at index (-1 appends); a null parent just detaches it and
				// still returns true.
				if (_parent != null)
					_parent.RemoveChild(this);
				_parent = newParent;
				if (_parent != null)
				{
					_parent.AddChild(this, index);
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Walks this object's whole subtree and fails if the proposed parent appears anywhere in
		/// it, since that would make a cycle; a null parent never matches, so detaching always
		/// passes.
		/// </summary>
		bool CanBecomeParent(List<GameObject2d> children, MenuObject parent)
		{
			foreach (GameObject2d child in children)
			{
				if (child == parent)
					return false;
				if (!CanBecomeParent(child.Children, parent))
				{
					return false;
				}
			}
			return true;
		}

		public void AddChild(MenuObject child, int index = -1)
		{
			// -1 appends; any other index goes to List.Insert and must lie between 0 and the child
			// count.
			if (index == -1)
				Children.Add(child);
			else
				Children.Insert(index, child);
		}

		public void RemoveChild(MenuObject child)
		{
			Children.Remove(child);
		}

		public override void Init()
		{
			base.Init();
			// Each MenuObject child gets this object as its parent before its own Init runs.
			foreach (GameObject2d child in Children)
			{
				if (child is MenuObject)
					((MenuObject)child).SetParent(this, -1);
				child.Init();
			}
		}

		public override void Uninit()
		{
			base.Uninit();
			foreach (GameObject2d child in Children)
			{
				child.Uninit();
			}
		}


		public override void Reset()
		{
			base.Reset();
			// Going through the RenderOffset setter also shifts the children back by the old
			// offset before they reset their own.
			RenderOffset = Vector2.Zero;
			DisableButtonFlashing = false;
			ForcedTextColor = null;
			foreach (GameObject2d child in Children)
			{
				child.Reset();
			}
		}

		public override void Tick(float deltaTime)
		{
			base.Tick(deltaTime);
			foreach (GameObject2d child in Children)
			{
				// Children that are hidden, directly or through a hidden ancestor, are not ticked.
				if (((MenuObject)child).Visible)
					child.Tick(deltaTime);
			}
		}

		public void EndRead()
		{
		}


		public virtual void TickFocus(float deltaTime)
		{
		}

		public override void Render()
		{
			Renderer renderer = Renderer.Singleton;
			// Captures the renderer's current forced color so it can be restored after the subtree
			// draws; because the own ForcedTextColor is applied after the clear, it wins over
			// IgnoreParentForceTextColor.
			Color? forcedFontColor = renderer.ForcedTextColor;
			if (IgnoreParentForceTextColor)
				renderer.ForcedTextColor = null;
			if (ForcedTextColor != null)
				renderer.ForcedTextColor = ForcedTextColor;
			bool oldValue = Renderer.Singleton.ButtonRender.DisableButtonFlashRendering;
			if (DisableButtonFlashing)
				Renderer.Singleton.ButtonRender.DisableButtonFlashRendering = true;

			base.Render();

			foreach (GameObject2d child in Children)
			{
				if (((MenuObject)child).Visible)
					child.Render();
			}

			// Restoring here keeps this object's overrides from leaking to siblings drawn after
			// it.
			renderer.ForcedTextColor = forcedFontColor;
			Renderer.Singleton.ButtonRender.DisableButtonFlashRendering = oldValue;
		}

		public override void RenderDebug()
		{
			base.RenderDebug();
			foreach (GameObject2d child in Children)
			{
				if (((MenuObject)child).Visible)
					child.RenderDebug();
			}
		}

		#region Input/Menu action

		/// <summary>
		/// Input hooks are no-ops here; derived controls override the ones they react to.
		/// </summary>
		public virtual void SetInputDirection(Vector2 dir)
		{
		}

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

		public virtual void Accept()
		{
		}

		public virtual void Cancel()
		{
		}

		public virtual void MouseClick()
		{
		}

		public virtual void MenuActionX()
		{
		}

		public virtual void MenuActionY()
		{
		}

		public virtual void MenuPageLeft()
		{
		}

		public virtual void MenuPageRight()
		{
		}

		#endregion

		public override void RenderEditor()
		{
			base.RenderEditor();

			foreach (GameObject2d child in Children)
			{
				if (((MenuObject)child).Visible)
					child.RenderEditor();
			}
		}

		public virtual MenuObject Clone()
		{
			// Use MemberwiseClone for most members
			MenuObject newObj = (MenuObject)this.MemberwiseClone();

			// But deep copy Children and its child's parent pointer
			newObj.Children = new List<GameObject2d>();
			// The copy shares every other field with the source, reference types included, and
			// keeps the source's parent pointer. Only the child tree is rebuilt, by calling each
			// child's virtual Clone and pointing the copy back at the new parent.
			foreach (GameObject2d child in Children)
			{
				MenuObject newChild = (child as MenuObject).Clone();
				newObj.Children.Add(newChild);
				newChild._parent = newObj;
			}

			return newObj;
		}
		object System.ICloneable.Clone()
		{
			// Unlike the public Clone, this returns the plain member-wise copy, which shares the
			// source's Children list.
			return this.MemberwiseClone();
		}
		#endregion
	} // class MenuObject
} // namespace CalteRia.Menu
