// Stand-in for the EOS Lobby interface. Lobbies live in this process: searches find the lobbies
// created here, and members, attributes and invites reach the other members' platforms as the
// SDK's notifications.
using System;
using System.Collections.Generic;
using System.Linq;
using Epic.OnlineServices.Platform;

namespace Epic.OnlineServices.Lobby
{
	public enum LobbyPermissionLevel
	{
		Publicadvertised = 0,
		Joinviapresence = 1,
		Inviteonly = 2
	}

	public enum LobbyAttributeVisibility
	{
		Public = 0,
		Private = 1
	}

	public enum LobbyMemberStatus
	{
		Joined = 0,
		Left = 1,
		Disconnected = 2,
		Kicked = 3,
		Promoted = 4,
		Closed = 5
	}

	public struct AttributeDataValue
	{
		long? _asInt64;
		double? _asDouble;
		bool? _asBool;
		Utf8String _asUtf8;

		public long? AsInt64 { get { return _asInt64; } set { Clear(); _asInt64 = value; ValueType = AttributeType.Int64; } }
		public double? AsDouble { get { return _asDouble; } set { Clear(); _asDouble = value; ValueType = AttributeType.Double; } }
		public bool? AsBool { get { return _asBool; } set { Clear(); _asBool = value; ValueType = AttributeType.Boolean; } }
		public Utf8String AsUtf8 { get { return _asUtf8; } set { Clear(); _asUtf8 = value; ValueType = AttributeType.String; } }
		public AttributeType ValueType { get; private set; }

		void Clear()
		{
			_asInt64 = null;
			_asDouble = null;
			_asBool = null;
			_asUtf8 = null;
		}

		public static implicit operator AttributeDataValue(long value) { return new AttributeDataValue { AsInt64 = value }; }
		public static implicit operator AttributeDataValue(double value) { return new AttributeDataValue { AsDouble = value }; }
		public static implicit operator AttributeDataValue(bool value) { return new AttributeDataValue { AsBool = value }; }
		public static implicit operator AttributeDataValue(Utf8String value) { return new AttributeDataValue { AsUtf8 = value }; }
		public static implicit operator AttributeDataValue(string value) { return new AttributeDataValue { AsUtf8 = value }; }

		/// <summary>Compares two values of one type: negative, zero or positive; null when the types differ.</summary>
		internal int? CompareTo(AttributeDataValue other)
		{
			if (ValueType != other.ValueType)
				return null;
			switch (ValueType)
			{
				case AttributeType.Int64: return _asInt64.GetValueOrDefault().CompareTo(other._asInt64.GetValueOrDefault());
				case AttributeType.Double: return _asDouble.GetValueOrDefault().CompareTo(other._asDouble.GetValueOrDefault());
				case AttributeType.Boolean: return _asBool.GetValueOrDefault().CompareTo(other._asBool.GetValueOrDefault());
				default: return string.CompareOrdinal((string)_asUtf8, (string)other._asUtf8);
			}
		}
	}

	public struct AttributeData
	{
		public Utf8String Key { get; set; }
		public AttributeDataValue Value { get; set; }
	}

	public struct Attribute
	{
		public AttributeData? Data { get; set; }
		public LobbyAttributeVisibility Visibility { get; set; }
	}

	public struct LobbyDetailsInfo
	{
		public Utf8String LobbyId { get; set; }
		public ProductUserId LobbyOwnerUserId { get; set; }
		public LobbyPermissionLevel PermissionLevel { get; set; }
		public uint AvailableSlots { get; set; }
		public uint MaxMembers { get; set; }
		public bool AllowInvites { get; set; }
		public Utf8String BucketId { get; set; }
	}

	public struct CreateLobbyOptions
	{
		public ProductUserId LocalUserId { get; set; }
		public uint MaxLobbyMembers { get; set; }
		public LobbyPermissionLevel PermissionLevel { get; set; }
		public bool PresenceEnabled { get; set; }
		public bool AllowInvites { get; set; }
		public Utf8String BucketId { get; set; }
		public bool DisableHostMigration { get; set; }
		public Utf8String LobbyId { get; set; }
	}

