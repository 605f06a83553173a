/*
 * Creates AnimationID values and supplies the animation names for a given ID, re-raising the
 * source's list-change events as its own.
 */
using System.Collections.Generic;

namespace CalteRia.Graphics.Animations
{
	public class AnimationIDProvider : CollectionIDStringProvider
	{
		public override CollectionIDString CreateID(CollectionIDString source, string id)
		{
			var ret = new AnimationID(id);

			if (source is AnimationID casted)
			{
				// Copying the sources keeps the new ID resolving against the same animation data
				// as the one it was created from.
				ret.CopySources(casted.Source, casted.SourceData);
			}

			return ret;
		}

		public override IEnumerable<string> GetValues(CollectionIDString source)
		{
			if (source != null)
			{
				source.UpdatedList += Source_UpdatedList;
				// The cast throws InvalidCastException for any source that is not an AnimationID.
				return ((AnimationID) source).GetValues();
			}
			else
			{
				return new List<string>();
			}
		}

		private void Source_UpdatedList(object sender, System.EventArgs e)
		{
			TriggerUpdateListEvent();
		}

		public override bool IsIDTypeSupported(System.Type type)
		{
			return typeof(AnimationID).IsAssignableFrom(type);
		}
	}
}
