/*
 * Stores the allowed platform IDs through Helper.Set as a pointer plus count, tagged with API
 * version 1; Dispose passes that pointer to Helper.Dispose.
 */
using System;
using Epic.OnlineServices;

namespace Epic.OnlineServices.Sessions
{
	internal struct SessionModificationSetAllowedPlatformIdsOptionsInternal : ISettable<SessionModificationSetAllowedPlatformIdsOptions>, IDisposable
	{
		private int m_ApiVersion;
		private IntPtr m_AllowedPlatformIds;
		private uint m_AllowedPlatformIdsCount;

		public void Set(ref SessionModificationSetAllowedPlatformIdsOptions other)
		{
			// Releases any earlier array first so repeated Set calls do not leak it.
			Dispose();
			m_ApiVersion = 1;
			Helper.Set(other.AllowedPlatformIds, ref m_AllowedPlatformIds, out m_AllowedPlatformIdsCount, false);
		}

		public void Dispose()
		{
			Helper.Dispose(ref m_AllowedPlatformIds);
		}
	}
}