	public struct CreateLobbyCallbackInfo { public Result ResultCode { get; set; } public object ClientData { get; set; } public Utf8String LobbyId { get; set; } }
	public struct JoinLobbyOptions { public LobbyDetails LobbyDetailsHandle { get; set; } public ProductUserId LocalUserId { get; set; } public bool PresenceEnabled { get; set; } }
	public struct JoinLobbyCallbackInfo { public Result ResultCode { get; set; } public object ClientData { get; set; } public Utf8String LobbyId { get; set; } }
	public struct LeaveLobbyOptions { public ProductUserId LocalUserId { get; set; } public Utf8String LobbyId { get; set; } }
	public struct LeaveLobbyCallbackInfo { public Result ResultCode { get; set; } public object ClientData { get; set; } public Utf8String LobbyId { get; set; } }
	public struct KickMemberOptions { public Utf8String LobbyId { get; set; } public ProductUserId LocalUserId { get; set; } public ProductUserId TargetUserId { get; set; } }
	public struct KickMemberCallbackInfo { public Result ResultCode { get; set; } public object ClientData { get; set; } public Utf8String LobbyId { get; set; } }
	public struct UpdateLobbyModificationOptions { public ProductUserId LocalUserId { get; set; } public Utf8String LobbyId { get; set; } }
	public struct UpdateLobbyOptions { public LobbyModification LobbyModificationHandle { get; set; } }
	public struct UpdateLobbyCallbackInfo { public Result ResultCode { get; set; } public object ClientData { get; set; } public Utf8String LobbyId { get; set; } }
	public struct SendInviteOptions { public Utf8String LobbyId { get; set; } public ProductUserId LocalUserId { get; set; } public ProductUserId TargetUserId { get; set; } }
	public struct SendInviteCallbackInfo { public Result ResultCode { get; set; } public object ClientData { get; set; } public Utf8String LobbyId { get; set; } }
	public struct CreateLobbySearchOptions { public uint MaxResults { get; set; } }
	public struct CopyLobbyDetailsHandleOptions { public Utf8String LobbyId { get; set; } public ProductUserId LocalUserId { get; set; } }
	public struct CopyLobbyDetailsHandleByInviteIdOptions { public Utf8String InviteId { get; set; } }
	public struct CopyLobbyDetailsHandleByUiEventIdOptions { public ulong UiEventId { get; set; } }
	public struct AddNotifyJoinLobbyAcceptedOptions { }
	public struct AddNotifyLobbyInviteAcceptedOptions { }
	public struct AddNotifyLobbyInviteReceivedOptions { }
	public struct AddNotifyLobbyUpdateReceivedOptions { }
	public struct AddNotifyLobbyMemberUpdateReceivedOptions { }
	public struct AddNotifyLobbyMemberStatusReceivedOptions { }
	public struct JoinLobbyAcceptedCallbackInfo { public object ClientData { get; set; } public ProductUserId LocalUserId { get; set; } public ulong UiEventId { get; set; } }
	public struct LobbyInviteAcceptedCallbackInfo { public object ClientData { get; set; } public Utf8String InviteId { get; set; } public ProductUserId LocalUserId { get; set; } public ProductUserId TargetUserId { get; set; } public Utf8String LobbyId { get; set; } }
	public struct LobbyInviteReceivedCallbackInfo { public object ClientData { get; set; } public Utf8String InviteId { get; set; } public ProductUserId LocalUserId { get; set; } public ProductUserId TargetUserId { get; set; } }
	public struct LobbyUpdateReceivedCallbackInfo { public object ClientData { get; set; } public Utf8String LobbyId { get; set; } }
	public struct LobbyMemberUpdateReceivedCallbackInfo { public object ClientData { get; set; } public Utf8String LobbyId { get; set; } public ProductUserId TargetUserId { get; set; } }
	public struct LobbyMemberStatusReceivedCallbackInfo { public object ClientData { get; set; } public Utf8String LobbyId { get; set; } public ProductUserId TargetUserId { get; set; } public LobbyMemberStatus CurrentStatus { get; set; } }
	public struct LobbySearchSetLobbyIdOptions { public Utf8String LobbyId { get; set; } }
	public struct LobbySearchSetParameterOptions { public AttributeData? Parameter { get; set; } public ComparisonOp ComparisonOp { get; set; } }
	public struct LobbySearchFindOptions { public ProductUserId LocalUserId { get; set; } }
	public struct LobbySearchFindCallbackInfo { public Result ResultCode { get; set; } public object ClientData { get; set; } }
	public struct LobbySearchGetSearchResultCountOptions { }
	public struct LobbySearchCopySearchResultByIndexOptions { public uint LobbyIndex { get; set; } }
	public struct LobbyDetailsCopyInfoOptions { }
	public struct LobbyDetailsCopyAttributeByKeyOptions { public Utf8String AttrKey { get; set; } }
	public struct LobbyDetailsCopyMemberAttributeByKeyOptions { public ProductUserId TargetUserId { get; set; } public Utf8String AttrKey { get; set; } }
	public struct LobbyDetailsGetLobbyOwnerOptions { }
	public struct LobbyDetailsGetMemberCountOptions { }
	public struct LobbyDetailsGetMemberByIndexOptions { public uint MemberIndex { get; set; } }
	public struct LobbyModificationAddAttributeOptions { public AttributeData? Attribute { get; set; } public LobbyAttributeVisibility Visibility { get; set; } }
	public struct LobbyModificationAddMemberAttributeOptions { public AttributeData? Attribute { get; set; } public LobbyAttributeVisibility Visibility { get; set; } }
	public struct LobbyModificationSetBucketIdOptions { public Utf8String BucketId { get; set; } }
	public struct LobbyModificationSetInvitesAllowedOptions { public bool InvitesAllowed { get; set; } }
	public struct LobbyModificationSetMaxMembersOptions { public uint MaxMembers { get; set; } }
	public struct LobbyModificationSetPermissionLevelOptions { public LobbyPermissionLevel PermissionLevel { get; set; } }

