/*
 * Tinted flash effect contract: started from a TintedFlashAnimation with a loop setting or from a
 * mode and color with optional timings, advanced by Tick with a delta time, and drawn through
 * BeginRender and EndRender or through Render.
 */
using Microsoft.Xna.Framework;
using CalteRia.Graphics.Animations;
using CalteRia.Graphics.Shaders;

namespace CalteRia.Effects
{
	public interface ITintedFlashFX
	{
		IShader Shader { get; }
		IShaderData ShaderData { get; }

		// If not holding on the last frame, allows external call Stop
		// to stop the effect.
		bool Active { get; }
		bool HasElapsed { get; }
		bool Interruptible { get; set; }
		float Timer { get; }
		float Duration { get; }

		TintedFlashLoopType LoopSetting { get; set; }

		TintedFlashAnimation Animation { get; }
		Color? FlashColor { get; }
		TintedFlashMode FlashColorMode { get; }
		float FlashColorInterval { get; }
		float FlashColorIntervalTimeVisible { get; }

		void Init();
		void Uninit();

		void Reset();
		/// <summary>
		/// The loop setting defaults to PlayOnce when omitted.
		/// </summary>
		void Start(TintedFlashAnimation animation, TintedFlashLoopType loopSetting = TintedFlashLoopType.PlayOnce);
		/// <summary>
		/// A null duration is allowed; interval and visible time default to null.
		/// </summary>
		void Start(TintedFlashMode mode, Color color, float? duration, float? interval = null, float? intervalTimeVisible = null);
		void Stop();

		void Tick(float deltaTime);
		/// <summary>
		/// The color comes back nullable alongside the mode through out parameters.
		/// </summary>
		void GetCurrentShaderParameters(out Color? color, out TintedFlashMode mode);

		bool BeginRender(Animator2d anim);
		void EndRender(bool shaderUsed);
		void Render(Animator2d anim, float priority);
	}
}
