/*
 * Runs a looping menu carousel: it holds a list of CarouselPart items and draws a window of them
 * around the selected one, laid out along one axis. A directional press picks the next non-hidden
 * part with GetNextPartID, stores it as the pending selection and sets a scroll direction. Tick
 * then slides every drawn part by a growing offset until it passes one part's size plus spacing,
 * and FinishCarouselScroll commits the pending index. Committing goes through SelectedIndex, which
 * raises SelectionChanged until the next Tick and refreshes each part's selected or unselected
 * animation. In editor mode, changing the animation paths, the simulated item count or the
 * thresholds rebuilds placeholder parts for preview.
 */
using Microsoft.Xna.Framework;
using CalteRia.Audio;
using CalteRia.Attributes;
using CalteRia.Context;
using CalteRia.Graphics.Animations;
using CalteRia.Graphics.Font;
using CalteRia.Graphics;
using static CalteRia.Graphics.Renderer;
using CalteRia.Helper;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace CalteRia.Menu.Control
{
	public class CarouselControl : MenuObject
	{
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
		[Category("Editor")]
		[Description("Selected Background animation ID. Only for Editor preview.")]
		public AnimationID BackgroundSelectedAnim { get; set; } = new AnimationID();
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
		[Category("Instance")]
		[Description("Draw Overlay text 1 with this font.")]
		public FontID OverlayTextFont1 { get; set; } = new FontID();


		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
		[Category("Instance")]
		[Description("When the item is not selected render the overlay text")]
		public bool DrawOverlayTextWhenUnselected { get; set; } = true;


		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
		[Category("Editor")]
		[Description("Unselected Background animation ID. Only for Editor preview.")]
		public AnimationID BackgroundUnselectedAnim { get; set; } = new AnimationID();
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
		[Category("Instance")]
		[Description("Overlay offset position relative to Background. See OverlayUseAnchor.")]
		public Vector2 OverlayOffset { get; set; } = Vector2.Zero;
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
		[Category("Instance")]
		[Description("Overlay text 1 offset position relative to Overlay.")]
		public Vector2 OverlayTextOffset1 { get; set; } = Vector2.Zero;
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
		[Category("Instance")]
		[Description("Overlay text 2 offset position relative to Overlay.")]
		public Vector2 OverlayTextOffset2 { get; set; } = Vector2.Zero;
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
		[Category("Instance")]
		[Description("Overlay text 1 color.")]
		public Color OverlayTextColor1 { get; set; } = Color.White;
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
		[Category("Instance")]
		[Description("Overlay text 1 color, unselected.")]
		public Color OverlayTextUnselectedColor1 { get; set; } = Color.White;

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
		[Category("Instance")]
		[Description("Overlay text 1 color.")]
		public Color OverlayOutlineTextColor1 { get; set; } = Color.Black;

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
		[Category("Instance")]
		[Description("Overlay text 1 color, unselected.")]
		public Color OverlayOutlineTextUnselectedColor1 { get; set; } = Color.Black;
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
		[Category("Instance")]
		[Description("Draw Overlay text 2 with this font.")]
		public FontID OverlayTextFont2 { get; set; } = new FontID();
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
		[Category("Instance")]
		[Description("Overlay text 2 color.")]
		public Color OverlayTextColor2 { get; set; } = Color.White;
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
		[Category("Instance")]
		[Description("Overlay text 2 color, unselected.")]
		public Color OverlayTextUnselectedColor2 { get; set; } = Color.White;
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
		[Category("Instance")]
		[Description("Overlay text 2 color.")]
		public Color OverlayOutlineTextColor2 { get; set; } = Color.Black;

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
		[Category("Instance")]
		[Description("Overlay text 2 color, unselected.")]
		public Color OverlayOutlineTextUnselectedColor2 { get; set; } = Color.Black;
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
		[Category("Instance")]
		[Description("Distance between carousel parts.")]
		public Vector2 DistanceBetweenParts { get; set; } = Vector2.Zero;
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
		[Category("Instance")]
		[Description("Orientation of the carousel's selection, ")]
		public bool IsHorizontal { get; set; } = true;
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
		[Category("Instance")]
		[Description("Speed of the scrolling")]
		public float MovementSpeed { get; set; } = 100.0f;
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
		[Category("Instance")]
		[Description("Sound to play when scrolling.")]
		public SoundID MoveSound { get; set; } = new SoundID();
		/// <summary>
		/// Tint per distance from the selection, used by Render: entry 0 is the selected part,
		/// entry k is k steps away, and the last entry covers anything farther. When empty, parts
		/// keep their own RenderColor and SetAlpha has no visible effect.
		/// </summary>
		public List<Color> RenderColorFromSelection { get; set; } = new List<Color>();
		private string _backgroundAnimPath;
		[AnimationPath]
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
		[Category("Instance")]
		[Description("Background animation path")]
		public string BackgroundAnimPath
		{
			get => _backgroundAnimPath;
			set
			{
				_backgroundAnimPath = value;
				// The rebuild is skipped while serializing, so loading a saved control does not
				// rebuild the placeholder parts once for every property it assigns.
				if(ContextManager.Singleton.EditorMode && !ContextManager.Singleton.Serializing)
				{
					UpdatePartsToShowEditor();
				}
			}
		}

		private string _overlayAnimPath;
		[AnimationPath]
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
		[Category("Instance")]
		[Description("Overlay animation path")]
		public string OverlayAnimPath
		{
			get => _overlayAnimPath;
			set
			{
				_overlayAnimPath = value;
				// Only the first placeholder's overlay is reloaded here; RenderEditor pushes the
				// path to all parts on its next call.
				if((ContextManager.Singleton.EditorMode) && _parts.Count>0)
				{
					_parts[0].Overlay.AnimationSetPath = _overlayAnimPath;
					_parts[0].Overlay.Init();
				}
				if (ContextManager.Singleton.EditorMode && !ContextManager.Singleton.Serializing)
				{
					UpdatePartsToShowEditor();
				}
			}
		}

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
		[Category("Editor")]
		[Description("Text alignement for overlay text 1.")]
		public Alignment OverlayText1Alignement { get; set; }
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
		[Category("Editor")]
		[Description("Text alignement for overlay text 2.")]
		public Alignment OverlayText2Alignement { get; set; }


		/// <summary>
		/// Target index of a scroll in progress; SelectedIndex catches up to it when the scroll
		/// finishes, or at once on a second press.
		/// </summary>
		private int _desiredSelectionIndex = 0;
		private int _selectionIndex = 0;
		/// <summary>
		/// 0 when idle, +1 while parts slide toward the positive axis (Left or Up press), -1 toward
		/// the negative axis (Right or Down press).
		/// </summary>
		private int _scrollingDir = 0;
		private List<CarouselPart> _parts = new List<CarouselPart>();
		/// <summary>
		/// Slide added to every part's position while scrolling; reset to zero when the scroll is
		/// committed.
		/// </summary>
		private Vector2 _scrollingOffset = Vector2.Zero;
		/// <summary>
		/// Set by Tick once the slide has covered a full step; Tick then commits the scroll.
		/// </summary>
		private bool _hasShiftedParts = false;
		private int _carouselItemThreshold = 3;
		private int _caroulselPartsShownMinimum = 3;

		/// <summary>
		/// Multiplier for the colors taken from RenderColorFromSelection; Init and Reset restore it
		/// to 1.
		/// </summary>
		public float _alphaPercent = 1.0f;
		private int _numberOfItemsToSimulate = 3;
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
		[Category("Editor")]
		[Description("Simulates how many items there are in the carousel. Only for Editor preview.")]
		public int NumberOfItemsToSimulate { get => _numberOfItemsToSimulate;
			set {
				_numberOfItemsToSimulate = value;
				if (ContextManager.Singleton.EditorMode && !ContextManager.Singleton.Serializing)
				{
					UpdatePartsToShowEditor();
				}
			}
			}

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
		[Category("Instance")]
		[Description("Does the overlay use an Anchor in the Background anim (anchor 0) or does it use the offset?")]
		public bool OverlayUseAnchor { get; set; }
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
		[Category("Instance")]
		[Description("Hide the background.")]
		public bool HideOverlayBackground { get; set; }
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
		[Category("Instance")]
		[Description("Case of Overlay text 1")]
		public TextCase OverlayTextCase1 { get; set; }
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
		[Category("Instance")]
		[Description("Case of Overlay text 2")]
		public TextCase OverlayTextCase2 { get; set; }
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
		[Category("Instance")]
		[Description("How many carousel items it takes to become an actual carousel that moves parts when selection changes + shows repeated items on either side; below that threshold, there is no movement.")]
		public int CarouselItemThreshold {
			get => _carouselItemThreshold;
			set
			{
				_carouselItemThreshold = value;
				if (ContextManager.Singleton.EditorMode && !ContextManager.Singleton.Serializing)
				{
					UpdatePartsToShowEditor();
				}
				// Raising the threshold also raises the number of shown parts, so the window is
				// never smaller than the threshold.
				CarouselPartsShownMinimum = Math.Max(CarouselPartsShownMinimum, CarouselItemThreshold);
			}
		}
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
		[Category("Instance")]
		[Description("How many parts are shown on the carousel.")]
		public int CarouselPartsShownMinimum { 
			get => _caroulselPartsShownMinimum;
			set
			{
				// Clamped so the shown count is never below CarouselItemThreshold; for example, a
				// threshold of 3 turns a request for 2 into 3.
				_caroulselPartsShownMinimum = Math.Max(value, CarouselItemThreshold);
				if (ContextManager.Singleton.EditorMode && !ContextManager.Singleton.Serializing)
				{
					UpdatePartsToShowEditor();
				}
			}
		}

		public List<CarouselPart> AnimatedElements { get => _parts; }
		public Rectangle CarouselBounds { get; set; }

		public bool IsScrolling => _scrollingDir != 0;

		/// <summary>
		/// Below the threshold, Tick commits selection changes at once instead of sliding the
		/// parts.
		/// </summary>
		public bool IsCarousel => _parts.Count >= CarouselItemThreshold;
		public List<CarouselPart> Parts => _parts;

		public bool AllowSelectingDisabledHidden { get; set; }

		/// <summary>
		/// Assigning the current value again still refreshes animations if SelectionChanged is
		/// already set this frame, because the flag is only cleared at the start of Tick.
		/// </summary>
		public int SelectedIndex
		{
			get => _selectionIndex;
			set
			{
				int oldIndex = _selectionIndex;
				_selectionIndex = value;
				if (oldIndex != _selectionIndex)
				{
					SelectionChanged = true;
				}
				if (SelectionChanged)
				{
					UpdateParts();
				}
			}
		}

		public bool SelectionChanged
		{ get; private set; }

		/// <summary>
		/// Returns null when there are no parts; otherwise the part at the committed index, not the
		/// pending scroll target.
		/// </summary>
		public CarouselPart SelectedInfo
		{
			get
			{
				if (_parts.Count <= 0)
				{
					return null;
				}
				return _parts[SelectedIndex];
			}
		}

		public override void Init()
		{
			_alphaPercent = 1.0f;
			base.Init();
		}

		/// <summary>
		/// Reset reapplies the selected and unselected animations, since base.Reset may have
		/// restored the parts' animators.
		/// </summary>
		public override void Reset()
		{
			_alphaPercent = 1.0f;
			base.Reset();
			UpdateParts();
		}

		public override void Uninit()
		{
			base.Uninit();
			_parts.Clear();
		}

		/// <summary>
		/// UpdateAnimations is passed the control's OverlayUseAnchor and OverlayOffset, so each
		/// part follows the configured overlay placement.
		/// </summary>
		private void UpdateParts()
		{
			for (int i = 0; i < _parts.Count; i++)
			{
				_parts[i].UpdateAnimations(i == _selectionIndex, OverlayUseAnchor, OverlayOffset);
			}
		}

		/// <summary>
		/// SelectionChanged is cleared before anything else, so it reports only the changes made
		/// since the last Tick started, including changes made during this one.
		/// </summary>
		public override void Tick(float deltaTime)
		{
			SelectionChanged = false;
			base.Tick(deltaTime);
			for (int i = 0; i < _parts.Count; i++)
			{
				_parts[i].Tick(i == SelectedIndex, false, deltaTime);
			}

			if (_scrollingDir != 0)
			{
				// With too few parts the carousel does not move, so the pending selection is
				// committed on the first Tick after the press.
				if(_parts.Count < CarouselItemThreshold)
				{
					//do nothing because there isn't enough parts and so these don't move
					SelectedIndex = _desiredSelectionIndex;
					_scrollingDir = 0;
					return;
				}
				else if(_scrollingDir != 0)
				{
					Vector2 dir = (IsHorizontal ? Vector2.UnitX : Vector2.UnitY) * _scrollingDir;
					
					_scrollingOffset += (dir) * MovementSpeed * deltaTime;
					// One step is the first part's size plus spacing along the axis; for a width
					// of 100 and spacing of 20 the target is 120, which at MovementSpeed 100 and a
					// 0.016 s frame takes about 75 ticks.
					var targetOffset = dir * (_parts[0].Size + DistanceBetweenParts);
					bool reached = false;
					// The comparison of squared lengths works because the offset and the target
					// point the same way; the step is only complete once the offset strictly
					// exceeds the target.
					if (_scrollingOffset.LengthSquared() > targetOffset.LengthSquared())
					{
						reached = true;
					}

					if (reached)
					{
						_hasShiftedParts = true;
					}
				}
				if(_hasShiftedParts){
					FinishCarouselScroll();
				}
			}
		}

		/// <summary>
		/// Commits the pending index through SelectedIndex, so SelectionChanged and the animation
		/// refresh fire, then returns the control to idle.
		/// </summary>
		private void FinishCarouselScroll()
		{
			SelectedIndex = _desiredSelectionIndex;
			_scrollingOffset = Vector2.Zero;
			_scrollingDir = 0;
		}

		/// <summary>
		/// Steps from startFrom in direction dir with wraparound and skips hidden parts, but not
		/// disabled ones. For example, with 4 parts, startFrom 3 and dir +1, it tries 0, then 1 if
		/// 0 is hidden. If every probe, at most Count + 2, finds a hidden part, it returns
		/// startFrom unchanged.
		/// </summary>
		private int GetNextPartID(int startFrom, int dir)
		{
			int skipLimit = _parts.Count+1;
			int next = startFrom + (dir);

			while (skipLimit >= 0)
			{
				if (next < 0)
				{
					next = _parts.Count - 1;
				}
				else if(next >= _parts.Count)
				{
					next = 0;
				}

				if (_parts[next].Hidden == false)
				{
					return next;
				}

				next += dir;
				if(skipLimit>=0) skipLimit--;
			}
			return startFrom;
		}

		/// <summary>
		/// Draws CarouselPartsShownMinimum parts: first the selected part and the parts after it
		/// toward the positive axis, up to the midpoint, then the parts before it toward the
		/// negative axis. Each part's position is set and the part is rendered in the same
		/// iteration, so a part can appear more than once when there are fewer parts than slots.
		/// </summary>
		public override void Render()
		{
			base.Render();
			if(CarouselItemThreshold > 0 && _parts.Count > 0)
			{
				int iteration = CarouselPartsShownMinimum;
				int currentIteration = 0;
				// Math.Round rounds halves to even: 3 slots give a midpoint of 2, and 5 slots also
				// give 2. With 5 slots the steps drawn are 0, +1, +2, -1, -2; with 3 slots they
				// are 0, +1, +2 and none on the negative side.
				int midPoint = (int)Math.Round((float)(CarouselPartsShownMinimum * 0.5f));
				int startIndex = SelectedIndex;
				Vector2 offset = Vector2.Zero;
				Vector2 dirVector = IsHorizontal ? Vector2.UnitX : Vector2.UnitY;

				while (iteration > 0)
				{
					// Past the midpoint the offset moves back one step before drawing, so the
					// first part on the negative side lands one step before the selection.
					if (currentIteration > midPoint)
					{
						offset -= dirVector * (_parts[startIndex].Size + DistanceBetweenParts);
					}

					_parts[startIndex].Position2D = offset;
					_parts[startIndex].UpdatePosition(Position2D + _scrollingOffset);
					if (RenderColorFromSelection.Count > 0)
					{
						// On the negative side the distance restarts at 1. With 5 slots,
						// iterations 0 to 4 use colors 0, 1, 2, 1 and 2, clamped to the last
						// entry.
						int color_index = currentIteration;
						if (currentIteration > midPoint)
						{
							color_index -= midPoint;
						}
						var finalcolor = RenderColorFromSelection[Math.Min(color_index, RenderColorFromSelection.Count - 1)];
						
						_parts[startIndex].RenderColor = finalcolor * _alphaPercent;
					}
					// A part is drawn as selected only when no scroll is in progress, so the
					// selected look drops during the slide.
					_parts[startIndex].Render(Position2D + _scrollingOffset, _scrollingDir == 0 ? SelectedIndex == startIndex : false, Alignment.Left, GetRenderPriority());
					if (currentIteration < midPoint)
					{
						offset += dirVector * (_parts[startIndex].Size + DistanceBetweenParts);
					}

					currentIteration++;
					// Once the positive side is done, the walk restarts from the selection with a
					// zero offset and moves backward.
					if (currentIteration == midPoint + 1)
					{
						offset = Vector2.Zero;
						startIndex = SelectedIndex;
					}

					startIndex = GetNextPartID(startIndex, currentIteration>midPoint ? -1:1);
					iteration--;
				}
			}
		}

		/// <summary>
		/// On every call the control's editor animation IDs, overlay placement and overlay path are
		/// pushed into every part, and each overlay is reinitialized. The 20x20 pink box marks a
		/// control with no parts, and the 1x1 white mark always shows its origin.
		/// </summary>
		public override void RenderEditor()
		{
			base.RenderEditor();
			if (_parts.Count > 0)
			{
				bool requiresUpdate = false;
				foreach (var part in _parts)
				{
					part.SelectedAnimID.ID = BackgroundSelectedAnim.ID;
					part.UnselectedAnimID.ID = BackgroundUnselectedAnim.ID;
					part.OverlayOffset = OverlayOffset;
					part.OverlayUseAnchor = OverlayUseAnchor;
					part.Overlay.AnimationSetPath = _overlayAnimPath;
					part.Overlay.Init();

				}
				if (requiresUpdate)
					UpdatePartsToShowEditor();
			}
			else
			{
				var area = new Rectangle((int)Position.X, (int)Position.Y, 20, 20);
				Renderer.Singleton.DrawBox(area, Color.Pink);
			}
			Renderer.Singleton.DrawRectangle(new Rectangle((int)Position.X, (int)Position.Y, 1, 1), Color.White);
		}

		/// <summary>
		/// Clears any pending scroll target as well, so the next press steps from index 0.
		/// </summary>
		public void ResetSelection()
		{
			_desiredSelectionIndex = 0;
			SelectedIndex = 0;
		}

		/// <summary>
		/// CarouselBounds is recomputed only here, from the parts' current frame rectangles; moving
		/// the control later does not update it.
		/// </summary>
		public void Add(CarouselPart part)
		{
			_parts.Add(part);
			CarouselBounds = GetSelectionZone();
			UpdateParts();
		}

		/// <summary>
		/// Disabled parts are still reachable by GetNextPartID; ValidateSelection is what moves the
		/// selection off them.
		/// </summary>
		public void SetItemDisabled(int index, bool disabled)
		{
			_parts[index].Disabled = disabled;
			UpdateParts();
		}

		/// <summary>
		/// When the current part is disabled or hidden and that is not allowed, scans forward with
		/// wraparound for the first part that is both enabled and visible. It selects that part and
		/// returns true; it returns false if the selection was acceptable or no such part exists.
		/// </summary>
		public bool ValidateSelection()
		{
			if (!AllowSelectingDisabledHidden)
			{
				if (SelectedInfo.Disabled || SelectedInfo.Hidden)
				{
					// Count probes starting one past the selection reach every part, with the
					// selection itself checked last.
					int max_iterations = Parts.Count;
					int next = SelectedIndex + 1;
					while (max_iterations > 0)
					{
						if (next >= Parts.Count)
						{
							next = 0;
						}

						if (Parts[next].Disabled == false && Parts[next].Hidden == false)
						{
							SelectedIndex = next;
							return true;
						}

						next++;
						max_iterations--;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Takes effect on the next Render, and only for parts tinted from
		/// RenderColorFromSelection.
		/// </summary>
		public void SetAlpha(float alpha)
		{
			_alphaPercent = alpha;
		}


		/// <summary>
		/// Vertical counterpart of PressedLeft: it moves back one visible part and slides toward
		/// the positive Y axis. Horizontal carousels ignore it apart from the base call.
		/// </summary>
		public override void PressedUp()
		{
			base.PressedUp();
			if (!IsHorizontal)
			{
				// A press during a scroll first commits the pending target, so the next step is
				// taken from where the previous scroll was heading.
				if (_scrollingDir != 0)
				{
					SelectedIndex = _desiredSelectionIndex;
				}
				_desiredSelectionIndex = GetNextPartID(SelectedIndex, -1);
				// A second press during a scroll skips the animation: FinishCarouselScroll commits
				// the new target at once and leaves the control idle.
				if( _scrollingDir != 0) {
					FinishCarouselScroll();
					_hasShiftedParts = true;
				}else {
					_scrollingDir = 1;
					_hasShiftedParts = false;
				}
				AudioManagerBase.Singleton.PlaySound(MoveSound, -1);
			}
		}

		/// <summary>
		/// Vertical counterpart of PressedRight: it moves forward one visible part and slides
		/// toward the negative Y axis.
		/// </summary>
		public override void PressedDown()
		{
			base.PressedDown();
			if (!IsHorizontal)
			{
				if (_scrollingDir != 0)
				{
					SelectedIndex = _desiredSelectionIndex;
				}
				_desiredSelectionIndex = GetNextPartID(SelectedIndex, 1);
				if (_scrollingDir != 0) {
					FinishCarouselScroll();
					_hasShiftedParts = true;
				}else
				{
					_scrollingDir = -1;
					_hasShiftedParts = false;
				}
				AudioManagerBase.Singleton.PlaySound(MoveSound, -1);
			}
		}

		/// <summary>
		/// Selects the previous visible part. The slide goes toward +X because Render draws that
		/// part one step before the selection, so moving everything by +X brings it to the center.
		/// </summary>
		public override void PressedLeft()
		{
			base.PressedLeft();
			if (IsHorizontal)
			{
				if(_scrollingDir != 0)
				{
					SelectedIndex = _desiredSelectionIndex;
				}
				_desiredSelectionIndex = GetNextPartID(SelectedIndex, -1);
				if (_scrollingDir != 0) {
					FinishCarouselScroll();
					_hasShiftedParts = true;
				}else {
					_scrollingDir = 1;
					_hasShiftedParts = false;
				}
				AudioManagerBase.Singleton.PlaySound(MoveSound, -1);
			}
		}

		/// <summary>
		/// Selects the next visible part, which Render draws one step after the selection, so the
		/// slide goes toward -X.
		/// </summary>
		public override void PressedRight()
		{
			base.PressedRight();
			if (IsHorizontal)
			{
				if(_scrollingDir != 0)
				{
					SelectedIndex = _desiredSelectionIndex;
				}
				_desiredSelectionIndex = GetNextPartID(SelectedIndex, 1);
				if (_scrollingDir != 0) {
					FinishCarouselScroll();
					_hasShiftedParts = true;
				}else {
					_scrollingDir = -1;
					_hasShiftedParts = false;
				}
				AudioManagerBase.Singleton.PlaySound(MoveSound, -1);
			}
		}

		/// <summary>
		/// Rebuilds NumberOfItemsToSimulate placeholder parts with fixed text; each Add also
		/// recomputes CarouselBounds and refreshes the animations.
		/// </summary>
		private void UpdatePartsToShowEditor()
		{
			_parts.Clear();
			while (_parts.Count < NumberOfItemsToSimulate)
			{
				var dummyPart = new CarouselPart(this, _backgroundAnimPath);
				dummyPart.SelectedAnimID.ID = BackgroundSelectedAnim.ID;
				dummyPart.UnselectedAnimID.ID = BackgroundUnselectedAnim.ID;
				dummyPart.OverlayTextControl1.OverrideString = "OverlayText1";
				dummyPart.OverlayTextControl2.OverrideString = "OverlayText2";
				Add(dummyPart);
			}

			// The editor animation IDs take the first placeholder's background as their Source.
			if (_parts.Count > 0)
			{
				_parts[0].Background.AnimationSetPath = _backgroundAnimPath;
				_parts[0].Background.Init();
				BackgroundSelectedAnim.Source = _parts[0].Background;
				BackgroundUnselectedAnim.Source = _parts[0].Background;
				
			}
		}

		/// <summary>
		/// Starts from a 20x20 box at the control's position and grows it to include each part's
		/// current frame rectangle, so the zone is never smaller than that box.
		/// </summary>
		public override Rectangle GetSelectionZone()
		{
			if(_parts.Count>0)
			{
				var baseRect = new Rectangle((int)Position.X, (int)Position.Y, 20, 20);
				foreach (var part in _parts)
				{
					baseRect = Rectangle.Union(baseRect, part.GetSelectionZone());
				}
				return baseRect;
			}
			return new Rectangle((int)Position.X, (int)Position.Y, 20, 20);
		}

		/// <summary>
		/// One carousel entry: a background animator, an optional overlay animator placed on the
		/// background, and two text controls drawn over the overlay. Position2D holds the slot
		/// offset assigned by the carousel's Render.
		/// </summary>
		public class CarouselPart : SelectionItem
		{
			public bool OverlayUseAnchor { get; set; }
			public Vector2 OverlayOffset { get; set; } = Vector2.Zero;

			public CalteRia.Graphics.Animations.Animator2d Background { get; } = new CalteRia.Graphics.Animations.Animator2d();
			public CalteRia.Graphics.Animations.Animator2d Overlay { get; } = new CalteRia.Graphics.Animations.Animator2d();
			public CarouselControl Parent { get; set; }

			public MenuTextControl OverlayTextControl1 { get; } = new MenuTextControl();
			public MenuTextControl OverlayTextControl2 { get; } = new MenuTextControl();
			/// <summary>
			/// Routes to the background when it has animation data, otherwise to the overlay,
			/// matching how Size and GetSelectionZone choose their animator.
			/// </summary>
			public int PaletteID
			{
				get
				{
					if (Background.AnimationData != null)
					{
						return Background.CurrentShaderPaletteIndex;
					}
					else
					{
						return Overlay.CurrentShaderPaletteIndex;
					}
				}
				set
				{
					if (Background.AnimationData != null)
					{
						Background.CurrentShaderPaletteIndex = value;
					}
					else
					{
						Overlay.CurrentShaderPaletteIndex = value;
					}
				}
			}
			public bool Visible { get; set; } = true;

			public AnimationID SelectedAnimID { get; set; } = new AnimationID();
			public AnimationID UnselectedFarAnimID { get; set; } = new AnimationID();
			public AnimationID UnselectedAnimID { get; set; } = new AnimationID();
			public AnimationID DisabledAnimID { get; set; } = new AnimationID();
			public Color RenderColor { get; set; } = Color.White;

			/// <summary>
			/// Fonts, case, alignment and render priority are copied from the parent at
			/// construction, so later changes to those parent properties do not reach existing
			/// parts.
			/// </summary>
			public CarouselPart(CarouselControl parent, string animationPath)
			{
				Background.AnimationSetPath = animationPath;
				Background.Init();
				Parent = parent;

				OverlayTextControl1.TextFont = Parent.OverlayTextFont1;
				OverlayTextControl1.Case = Parent.OverlayTextCase1;
				OverlayTextControl1.TextAlignement = Parent.OverlayText1Alignement;
				OverlayTextControl1.RenderPriority = Parent.RenderPriority;

				OverlayTextControl2.TextFont = Parent.OverlayTextFont2;
				OverlayTextControl2.Case = Parent.OverlayTextCase2;
				OverlayTextControl2.TextAlignement = Parent.OverlayText2Alignement;
				OverlayTextControl2.RenderPriority = Parent.RenderPriority;
			}

			/// <summary>
			/// Parts are always ticked as not hovered.
			/// </summary>
			public override void Tick(bool selected, bool hovered, float deltaTime)
			{
				base.Tick(selected, hovered, deltaTime);
				Background.Tick(deltaTime);
				Overlay.Tick(deltaTime);
			}
			public Rectangle GetSelectionZone()
			{
				if (Background.AnimationData != null)
				{
					return Background.GetCurrentFrameRect(true);
				}
				return Overlay.GetCurrentFrameRect(true);
			}

			/// <summary>
			/// When the overlay has data, it is the overlay that switches animation, and only then
			/// are the anchor and offset stored; otherwise the background switches. An empty ID
			/// leaves the current animation playing.
			/// </summary>
			public void UpdateAnimations(bool isSelected, bool useAnchor = false, Vector2 overlayOffset = new Vector2())
			{
				if (Overlay.AnimationData != null)
				{
					if (isSelected)
					{
						if (!string.IsNullOrEmpty(SelectedAnimID.ID))
						{
							Overlay.CurrentAnimationName = SelectedAnimID.ID;
						}
					}
					else
					{
						if (!string.IsNullOrEmpty(UnselectedAnimID.ID))
						{
							Overlay.CurrentAnimationName = UnselectedAnimID.ID;
						}
					}
					OverlayUseAnchor = useAnchor;
					OverlayOffset = overlayOffset;
				}
				else if (Background.AnimationData != null)
				{
					if (isSelected)
					{
						if (!string.IsNullOrEmpty(SelectedAnimID.ID))
						{
							Background.CurrentAnimationName = SelectedAnimID.ID;
						}
					}
					else
					{
						if (!string.IsNullOrEmpty(UnselectedAnimID.ID))
						{
							Background.CurrentAnimationName = UnselectedAnimID.ID;
						}
					}
				}
			}
			/// <summary>
			/// Uses the current frame, so an animation whose frames change size also changes the
			/// spacing and the scroll step.
			/// </summary>
			public Vector2 Size
			{
				get
				{
					if (Background.AnimationData != null)
						return Background.GetCurrentFrameRect(true).Size();
					else return Overlay.GetCurrentFrameRect(true).Size();
				}
			}
			/// <summary>
			/// The background goes to the carousel position plus this part's slot offset. A ready
			/// overlay goes to the background's anchor 0 or to the background position plus
			/// OverlayOffset.
			/// </summary>
			public void UpdatePosition(Vector2 pos)
			{

				Background.SetPosition(pos + Position2D);
				if (Overlay.Ready)
				{
					if (OverlayUseAnchor)
					{
						var anchor = Background.GetAnchorPoint(0);
						Overlay.SetPosition(anchor);
					}
					else
					{
						Overlay.SetPosition(Background.Position2D + OverlayOffset);
					}
				}
			}
			/// <summary>
			/// Does nothing beyond the base call when Visible is false.
			/// </summary>
			public override void Render(Vector2 pos, bool selected, Alignment alignment, float renderPriority)
			{
				base.Render(pos, selected, alignment, renderPriority);
				if (Visible)
				{
					// The background is drawn before the UpdatePosition call below, so its
					// position comes from the UpdatePosition call that CarouselControl.Render
					// makes just before this method.
					if (Background.AnimationData != null)
					{
						Background.AnimColor = RenderColor;
						Background.Render(renderPriority);
					}

					UpdatePosition(pos);

					if (Overlay.Ready)
					{
						// HideOverlayBackground hides only the overlay animation; the texts are
						// still drawn.
						if (!Parent.HideOverlayBackground)
						{
							Overlay.AnimColor = RenderColor;
							Overlay.Render(renderPriority);
						}

						// Both texts are placed relative to the overlay and are only drawn when
						// the overlay is ready.
						if (OverlayTextControl1.Visible)
						{
							OverlayTextControl1.Position2D = Overlay.Position2D + Parent.OverlayTextOffset1;
							OverlayTextControl1.Render();
						}
						if (OverlayTextControl2.Visible)
						{
							OverlayTextControl2.Position2D = Overlay.Position2D + Parent.OverlayTextOffset2;
							OverlayTextControl2.Render();
						}
					}
				}
			}
		}
	}
}