	public delegate void OnCreateLobbyCallback(ref CreateLobbyCallbackInfo data);
	public delegate void OnJoinLobbyCallback(ref JoinLobbyCallbackInfo data);
	public delegate void OnLeaveLobbyCallback(ref LeaveLobbyCallbackInfo data);
	public delegate void OnKickMemberCallback(ref KickMemberCallbackInfo data);
	public delegate void OnUpdateLobbyCallback(ref UpdateLobbyCallbackInfo data);
	public delegate void OnSendInviteCallback(ref SendInviteCallbackInfo data);
	public delegate void OnLobbySearchFindCallback(ref LobbySearchFindCallbackInfo data);
	public delegate void OnJoinLobbyAcceptedCallback(ref JoinLobbyAcceptedCallbackInfo data);
	public delegate void OnLobbyInviteAcceptedCallback(ref LobbyInviteAcceptedCallbackInfo data);
	public delegate void OnLobbyInviteReceivedCallback(ref LobbyInviteReceivedCallbackInfo data);
	public delegate void OnLobbyUpdateReceivedCallback(ref LobbyUpdateReceivedCallbackInfo data);
	public delegate void OnLobbyMemberUpdateReceivedCallback(ref LobbyMemberUpdateReceivedCallbackInfo data);
	public delegate void OnLobbyMemberStatusReceivedCallback(ref LobbyMemberStatusReceivedCallbackInfo data);

	/// <summary>One lobby of the in-process service.</summary>
	internal class LobbyState
	{
		public string Id;
		public ProductUserId Owner;
		public List<ProductUserId> Members = new List<ProductUserId>();
		public Dictionary<string, Attribute> Attributes = new Dictionary<string, Attribute>();
		public Dictionary<ProductUserId, Dictionary<string, Attribute>> MemberAttributes = new Dictionary<ProductUserId, Dictionary<string, Attribute>>();
		public LobbyPermissionLevel Permission;
		public uint MaxMembers;
		public bool AllowInvites;
		public bool DisableHostMigration;
		public string BucketId;
		public Dictionary<string, ProductUserId> Invites = new Dictionary<string, ProductUserId>();
		public bool Destroyed;

		public static readonly Dictionary<string, LobbyState> All = new Dictionary<string, LobbyState>();
	}

	/// <summary>A view of a lobby that always reads its current state.</summary>
	public sealed class LobbyDetails
	{
		internal readonly LobbyState State;

		/// <summary>An empty handle, to be filled by a Copy...Handle call.</summary>
		public LobbyDetails() : this(new LobbyState { Destroyed = true })
		{
		}

		internal LobbyDetails(LobbyState state)
		{
			State = state;
		}

		public Result CopyInfo(ref LobbyDetailsCopyInfoOptions options, out LobbyDetailsInfo? outLobbyDetailsInfo)
		{
			lock (EosBackend.Lock)
			{
				outLobbyDetailsInfo = null;
				if (State.Destroyed)
					return Result.NotFound;
				outLobbyDetailsInfo = new LobbyDetailsInfo
				{
					LobbyId = State.Id, LobbyOwnerUserId = State.Owner, PermissionLevel = State.Permission,
					AvailableSlots = (uint)Math.Max(0, (int)State.MaxMembers - State.Members.Count),
					MaxMembers = State.MaxMembers, AllowInvites = State.AllowInvites, BucketId = State.BucketId
				};
				return Result.Success;
			}
		}

		public Result CopyAttributeByKey(ref LobbyDetailsCopyAttributeByKeyOptions options, out Attribute? outAttribute)
		{
			lock (EosBackend.Lock)
			{
				outAttribute = null;
				if (options.AttrKey == null || !State.Attributes.TryGetValue(options.AttrKey, out Attribute attribute))
					return Result.NotFound;
				outAttribute = attribute;
				return Result.Success;
			}
		}

