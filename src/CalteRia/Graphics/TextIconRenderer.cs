/*
 * Draws small icons from an animation project so they sit on the text line of a given font. Init
 * must run first: it loads the animation data and its textures, and logs an error instead of
 * throwing if texture loading fails. Each Icon value selects an animation, and the first frame's
 * rectangle is what gets measured and drawn.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using NLog;
using CalteRia.Context;
using CalteRia.Graphics.Animations;
using CalteRia.Graphics.Font;

namespace CalteRia.Graphics
{ 
	/// <summary>
	/// Draws an icon texture aligned
	/// with the given font.
	/// </summary>
	public class TextIconRenderer
	{
		private static Logger log = LogManager.GetCurrentClassLogger(); 
        private const float LEFT_PADDING = 2;
        private const float RIGHT_PADDING = 0;
		private const string ANIM_PROJECT = @"2d\Animations\Menu\TextIcons\Texticons";
        /// <summary>
        /// The values serve directly as indices into the animation list, so their order must match
        /// the animations in the project. Count is not an icon.
        /// </summary>
        public enum Icon
        {
            Back,
            Cancel,
            Confirm,
            Hardcore,
            Leaderboard,
            Next,
            Normal,
            QuestionMark,
            StartOver,
            
            Count
        }

		private AnimatedObject2dData animData;

		#region Initialization
		public void Init()
        {
            animData = ContextManager.Singleton.LoadContent<AnimatedObject2dData>(ANIM_PROJECT);

			try
			{
				// The texture folder is the project path up to and including its last backslash,
				// here 2d\Animations\Menu\TextIcons\.
				animData.LoadTextures(ANIM_PROJECT.Substring(0, ANIM_PROJECT.LastIndexOf('\\') + 1));
			}
			catch (global::System.Exception)
			{
				log.Error("Could not load animation '{0}'", ANIM_PROJECT);
			}
        }
		#endregion

		/// <summary>
		/// Measures just the size of the icon.
		/// </summary>
		/// <returns>The icon.</returns>
		public Vector2 MeasureIcon(Icon icon)
		{
			if (icon != Icon.Count)
			{
				AnimatedObject2dData.Frame f = animData.AnimationList[(int)icon].frame[0];

				// The width adds both paddings and the height is the frame height alone, so a
				// 16x12 frame measures 18x12.
				return new Vector2(f.rect.Width + LEFT_PADDING + RIGHT_PADDING, f.rect.Height);
			}

			return Vector2.Zero;
		}



		/// <summary>
	    /// Renders an icon aligned with a font
	    /// </summary>
	    /// <param name="icon">Icon to render</param>
	    /// <param name="fontID">Font to use.</param>
	    /// <param name="position">Position.</param>
	    /// <param name="alignment">Alignment of Draw position.</param>
	    /// <param name="color">Color.</param>
	    /// <param name="priority">Priority.</param>
	    public void Render(Icon icon, int fontID, Vector2 position, Renderer.Alignment alignment, Color color, float priority)
        {
			Renderer renderer = Renderer.Singleton;
			
			AnimatedObject2dData.Frame iconFrame = animData.AnimationList[(int)icon].frame[0];

            FontInfo fontInfo = renderer.Fontmanager.GetFontInfo(fontID);

			// Lifts the icon so its bottom sits one pixel above HeightFromBaseLine minus BaseLine.
			// For example, 20 minus 4 minus a 12-pixel icon minus 1 gives y = 3.
			Vector2 iconPosition = new Vector2(LEFT_PADDING, (fontInfo.HeightFromBaseLine - fontInfo.BaseLine) - iconFrame.rect.Height - 1);
			
			// Centered shifts left by half the width using integer division (15 gives 7), and
			// Right shifts left by the full width. Any other alignment keeps only the left
			// padding.
			switch(alignment)
			{
				case Renderer.Alignment.Centered:
					iconPosition.X -= iconFrame.rect.Width / 2;
					break;

				case Renderer.Alignment.Right:
					iconPosition.X -= iconFrame.rect.Width;
					break;
			}

			renderer.DrawTexture(animData.Texture[0], iconFrame.rect, position + iconPosition, Vector2.Zero, 0, 1, SpriteEffects.None, color, priority);
		}
	}
}
