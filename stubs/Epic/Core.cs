// Stand-in for the Epic Online Services C# SDK: the core types the engine names (Result,
// Utf8String, the account ids, ...). The services themselves run in this process (EosBackend):
// sign-in gives a local product user, lobbies created here are found by searches here, and P2P
// packets are queued for their receiver here. Callbacks arrive on PlatformInterface.Tick, as with
// the real SDK.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Epic.OnlineServices
{
	public enum Result
	{
		Success = 0,
		NoConnection,
		InvalidCredentials,
		InvalidUser,
		InvalidAuth,
		AccessDenied,
		AlreadyPending,
		InvalidParameters,
		NotFound,
		AlreadyConfigured,
		Canceled,
		LimitExceeded,
		LobbyLobbyAlreadyExists,
		LobbyTooManyPlayers,
		LobbyNotOwner,
		LobbyInviteFailed,
		UnexpectedError = 0x7FFFFFFF
	}

	public enum ExternalAccountType
	{
		Epic = 0,
		Steam = 1
	}

	public enum ExternalCredentialType
	{
		Epic = 0,
		SteamAppTicket = 1,
		SteamSessionTicket = 14
	}

	public enum LoginStatus
	{
		NotLoggedIn = 0,
		UsingLocalProfile = 1,
		LoggedIn = 2
	}

	public enum ComparisonOp
	{
		Equal = 0,
		NotEqual = 1,
		GreaterThan = 2,
		GreaterThanOrEqual = 3,
		LessThan = 4,
		LessThanOrEqual = 5
	}

	/// <summary>A UTF-8 string as the SDK passes it; converts to and from string.</summary>
	public sealed class Utf8String
	{
		readonly string _value;

		public Utf8String(string value)
		{
			_value = value ?? "";
		}

		public int Length { get { return _value.Length; } }

		public static implicit operator Utf8String(string value) { return value == null ? null : new Utf8String(value); }
		public static implicit operator string(Utf8String value) { return value?._value; }
		public override string ToString() { return _value; }
		public override bool Equals(object obj) { return obj is Utf8String other && other._value == _value; }
		public override int GetHashCode() { return _value.GetHashCode(); }
	}

	/// <summary>Ids are compared by their string form, so two copies of one id are equal.</summary>
	public abstract class AccountIdBase
	{
		internal string Id;

		public bool IsValid()
		{
			return !string.IsNullOrEmpty(Id);
		}

		public Result ToString(out Utf8String outBuffer)
		{
			outBuffer = Id ?? "";
			return IsValid() ? Result.Success : Result.InvalidParameters;
		}

		public override string ToString() { return Id ?? ""; }
		public static bool operator ==(AccountIdBase a, AccountIdBase b) { return ReferenceEquals(a, b) || (a is not null && a.Equals(b)); }
		public static bool operator !=(AccountIdBase a, AccountIdBase b) { return !(a == b); }
		public override bool Equals(object obj) { return obj != null && obj.GetType() == GetType() && ((AccountIdBase)obj).Id == Id; }
		public override int GetHashCode() { return (Id ?? "").GetHashCode(); }
	}

	public sealed class ProductUserId : AccountIdBase
	{
		public static ProductUserId FromString(Utf8String value)
		{
			return new ProductUserId { Id = value };
		}
	}

	public sealed class EpicAccountId : AccountIdBase
	{
		public static EpicAccountId FromString(Utf8String value)
		{
			return new EpicAccountId { Id = value };
		}
	}

	/// <summary>Names the external account that signed in without a product user yet.</summary>
	public sealed class ContinuanceToken
	{
		internal ExternalAccountType AccountType;
		internal string AccountId;
		internal string DisplayName;
	}

	/// <summary>
	/// The notifications an interface hands out (AddNotify... / RemoveNotify...), each with the
	/// user and socket it was asked for, if any.
	/// </summary>
	internal sealed class NotificationList
	{
		sealed class Entry
		{
			public ulong Id;
			public Delegate Callback;
			public ProductUserId User;
			public string Socket;
		}

		static ulong _nextId;
		readonly List<Entry> _entries = new List<Entry>();

		public ulong Add(Delegate callback, ProductUserId user = null, string socket = null)
		{
			lock (_entries)
			{
				var entry = new Entry { Id = ++_nextId, Callback = callback, User = user, Socket = socket };
				_entries.Add(entry);
				return entry.Id;
			}
		}

		public void Remove(ulong id)
		{
			lock (_entries)
			{
				_entries.RemoveAll(e => e.Id == id);
			}
		}

		/// <summary>The callbacks of type T; with a user, only those asked for that user and (when they named one) that socket.</summary>
		public T[] Of<T>(ProductUserId user = null, string socket = null) where T : Delegate
		{
			lock (_entries)
			{
				return _entries.Where(e => e.Callback is T && (user == null || (user.Equals(e.User) && (e.Socket == null || e.Socket == socket))))
					.Select(e => (T)e.Callback).ToArray();
			}
		}
	}
}