		public Result CopyMemberAttributeByKey(ref LobbyDetailsCopyMemberAttributeByKeyOptions options, out Attribute? outAttribute)
		{
			lock (EosBackend.Lock)
			{
				outAttribute = null;
				if (options.TargetUserId == null || options.AttrKey == null
					|| !State.MemberAttributes.TryGetValue(options.TargetUserId, out Dictionary<string, Attribute> attributes)
					|| !attributes.TryGetValue(options.AttrKey, out Attribute attribute))
					return Result.NotFound;
				outAttribute = attribute;
				return Result.Success;
			}
		}

		public ProductUserId GetLobbyOwner(ref LobbyDetailsGetLobbyOwnerOptions options)
		{
			lock (EosBackend.Lock)
			{
				return State.Owner;
			}
		}

		public uint GetMemberCount(ref LobbyDetailsGetMemberCountOptions options)
		{
			lock (EosBackend.Lock)
			{
				return (uint)State.Members.Count;
			}
		}

		public ProductUserId GetMemberByIndex(ref LobbyDetailsGetMemberByIndexOptions options)
		{
			lock (EosBackend.Lock)
			{
				return options.MemberIndex < State.Members.Count ? State.Members[(int)options.MemberIndex] : null;
			}
		}

		/// <summary>
		/// Does nothing in this stub, unlike the SDK, where Release frees the handle.
		/// </summary>
		public void Release()
		{
		}
	}

	/// <summary>Changes to a lobby, kept until UpdateLobby applies them.</summary>
	public sealed class LobbyModification
	{
		internal readonly LobbyState State;
		internal readonly ProductUserId LocalUserId;
		internal readonly List<Action> LobbyChanges = new List<Action>();
		internal readonly List<Action> MemberChanges = new List<Action>();

		internal LobbyModification(LobbyState state, ProductUserId localUserId)
		{
			State = state;
			LocalUserId = localUserId;
		}

		public Result AddAttribute(ref LobbyModificationAddAttributeOptions options)
		{
			if (options.Attribute?.Key == null)
				return Result.InvalidParameters;
			var attribute = new Attribute { Data = options.Attribute, Visibility = options.Visibility };
			string key = options.Attribute.Value.Key;
			LobbyChanges.Add(() => State.Attributes[key] = attribute);
			return Result.Success;
		}

		public Result AddMemberAttribute(ref LobbyModificationAddMemberAttributeOptions options)
		{
			if (options.Attribute?.Key == null)
				return Result.InvalidParameters;
			var attribute = new Attribute { Data = options.Attribute, Visibility = options.Visibility };
			string key = options.Attribute.Value.Key;
			ProductUserId member = LocalUserId;
			MemberChanges.Add(() =>
			{
				if (!State.MemberAttributes.TryGetValue(member, out Dictionary<string, Attribute> attributes))
					State.MemberAttributes[member] = attributes = new Dictionary<string, Attribute>();
				attributes[key] = attribute;
			});
			return Result.Success;
		}

		public Result SetBucketId(ref LobbyModificationSetBucketIdOptions options)
		{
			string bucket = options.BucketId;
			LobbyChanges.Add(() => State.BucketId = bucket);
			return Result.Success;
		}

		public Result SetInvitesAllowed(ref LobbyModificationSetInvitesAllowedOptions options)
		{
			bool allowed = options.InvitesAllowed;
			LobbyChanges.Add(() => State.AllowInvites = allowed);
			return Result.Success;
		}

		public Result SetMaxMembers(ref LobbyModificationSetMaxMembersOptions options)
		{
			uint max = options.MaxMembers;
			if (max == 0)
				return Result.InvalidParameters;
			LobbyChanges.Add(() => State.MaxMembers = max);
			return Result.Success;
		}

		public Result SetPermissionLevel(ref LobbyModificationSetPermissionLevelOptions options)
		{
			LobbyPermissionLevel level = options.PermissionLevel;
			LobbyChanges.Add(() => State.Permission = level);
			return Result.Success;
		}

		/// <summary>
		/// Does nothing in this stub, unlike the SDK, where Release frees the handle. Changes that
		/// were queued but never passed to UpdateLobby are simply dropped.
		/// </summary>
		public void Release()
		{
		}
	}

	public sealed class LobbySearch
	{
		readonly uint _maxResults;
		string _lobbyId;
		readonly List<KeyValuePair<AttributeData, ComparisonOp>> _parameters = new List<KeyValuePair<AttributeData, ComparisonOp>>();
		readonly PlatformInterface _platform;
		List<LobbyState> _results = new List<LobbyState>();

