/*
 * Wraps a native options-container handle. Each Add overload follows the same steps: it converts a
 * managed options struct into its internal layout, passes that by reference to the native add
 * function, disposes the internal copy, and returns the native Result. Release passes the handle
 * back to the native side.
 */
using System;

namespace Epic.OnlineServices.IntegratedPlatform
{
	public sealed class IntegratedPlatformOptionsContainer : Handle
	{
		public IntegratedPlatformOptionsContainer()
		{
		}

		public IntegratedPlatformOptionsContainer(IntPtr innerHandle)
			: base(innerHandle)
		{
		}

		public Result Add(ref IntegratedPlatformOptionsContainerAddOptions inOptions)
		{
			// The internal copy lives only for this call. Dispose runs after the native call so
			// that the converted data stays valid while native code reads it.
			IntegratedPlatformOptionsContainerAddOptionsInternal inOptionsInternal = default(IntegratedPlatformOptionsContainerAddOptionsInternal);
			inOptionsInternal.Set(ref inOptions);
			Result result = Bindings.EOS_IntegratedPlatformOptionsContainer_Add(base.InnerHandle, ref inOptionsInternal);
			Helper.Dispose<IntegratedPlatformOptionsContainerAddOptionsInternal>(ref inOptionsInternal);
			return result;
		}

		public void Release()
		{
			Bindings.EOS_IntegratedPlatformOptionsContainer_Release(base.InnerHandle);
		}

		/// <summary>
		/// This is the Windows Steam variant. It uses the same convert, call and dispose order, but
		/// goes through WindowsBindings with its own internal options type.
		/// </summary>
		public Result Add(ref WindowsSteamIntegratedPlatformOptionsContainerAddOptions inOptions)
		{
			WindowsSteamIntegratedPlatformOptionsContainerAddOptionsInternal inOptionsInternal = default(WindowsSteamIntegratedPlatformOptionsContainerAddOptionsInternal);
			inOptionsInternal.Set(ref inOptions);
			Result result = WindowsBindings.EOS_IntegratedPlatformOptionsContainer_Add_WindowsSteam(base.InnerHandle, ref inOptionsInternal);
			Helper.Dispose<WindowsSteamIntegratedPlatformOptionsContainerAddOptionsInternal>(ref inOptionsInternal);
			return result;
		}
	}
}
