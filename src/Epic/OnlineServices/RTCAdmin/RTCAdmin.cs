/*
 * Brings the results of native RTC admin operations back into managed code. Each completion
 * handler keeps a lazily built delegate to its static EntryPoint. EntryPoint passes the raw struct
 * to Helper.TryGetAndRemoveCallback, which gets the registered callback and the converted public
 * info, and the callback runs only when that lookup succeeds. The Internal structs mirror native
 * memory, and their Get methods copy fields into public counterparts, turning pointers into
 * ProductUserId, Utf8String or client-data objects.
 */
namespace Epic.OnlineServices.RTCAdmin
{
	internal struct KickCompleteCallbackInfoInternal : ICallbackInfoInternal, IGettable<KickCompleteCallbackInfo>
	{
		/// <summary>
		/// Field order and types set the memory layout read from native code, so reordering or
		/// retyping one would misread every field after it.
		/// </summary>
		private Result m_ResultCode;
		private System.IntPtr m_ClientData;

		/// <summary>
		/// Exposed through ICallbackInfoInternal so the generic helper can reach the client-data
		/// pointer without knowing the concrete struct.
		/// </summary>
		public System.IntPtr ClientDataPointer
		{
			get
			{
				return m_ClientData;
			}
		}

		public void Get(out KickCompleteCallbackInfo other)
		{
			// Starting from default leaves any public member not assigned below at its default
			// value.
			other = default(KickCompleteCallbackInfo);
			other.ResultCode = m_ResultCode;
			object clientData;
			// The raw pointer is resolved into a managed object through Helper.Get before being
			// stored.
			Helper.Get(m_ClientData, out clientData);
			other.ClientData = clientData;
		}
	}

	internal static class OnKickCompleteCallbackInternalImplementation
	{
		/// <summary>
		/// Holding the delegate in a static field keeps it reachable, so the garbage collector
		/// cannot reclaim it while native code may still call it.
		/// </summary>
		private static OnKickCompleteCallbackInternal s_Delegate;

		public static OnKickCompleteCallbackInternal Delegate
		{
			get
			{
				// Built on first access; every later read returns the same instance.
				if (s_Delegate == null)
				{
					s_Delegate = new OnKickCompleteCallbackInternal(EntryPoint);
				}
				return s_Delegate;
			}
		}

		/// <summary>
		/// The attribute marks EntryPoint as callable from native code when compiled ahead of time.
		/// </summary>
		[MonoPInvokeCallback(typeof(OnKickCompleteCallbackInternal))]
		public static void EntryPoint(ref KickCompleteCallbackInfoInternal data)
		{
			OnKickCompleteCallback Delegate;
			KickCompleteCallbackInfo Callback;
			// When the lookup fails, no delegate is invoked and the call simply returns.
			if (Helper.TryGetAndRemoveCallback<KickCompleteCallbackInfoInternal, OnKickCompleteCallback, KickCompleteCallbackInfo>(ref data, out Delegate, out Callback))
			{
				Delegate(ref Callback);
			}
		}
	}

	internal static class OnQueryJoinRoomTokenCompleteCallbackInternalImplementation
	{
		private static OnQueryJoinRoomTokenCompleteCallbackInternal s_Delegate;

		public static OnQueryJoinRoomTokenCompleteCallbackInternal Delegate
		{
			get
			{
				if (s_Delegate == null)
				{
					s_Delegate = new OnQueryJoinRoomTokenCompleteCallbackInternal(EntryPoint);
				}
				return s_Delegate;
			}
		}

		[MonoPInvokeCallback(typeof(OnQueryJoinRoomTokenCompleteCallbackInternal))]
		public static void EntryPoint(ref QueryJoinRoomTokenCompleteCallbackInfoInternal data)
		{
			OnQueryJoinRoomTokenCompleteCallback Delegate;
			QueryJoinRoomTokenCompleteCallbackInfo Callback;
			if (Helper.TryGetAndRemoveCallback<QueryJoinRoomTokenCompleteCallbackInfoInternal, OnQueryJoinRoomTokenCompleteCallback, QueryJoinRoomTokenCompleteCallbackInfo>(ref data, out Delegate, out Callback))
			{
				Delegate(ref Callback);
			}
		}
	}

	internal static class OnSetParticipantHardMuteCompleteCallbackInternalImplementation
	{
		private static OnSetParticipantHardMuteCompleteCallbackInternal s_Delegate;

		public static OnSetParticipantHardMuteCompleteCallbackInternal Delegate
		{
			get
			{
				if (s_Delegate == null)
				{
					s_Delegate = new OnSetParticipantHardMuteCompleteCallbackInternal(EntryPoint);
				}
				return s_Delegate;
			}
		}

		[MonoPInvokeCallback(typeof(OnSetParticipantHardMuteCompleteCallbackInternal))]
		public static void EntryPoint(ref SetParticipantHardMuteCompleteCallbackInfoInternal data)
		{
			OnSetParticipantHardMuteCompleteCallback Delegate;
			SetParticipantHardMuteCompleteCallbackInfo Callback;
			if (Helper.TryGetAndRemoveCallback<SetParticipantHardMuteCompleteCallbackInfoInternal, OnSetParticipantHardMuteCompleteCallback, SetParticipantHardMuteCompleteCallbackInfo>(ref data, out Delegate, out Callback))
			{
				Delegate(ref Callback);
			}
		}
	}

	internal struct SetParticipantHardMuteCompleteCallbackInfoInternal : ICallbackInfoInternal, IGettable<SetParticipantHardMuteCompleteCallbackInfo>
	{
		private Result m_ResultCode;
		private System.IntPtr m_ClientData;

		public System.IntPtr ClientDataPointer
		{
			get
			{
				return m_ClientData;
			}
		}

		public void Get(out SetParticipantHardMuteCompleteCallbackInfo other)
		{
			other = default(SetParticipantHardMuteCompleteCallbackInfo);
			other.ResultCode = m_ResultCode;
			object clientData;
			Helper.Get(m_ClientData, out clientData);
			other.ClientData = clientData;
		}
	}

	internal struct UserTokenInternal : IGettable<UserToken>
	{
		private int m_ApiVersion;
		private System.IntPtr m_ProductUserId;
		private System.IntPtr m_Token;

		public void Get(out UserToken other)
		{
			other = default(UserToken);
			ProductUserId productUserId;
			// Each pointer is converted on its own: the user id pointer becomes a ProductUserId
			// and the token pointer a Utf8String.
			Helper.Get<ProductUserId>(m_ProductUserId, out productUserId);
			other.ProductUserId = productUserId;
			Utf8String token;
			Helper.Get(m_Token, out token);
			other.Token = token;
		}
	}
}