		internal LobbySearch(PlatformInterface platform, uint maxResults)
		{
			_platform = platform;
			_maxResults = maxResults;
		}

		public Result SetLobbyId(ref LobbySearchSetLobbyIdOptions options)
		{
			if (string.IsNullOrEmpty(options.LobbyId))
				return Result.InvalidParameters;
			_lobbyId = options.LobbyId;
			return Result.Success;
		}

		public Result SetParameter(ref LobbySearchSetParameterOptions options)
		{
			if (options.Parameter?.Key == null)
				return Result.InvalidParameters;
			_parameters.Add(new KeyValuePair<AttributeData, ComparisonOp>(options.Parameter.Value, options.ComparisonOp));
			return Result.Success;
		}

		static bool Matches(LobbyState lobby, AttributeData parameter, ComparisonOp op)
		{
			AttributeDataValue value;
			if (parameter.Key == (string)LobbyInterface.SEARCH_BUCKET_ID)
				value = lobby.BucketId ?? "";
			else if (lobby.Attributes.TryGetValue(parameter.Key, out Attribute attribute) && attribute.Visibility == LobbyAttributeVisibility.Public)
				value = attribute.Data.Value.Value;
			else
				return false;

			int? order = value.CompareTo(parameter.Value);
			if (order == null)
				return false;
			switch (op)
			{
				case ComparisonOp.Equal: return order == 0;
				case ComparisonOp.NotEqual: return order != 0;
				case ComparisonOp.GreaterThan: return order > 0;
				case ComparisonOp.GreaterThanOrEqual: return order >= 0;
				case ComparisonOp.LessThan: return order < 0;
				case ComparisonOp.LessThanOrEqual: return order <= 0;
				default: return false;
			}
		}

		/// <summary>By id, any lobby; by parameters, the public advertised lobbies with a free slot.</summary>
		public void Find(ref LobbySearchFindOptions options, object clientData, OnLobbySearchFindCallback completionDelegate)
		{
			var info = new LobbySearchFindCallbackInfo { ClientData = clientData };
			lock (EosBackend.Lock)
			{
				if (EosBackend.FindUser(options.LocalUserId) == null)
				{
					info.ResultCode = Result.InvalidUser;
				}
				else if (_lobbyId != null)
				{
					_results = LobbyState.All.TryGetValue(_lobbyId, out LobbyState lobby) ? new List<LobbyState> { lobby } : new List<LobbyState>();
					info.ResultCode = _results.Count > 0 ? Result.Success : Result.NotFound;
				}
				else
				{
					_results = LobbyState.All.Values
						.Where(l => l.Permission == LobbyPermissionLevel.Publicadvertised && l.Members.Count < l.MaxMembers)
						.Where(l => _parameters.All(p => Matches(l, p.Key, p.Value)))
						.Take((int)Math.Max(1, _maxResults)).ToList();
					info.ResultCode = Result.Success;
				}
			}
			_platform.Post(() => completionDelegate(ref info));
		}

		public uint GetSearchResultCount(ref LobbySearchGetSearchResultCountOptions options)
		{
			return (uint)_results.Count;
		}

		public Result CopySearchResultByIndex(ref LobbySearchCopySearchResultByIndexOptions options, out LobbyDetails outLobbyDetailsHandle)
		{
			outLobbyDetailsHandle = options.LobbyIndex < _results.Count ? new LobbyDetails(_results[(int)options.LobbyIndex]) : null;
			return outLobbyDetailsHandle != null ? Result.Success : Result.NotFound;
		}

		/// <summary>
		/// Does nothing in this stub, unlike the SDK, where Release frees the search handle.
		/// </summary>
		public void Release()
		{
		}
	}

	public sealed class LobbyInterface
	{
		public static readonly Utf8String SEARCH_BUCKET_ID = "bucket";

		readonly PlatformInterface _platform;
		readonly NotificationList _notifications = new NotificationList();

		internal LobbyInterface(PlatformInterface platform)
		{
			_platform = platform;
		}

		ulong AddNotify(Delegate callback)
		{
			return _notifications.Add(callback);
		}

		void RemoveNotify(ulong id)
		{
			_notifications.Remove(id);
		}

		T[] Listeners<T>() where T : Delegate
		{
			return _notifications.Of<T>();
		}

		static LobbyInterface InterfaceOf(ProductUserId user)
		{
			return EosBackend.FindUser(user)?.Platform?.GetLobbyInterface();
		}

