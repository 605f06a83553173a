/*
 * Resolves an animation name against the root animation data to its index, and caches that index
 * until the cache is invalidated. IsValid and GetAnimID both go through TryGetAnimID. GetValues
 * lists every animation name in the root data, in stored order.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using CalteRia.Audio;
using CalteRia.Context;

namespace CalteRia.Graphics.Animations
{
	public class AnimationID : BaseAnimationCollectionID
	{
		#region Fields

		/// <summary>
		/// Cached animation index; -1 means not yet resolved or not found.
		/// </summary>
		private int _animIndex = -1;

		#endregion

		#region Constructors

		public AnimationID() { }
		public AnimationID(string id) : base(id) { }

		#endregion

		#region Properties

		/// <summary>
		/// Returns true if this ID refers to a valid animation (base requirement:
		/// source file must exist and the name be present in the animation)
		/// </summary>
		[XmlIgnore] public bool IsValid
		{
			get
			{
				if (IsEmpty)
					return false;

				int _;
				return TryGetAnimID(out _);
			}
		}

		#endregion

		#region Methods

		public override void InvalidateCache()
		{
			base.InvalidateCache();
			// Clearing the cached index makes the next TryGetAnimID look the name up again against
			// the current root data.
			_animIndex = -1;
		}

		public bool TryGetAnimID(out int animID)
		{
			animID = -1;
			if (!IsEmpty)
			{
				if (_animIndex == -1)
				{
					var ad = GetRootAnimationData();
					if (ad != null && ad.AnimationIndexesByName.TryGetValue(ID, out _animIndex))
					{
						animID = _animIndex;
						return true;
					}

					// A failed TryGetValue leaves 0 in the cache field, so it is reset to -1;
					// otherwise the next call would report index 0 as found. A miss is not cached,
					// so each call retries the lookup.
					_animIndex = -1;
					return false;
				}
				else
				{
					animID = _animIndex;
					return true;
				}
			}

			return false;
		}

		public int GetAnimID()
		{
			// Returns -1 when the ID is empty or the name is not found.
			TryGetAnimID(out var ret);
			return ret;
		}

		public override List<string> GetValues()
		{
			var ret = new List<string>();

			var ad = GetRootAnimationData();
			if (ad != null)
			{
				foreach (var anim in ad.Animations)
				{
					ret.Add(anim.Name);
				}
			}

			return ret;
		}

		#endregion

		#region Overrides

		public override string ToString()
		{
			// Shows the cached index, which is -1 until resolved, e.g. "Walk (3)".
			return $"{(string.IsNullOrEmpty(ID) ? "<no id>" : ID)} ({_animIndex})";
		}

		#endregion
	}
}
