// Stand-in for the Epic Online Services C# SDK: the core types the engine names (Result,
// Utf8String, the account ids, ...). The services themselves run in this process (EosBackend):
// sign-in gives a local product user, lobbies created here are found by searches here, and P2P
// packets are queued for their receiver here. Callbacks arrive on PlatformInterface.Tick, as with
// the real SDK.
using System;
using System.Collections.Generic;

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
}