		/// <summary>Tells each listed user's platform, at its next Tick, what changed in the lobby.</summary>
		static void NotifyMembers(LobbyState lobby, IEnumerable<ProductUserId> users, ProductUserId target, LobbyMemberStatus? status, bool lobbyChanged, bool memberChanged)
		{
			foreach (ProductUserId user in users.ToArray())
			{
				LobbyInterface lobbyInterface = InterfaceOf(user);
				if (lobbyInterface == null)
					continue;
				string lobbyId = lobby.Id;
				lobbyInterface._platform.Post(() =>
				{
					if (status.HasValue)
					{
						var info = new LobbyMemberStatusReceivedCallbackInfo { LobbyId = lobbyId, TargetUserId = target, CurrentStatus = status.Value };
						foreach (var listener in lobbyInterface.Listeners<OnLobbyMemberStatusReceivedCallback>())
							listener(ref info);
					}
					if (memberChanged)
					{
						var info = new LobbyMemberUpdateReceivedCallbackInfo { LobbyId = lobbyId, TargetUserId = target };
						foreach (var listener in lobbyInterface.Listeners<OnLobbyMemberUpdateReceivedCallback>())
							listener(ref info);
					}
					if (lobbyChanged)
					{
						var info = new LobbyUpdateReceivedCallbackInfo { LobbyId = lobbyId };
						foreach (var listener in lobbyInterface.Listeners<OnLobbyUpdateReceivedCallback>())
							listener(ref info);
					}
				});
			}
		}

		public void CreateLobby(ref CreateLobbyOptions options, object clientData, OnCreateLobbyCallback completionDelegate)
		{
			var info = new CreateLobbyCallbackInfo { ClientData = clientData };
			lock (EosBackend.Lock)
			{
				string id = string.IsNullOrEmpty(options.LobbyId) ? EosBackend.NewId() : (string)options.LobbyId;
				if (EosBackend.FindUser(options.LocalUserId) == null)
				{
					info.ResultCode = Result.InvalidUser;
				}
				else if (options.MaxLobbyMembers == 0)
				{
					info.ResultCode = Result.InvalidParameters;
				}
				else if (LobbyState.All.ContainsKey(id))
				{
					info.ResultCode = Result.LobbyLobbyAlreadyExists;
				}
				else
				{
					var lobby = new LobbyState
					{
						Id = id, Owner = options.LocalUserId, Permission = options.PermissionLevel, MaxMembers = options.MaxLobbyMembers,
						AllowInvites = options.AllowInvites, DisableHostMigration = options.DisableHostMigration, BucketId = options.BucketId
					};
					lobby.Members.Add(options.LocalUserId);
					LobbyState.All[id] = lobby;
					info.ResultCode = Result.Success;
					info.LobbyId = id;
					Logging.LoggingInterface.Log(Logging.LogCategory.Lobby, Logging.LogLevel.Info, $"Lobby {id} created");
				}
			}
			_platform.Post(() => completionDelegate(ref info));
		}

		public void JoinLobby(ref JoinLobbyOptions options, object clientData, OnJoinLobbyCallback completionDelegate)
		{
			var info = new JoinLobbyCallbackInfo { ClientData = clientData };
			lock (EosBackend.Lock)
			{
				LobbyState lobby = options.LobbyDetailsHandle?.State;
				ProductUserId user = options.LocalUserId;
				info.LobbyId = lobby?.Id;
				if (EosBackend.FindUser(user) == null)
					info.ResultCode = Result.InvalidUser;
				else if (lobby == null || lobby.Destroyed)
					info.ResultCode = Result.NotFound;
				else if (lobby.Members.Contains(user))
					info.ResultCode = Result.Success;
				else if (lobby.Members.Count >= lobby.MaxMembers)
					info.ResultCode = Result.LobbyTooManyPlayers;
				else if (lobby.Permission == LobbyPermissionLevel.Inviteonly && !lobby.Invites.ContainsValue(user))
					info.ResultCode = Result.NotFound;
				else
				{
					NotifyMembers(lobby, lobby.Members, user, LobbyMemberStatus.Joined, false, false);
					lobby.Members.Add(user);
					info.ResultCode = Result.Success;
				}
			}
			_platform.Post(() => completionDelegate(ref info));
		}

		/// <summary>Takes the user out; an owner hands the lobby on, or closes it when no one is left or migration is off.</summary>
		static void RemoveMember(LobbyState lobby, ProductUserId user, LobbyMemberStatus status)
		{
			lobby.Members.Remove(user);
			lobby.MemberAttributes.Remove(user);
			if (!user.Equals(lobby.Owner))
			{
				NotifyMembers(lobby, lobby.Members, user, status, false, false);
				return;
			}

			if (lobby.Members.Count == 0 || lobby.DisableHostMigration)
			{
				lobby.Destroyed = true;
				LobbyState.All.Remove(lobby.Id);
				NotifyMembers(lobby, lobby.Members, lobby.Owner, LobbyMemberStatus.Closed, false, false);
				lobby.Members.Clear();
				return;
			}

			lobby.Owner = lobby.Members[0];
			NotifyMembers(lobby, lobby.Members, user, status, false, false);
			NotifyMembers(lobby, lobby.Members, lobby.Owner, LobbyMemberStatus.Promoted, true, false);
		}

