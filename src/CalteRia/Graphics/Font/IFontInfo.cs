/*
 * Font contract: Load takes a file name, metrics give baseline, height and spacing, and every draw
 * and measure call takes a font index and a BaseController.
 */
using Microsoft.Xna.Framework;
using CalteRia.Controller;

namespace CalteRia.Graphics.Font
{
	public interface IFontInfo
	{
		void Load(string filename);

		int BaseLine { get; }
		int HeightFromBaseLine { get; }
		int Spacing { get; }

		/// <summary>
		/// The defaults, maxLinesToRender int.MaxValue and firstLineToRender 0, place no limit on
		/// lines drawn.
		/// </summary>
		void DrawText(
			Vector2 pos,
			int fontIndex,
			BaseController controller,
			string text,
			Color color,
			Color outline,
			Color gradient,
			float scale,
			float priority,
			int maxLinesToRender = int.MaxValue,
			int firstLineToRender = 0
			);

		/// <summary>
		/// Works on the text from textPosition up to textEnd; pos and textPosition are passed by
		/// ref, so the call may move them.
		/// </summary>
		void DrawTextUntilFontSwap(
			ref Vector2 pos,
			int fontIndex,
			BaseController controller,
			string text,
			ref int textPosition,
			int textEnd,
			Color color,
			Color outline,
			Color gradient,
			float scale,
			float priority,
			int maxLinesToRender = int.MaxValue,
			int firstLineToRender = 0
			);

		/// <summary>
		/// Measures only the start to end slice; the overload below measures the whole string.
		/// </summary>
		Vector2 MeasureString(int fontIndex, BaseController controller, string text, int start, int end, bool heightFromBaseline);
		Vector2 MeasureString(int fontIndex, BaseController controller, string text, bool heightFromBaseline);
		Vector2 MeasureStringUntilFontSwap(int fontIndex, BaseController controller, string text, ref int textPosition, int textEnd, bool heightFromBaseline);
		bool ContainsChar(char c);
	}
}
