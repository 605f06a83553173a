/*
 * Keeps an index into a list of positioned items and moves it on directional presses, picking the
 * item that lies most nearly in the pressed direction. Each press calls Move, which asks
 * FindNextBestSelection for a target and assigns it through Selection. That setter flags
 * HasChanged and snaps the optional "Cursor" child onto the chosen item. Tick clears HasChanged at
 * its start, so the flag reflects only changes since then. ValidateSelection moves off a disabled
 * or hidden item to the next usable one.
 */
using System;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using CalteRia.Helper;
using CalteRia.Input;
using static CalteRia.Attributes.GameObjectAttributes;

namespace CalteRia.Menu.Control
{
	public class MultiDirectionSelectionMenuControl : MenuObject
	{
		#region Properties

		public int Selection
		{
			get
			{
				return selectedItem;
			}
			set
			{
				// HasChanged is computed before the store, so assigning the current index leaves
				// it false; the index is not range-checked, and an out-of-range value leaves the
				// cursor where it was.
				HasChanged = (value != selectedItem);
				selectedItem = value;
				if (SelectedItem != null && cursor != null)
				{
					cursor.Position2D = Items[selectedItem].Position2D;
				}
			}
		}
		public System.Collections.Generic.List<SelectionItem> Items { get; set; } = new System.Collections.Generic.List<SelectionItem>();
		public float MaxMoveDistance { get; set; } = float.MaxValue;
		/// <summary>
		/// Minimum dot product between the pressed direction and the unit direction to a candidate;
		/// 0.89 admits candidates within about 27 degrees of the press.
		/// </summary>
		public float DotRestriction { get; set; } = 0.89f;
		#endregion

		MenuObject cursor;
		int selectedItem;

		public SelectionItem SelectedItem
		{
			get
			{
				if (selectedItem < 0 || selectedItem >= Items.Count)
					return null;
				return Items[selectedItem];
			}
		}

		public bool HasChanged { get; private set; }

		public MultiDirectionSelectionMenuControl()
		{
		}

		public override void Init()
		{
			base.Init();
			// The cursor is looked up by child name once, at Init; Selection moves it only when it
			// is non-null.
			cursor = (MenuObject)GetChildObject("Cursor");
		}

		public override void Reset()
		{
			base.Reset();
			Selection = 0;
		}


		public override void Tick(float deltaTime)
		{
			HasChanged = false;
			base.Tick(deltaTime);
		}
		public bool ValidateSelection()
		{
			if (SelectedItem == null)
				return false;
			if (SelectedItem.Disabled || SelectedItem.Hidden)
			{
				// Scans forward from the next index, wrapping past the end, for at most
				// Items.Count steps. For example, with 4 items, index 2 disabled and index 3
				// hidden, it settles on 0. Returns true only when it changed the selection.
				int maxIter = Items.Count;
				int newOne = Selection + 1;
				while (maxIter > 0)
				{
					if (newOne >= Items.Count)
						newOne = 0;
					if (!Items[newOne].Disabled && !Items[newOne].Hidden)
					{
						Selection = newOne;
						return true;
					}
					newOne++;
					maxIter--;
				}
			}
			return false;
		}

		int FindNextBestSelection(Vector2 dir)
		{
			SelectionItem selected = SelectedItem;
			if (selected == null)
			{
				return 0;
			}
			int selection = Selection;
			int bestSelection = -1;
			// A forward candidate must beat both 0.5 and DotRestriction; among equal dots the
			// closer one wins, and squared distances are enough for that comparison.
			float bestSelectionDot = 0.5f;
			float bestSelectionDist = 0f;

			Vector2 orig = selected.Position2D;
			int lossSelection = -1;
			float lossSelectionDist = 0;
			// The fallback tracks the most opposite item, with a dot below both -0.5 and
			// -DotRestriction, and prefers the farther one on ties. So pressing past an edge wraps
			// to the far end: in a row at x 0, 100, 200, pressing right at 200 picks the item at
			// 0.
			float lossSelectionDot = -0.5f;
			for (int newOne = 0; newOne < Items.Count; newOne++)
			{
				if (newOne != selection)
				{
					var otherItem = Items[newOne];
					if (!otherItem.Disabled && !otherItem.Hidden)
					{
						Vector2 toOther = otherItem.Position2D - orig;

						// Items farther than MaxMoveDistance are skipped for both the forward
						// choice and the wrap choice.
						if (toOther.Length() > MaxMoveDistance)
							continue;

						float toOtherDist = toOther.LengthSquared();
						float dot = SyrirenMath.Dot(SyrirenMath.NormalizedOrZero(toOther), dir);
						bool isBest = false;
						if ((dot > bestSelectionDot) && (dot > DotRestriction))
						{
							isBest = true;
						}
						else if (dot == bestSelectionDot && toOtherDist < bestSelectionDist)
						{
							isBest = true;
						}

						if (isBest)
						{
							bestSelectionDot = dot;
							bestSelectionDist = toOtherDist;
							bestSelection = newOne;
						}

						bool isLosser = false;
						if ((dot < lossSelectionDot) && (dot < -DotRestriction))
						{
							isLosser = true;
						}
						else if (dot == lossSelectionDot && toOtherDist > lossSelectionDist)
						{
							isLosser = true;
						}

						if (isLosser)
						{
							lossSelectionDot = dot;
							lossSelectionDist = toOtherDist;
							lossSelection = newOne;
						}
					}
				}
			}

			// The wrap candidate is used only when nothing lies ahead; -1 means neither was found.
			if (bestSelection == -1)
				bestSelection = lossSelection;

			return bestSelection;
		}

		public void Move(Vector2 dir)
		{
			int initialSelection = Selection;
			int newSelection = FindNextBestSelection(dir);

			// A -1 result or the same index leaves Selection untouched, so HasChanged stays false.
			if (initialSelection != newSelection && newSelection >= 0)
				Selection = newSelection;
			return;
		}

		#region Controls
		public override void PressedDown()
		{
			base.PressedDown();
			// Down maps to +Y and up to -Y, so item positions are compared with Y growing
			// downward.
			Move(new Vector2(0, 1));
		}

		public override void PressedUp()
		{
			base.PressedUp();
			Move(new Vector2(0, -1));
		}

		public override void PressedLeft()
		{
			base.PressedLeft();
			Move(new Vector2(-1, 0));
		}

		public override void PressedRight()
		{
			base.PressedRight();
			Move(new Vector2(1, 0));
		}
		#endregion

	}
} // namespace CalteRia.Menu.Control