		public void LeaveLobby(ref LeaveLobbyOptions options, object clientData, OnLeaveLobbyCallback completionDelegate)
		{
			var info = new LeaveLobbyCallbackInfo { ClientData = clientData, LobbyId = options.LobbyId };
			lock (EosBackend.Lock)
			{
				if (options.LobbyId == null || !LobbyState.All.TryGetValue(options.LobbyId, out LobbyState lobby) || !lobby.Members.Contains(options.LocalUserId))
				{
					info.ResultCode = Result.NotFound;
				}
				else
				{
					RemoveMember(lobby, options.LocalUserId, LobbyMemberStatus.Left);
					info.ResultCode = Result.Success;
				}
			}
			_platform.Post(() => completionDelegate(ref info));
		}

		public void KickMember(ref KickMemberOptions options, object clientData, OnKickMemberCallback completionDelegate)
		{
			var info = new KickMemberCallbackInfo { ClientData = clientData, LobbyId = options.LobbyId };
			lock (EosBackend.Lock)
			{
				if (options.LobbyId == null || !LobbyState.All.TryGetValue(options.LobbyId, out LobbyState lobby) || !lobby.Members.Contains(options.TargetUserId))
				{
					info.ResultCode = Result.NotFound;
				}
				else if (!lobby.Owner.Equals(options.LocalUserId))
				{
					info.ResultCode = Result.LobbyNotOwner;
				}
				else
				{
					NotifyMembers(lobby, new[] { options.TargetUserId }, options.TargetUserId, LobbyMemberStatus.Kicked, false, false);
					RemoveMember(lobby, options.TargetUserId, LobbyMemberStatus.Kicked);
					info.ResultCode = Result.Success;
				}
			}
			_platform.Post(() => completionDelegate(ref info));
		}

		public Result UpdateLobbyModification(ref UpdateLobbyModificationOptions options, out LobbyModification outLobbyModificationHandle)
		{
			outLobbyModificationHandle = null;
			lock (EosBackend.Lock)
			{
				if (options.LobbyId == null || !LobbyState.All.TryGetValue(options.LobbyId, out LobbyState lobby))
					return Result.NotFound;
				if (!lobby.Members.Contains(options.LocalUserId))
					return Result.InvalidUser;
				outLobbyModificationHandle = new LobbyModification(lobby, options.LocalUserId);
				return Result.Success;
			}
		}

		public void UpdateLobby(ref UpdateLobbyOptions options, object clientData, OnUpdateLobbyCallback completionDelegate)
		{
			var info = new UpdateLobbyCallbackInfo { ClientData = clientData };
			LobbyModification modification = options.LobbyModificationHandle;
			lock (EosBackend.Lock)
			{
				LobbyState lobby = modification?.State;
				info.LobbyId = lobby?.Id;
				if (lobby == null || lobby.Destroyed)
				{
					info.ResultCode = Result.NotFound;
				}
				else if (modification.LobbyChanges.Count > 0 && !lobby.Owner.Equals(modification.LocalUserId))
				{
					info.ResultCode = Result.LobbyNotOwner;
				}
				else
				{
					modification.LobbyChanges.ForEach(change => change());
					modification.MemberChanges.ForEach(change => change());
					NotifyMembers(lobby, lobby.Members, modification.LocalUserId, null, modification.LobbyChanges.Count > 0, modification.MemberChanges.Count > 0);
					info.ResultCode = Result.Success;
				}
			}
			_platform.Post(() => completionDelegate(ref info));
		}

		public void SendInvite(ref SendInviteOptions options, object clientData, OnSendInviteCallback completionDelegate)
		{
			var info = new SendInviteCallbackInfo { ClientData = clientData, LobbyId = options.LobbyId };
			lock (EosBackend.Lock)
			{
				LobbyInterface target = InterfaceOf(options.TargetUserId);
				if (options.LobbyId == null || !LobbyState.All.TryGetValue(options.LobbyId, out LobbyState lobby) || !lobby.Members.Contains(options.LocalUserId))
				{
					info.ResultCode = Result.NotFound;
				}
				else if (!lobby.AllowInvites || target == null)
				{
					info.ResultCode = Result.LobbyInviteFailed;
				}
				else
				{
					string inviteId = EosBackend.NewId();
					lobby.Invites[inviteId] = options.TargetUserId;
					var invite = new LobbyInviteReceivedCallbackInfo { InviteId = inviteId, LocalUserId = options.TargetUserId, TargetUserId = options.LocalUserId };
					target._platform.Post(() =>
					{
						foreach (var listener in target.Listeners<OnLobbyInviteReceivedCallback>())
							listener(ref invite);
					});
					info.ResultCode = Result.Success;
				}
			}
			_platform.Post(() => completionDelegate(ref info));
		}

		public Result CreateLobbySearch(ref CreateLobbySearchOptions options, out LobbySearch outLobbySearchHandle)
		{
			outLobbySearchHandle = options.MaxResults == 0 ? null : new LobbySearch(_platform, options.MaxResults);
			return outLobbySearchHandle == null ? Result.InvalidParameters : Result.Success;
		}

		public Result CopyLobbyDetailsHandle(ref CopyLobbyDetailsHandleOptions options, out LobbyDetails outLobbyDetailsHandle)
		{
			outLobbyDetailsHandle = null;
			lock (EosBackend.Lock)
			{
				if (options.LobbyId == null || !LobbyState.All.TryGetValue(options.LobbyId, out LobbyState lobby) || !lobby.Members.Contains(options.LocalUserId))
					return Result.NotFound;
				outLobbyDetailsHandle = new LobbyDetails(lobby);
				return Result.Success;
			}
		}

		public Result CopyLobbyDetailsHandleByInviteId(ref CopyLobbyDetailsHandleByInviteIdOptions options, out LobbyDetails outLobbyDetailsHandle)
		{
			outLobbyDetailsHandle = null;
			lock (EosBackend.Lock)
			{
				string inviteId = options.InviteId;
				LobbyState lobby = LobbyState.All.Values.FirstOrDefault(l => inviteId != null && l.Invites.ContainsKey(inviteId));
				if (lobby == null)
					return Result.NotFound;
				outLobbyDetailsHandle = new LobbyDetails(lobby);
				return Result.Success;
			}
		}

		/// <summary>UI events come from the overlay, which this process has none of.</summary>
		public Result CopyLobbyDetailsHandleByUiEventId(ref CopyLobbyDetailsHandleByUiEventIdOptions options, out LobbyDetails outLobbyDetailsHandle)
		{
			// Gives NotFound for every event id, unlike the SDK, which returns the lobby handle
			// for a UI event it raised.
			outLobbyDetailsHandle = null;
			return Result.NotFound;
		}

		/// <summary>
		/// This stub stores join-accepted and invite-accepted registrations but never calls them,
		/// since nothing here calls Listeners for those delegate types. The SDK raises them when
		/// the local user accepts a join or an invite.
		/// </summary>
		public ulong AddNotifyJoinLobbyAccepted(ref AddNotifyJoinLobbyAcceptedOptions options, object clientData, OnJoinLobbyAcceptedCallback notificationFn) { return AddNotify(notificationFn); }
		public ulong AddNotifyLobbyInviteAccepted(ref AddNotifyLobbyInviteAcceptedOptions options, object clientData, OnLobbyInviteAcceptedCallback notificationFn) { return AddNotify(notificationFn); }
		/// <summary>
		/// The clientData argument is ignored by every AddNotify here, so each notification this
		/// stub raises arrives with ClientData left null. The SDK instead hands the registered
		/// clientData back in each notification.
		/// </summary>
		public ulong AddNotifyLobbyInviteReceived(ref AddNotifyLobbyInviteReceivedOptions options, object clientData, OnLobbyInviteReceivedCallback notificationFn) { return AddNotify(notificationFn); }
		public ulong AddNotifyLobbyUpdateReceived(ref AddNotifyLobbyUpdateReceivedOptions options, object clientData, OnLobbyUpdateReceivedCallback notificationFn) { return AddNotify(notificationFn); }
		public ulong AddNotifyLobbyMemberUpdateReceived(ref AddNotifyLobbyMemberUpdateReceivedOptions options, object clientData, OnLobbyMemberUpdateReceivedCallback notificationFn) { return AddNotify(notificationFn); }
		public ulong AddNotifyLobbyMemberStatusReceived(ref AddNotifyLobbyMemberStatusReceivedOptions options, object clientData, OnLobbyMemberStatusReceivedCallback notificationFn) { return AddNotify(notificationFn); }
		public void RemoveNotifyLobbyUpdateReceived(ulong inId) { RemoveNotify(inId); }
		public void RemoveNotifyLobbyMemberUpdateReceived(ulong inId) { RemoveNotify(inId); }
		public void RemoveNotifyLobbyMemberStatusReceived(ulong inId) { RemoveNotify(inId); }
	}
}
