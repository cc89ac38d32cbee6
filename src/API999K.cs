/*
 * Client-side wrapper for the game's HTTP API. Each public static method builds a path, most with
 * a my_clubs=false query, picks GET or POST, and hands off to the shared API helper. That helper
 * serializes the request object with JsonUtility into a form field named data, adds a bearer
 * authorization header when a token is given, and sends through RESTHub. On reply, the body is
 * parsed into the endpoint's response type, and success is called only when its ok flag is true;
 * transport errors and not-ok replies both go to the error callback. Response classes mirror the
 * JSON keys and many implement Local's update interfaces by exposing their fields as properties,
 * while HandleError removes a club, table or member from Local for three server error codes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using static RESTHub;
using static Local;
using static Local.State;

/// <summary>
/// The class has no static fields; the only state its methods touch is reached through Local, Cache
/// and RESTHub.
/// </summary>
public static class API999K {

	////
	// Helper
	////
	// Return : true, has been handled; false, has NOT been handled
	public static bool HandleError(RESTError e, string clubid = null, string memberid = null, string tableid = null)
	{
		// Only errors flagged as API errors are mapped. Anything else, and any API code other than
		// the three below, returns false so the caller keeps handling it.
		if (e.apiError) {
			switch (e.apiErrorCode) {
			case 605:   // MSG_RESPOND_CODE_CLUB_KICKED (own) = 605,
				// clubid goes to Local unchecked, including its null default, so callers should
				// pass it whenever these codes can occur.
				Local.RemoveClub(clubid);
				return true;
			case 611: // MSG_RESPOND_CODE_CLUB_NOT_EXIST = 611,
				// A table id narrows the removal to that one table; without one the whole club is
				// dropped from local state.
				if (!String.IsNullOrEmpty(tableid)) {
					Local.RemoveTable(clubid, tableid);
				} else {
					Local.RemoveClub(clubid);
				}
				return true;
			case 616: // MSG_RESPOND_CODE_MEMBER_NOT_FOUND = 616,
				// Same narrowing for members: with a member id only that member is removed,
				// otherwise the whole club.
				if (!String.IsNullOrEmpty(memberid)) {
					Local.RemoveMember(clubid, memberid);
				} else {
					Local.RemoveClub(clubid);
				}
				return true;
			}
		}
		return false;
	}

	////
	// Auth
	////

	public class ResponseBase : IResponse
	{
		/// <summary>
		/// These fields are filled by JsonUtility.FromJson by name, so they must stay public and
		/// match the server's JSON keys.
		/// </summary>
		public int statusCode;
		public string error;
		public string message;
		/// <summary>
		/// ok drives the success or fail split in API. A reply body without an ok key parses as
		/// false and is reported as a failure.
		/// </summary>
		public bool ok;
		// -- lifted for json serialization
		public ResponseBase() {}
		/// <summary>
		/// OK and Error satisfy IResponse, which is the constraint API relies on to read the flag
		/// from any response type.
		/// </summary>
		public bool OK { get { return ok; } }
		public string Error { get { return error; } }
	}
	/// <summary>
	/// Base for most responses: besides the status fields it carries the current user, offered to
	/// Local through IMeUpdate and IClubsUpdate.
	/// </summary>
	public class MeResponseBase : ResponseBase, Local.IMeUpdate, Local.IClubsUpdate
	{
		public User me;
		/// <summary>
		/// Types used as fields need [Serializable] for JsonUtility to fill them; without it they
		/// stay unset after parsing.
		/// </summary>
		[Serializable]
		public class Session
		{
			public string tableid;
			public string groupid;
			public NewRoomFormData settings;
		}
		/// <summary>
		/// Table sessions come back with the user, each with its table id, group id and room
		/// settings.
		/// </summary>
		public Session[] sessions;
		// -- lifted for json serialization
		public MeResponseBase() {}
		public User Me { get { return me; } }
		/// <summary>
		/// Reads the club list through me, so it needs me to be present in the parsed body.
		/// </summary>
		public Club[] UpdatedClubs { get { return me.clubs; } }
	}
	/// <summary>
	/// Adds a club id and a single member, exposed through IMemberUpdate.
	/// </summary>
	public class MemberResponseBase : MeResponseBase, IMemberUpdate
	{
		public string club_id;
		public Club.Member member;
		// -- lifted for json serialization
		public MemberResponseBase() {}
		public string ClubId { get { return club_id; } }
		public Club.Member UpdatedMember { get { return member; } }
	}

	// -- Login
	[Serializable]
	public class LoginRequest
	{
		/// <summary>
		/// Request classes are only serialized: API turns them into JSON with JsonUtility.ToJson
		/// and sends the text in the form field named data, so field names are the JSON keys.
		/// </summary>
		public string email;
		public string password;
		public string device_id;
		public string fcm_token;
		// -- lifted for json serialization
		public LoginRequest() {}
	}
	/// <summary>
	/// The Login, FacebookLogin, Signup, SignupChild and LoginChild responses add no fields. Each
	/// one is a distinct MeResponseBase type, so every endpoint's success callback stays typed.
	/// </summary>
	[Serializable]
	public class LoginResponse : MeResponseBase
	{
		// -- lifted for json serialization
		public LoginResponse() {}
	}

	// -- FacebookLogin
	[Serializable]
	public class FacebookLoginRequest
	{
		public string display_name;
		public string email;
		public string facebook_token;
		public string device_id;
		public string fcm_token;
		// -- lifted for json serialization
		public FacebookLoginRequest() {}
	}
	[Serializable]
	public class FacebookLoginResponse : MeResponseBase
	{
		// -- lifted for json serialization
		public FacebookLoginResponse() {}
	}

	// -- Signup
	[Serializable]
	public class SignupRequest
	{
		public string display_name;
		public string email;
		public string password;
		// -- lifted for json serialization
		public SignupRequest() {}
	}
	[Serializable]
	public class SignupResponse : MeResponseBase
	{
		// -- lifted for json serialization
		public SignupResponse() {}
	}

	// -- SignupChild
	[Serializable]
	public class SignupChildRequest
	{
		public string display_name;
		// -- lifted for json serialization
		public SignupChildRequest() {}
	}
	[Serializable]
	public class SignupChildResponse : MeResponseBase
	{
		// -- lifted for json serialization
		public SignupChildResponse() {}
	}
	// -- LoginChild
	[Serializable]
	public class LoginChildRequest
	{
		public string device_id;
		public string fcm_token;
		// -- lifted for json serialization
		public LoginChildRequest() {}
	}
	[Serializable]
	public class LoginChildResponse : MeResponseBase
	{
		// -- lifted for json serialization
		public LoginChildResponse() {}
	}

	//
	// club-listings
	//
	// -- GetClubs
    [Serializable]
    public class GetClubsResponse : MeResponseBase
	{
		/// <summary>
		/// This array is separate from me.clubs, which is what UpdatedClubs reads; GetClubsResponse
		/// exposes no interface for this array.
		/// </summary>
		public Club[] clubs;
		// -- lifted for json serialization
		public GetClubsResponse() {}
	}
	// -- CreateClub
	[Serializable]
	public class CreateClubRequest
	{
		// -- lifted for json serialization
		public CreateClubRequest() {}
	}
	/// <summary>
	/// CreateClubRequest has no fields, yet API still sends it as the data field because the object
	/// is non-null. The reply's club is offered through IClubUpdate.
	/// </summary>
	[Serializable]
	public class CreateClubResponse : MeResponseBase, IClubUpdate
	{
		public Club club;
		// -- lifted for json serialization
		public CreateClubResponse() {}
		public Club UpdatedClub { get { return club; } }
	}
	// -- RequestJoinClub
	[Serializable]
	public class RequestJoinClubRequest
	{
		// -- lifted for json serialization
		public RequestJoinClubRequest() {}
	}
	[Serializable]
	public class RequestJoinClubResponse : MeResponseBase
	{
		// -- lifted for json serialization
		public RequestJoinClubResponse() {}
	}
	// -- RespondJoinClub
	[Serializable]
	public class RespondJoinClubRequest
	{
		public string user_request_id; // member_id
		public bool isAccept;
		// -- lifted for json serialization
		public RespondJoinClubRequest() {}
	}
	/// <summary>
	/// The reply carries both the club and the member, so one response feeds both IClubUpdate and
	/// IMemberUpdate.
	/// </summary>
	[Serializable]
	public class RespondJoinClubResponse : MeResponseBase, IClubUpdate, IMemberUpdate
	{
		public string club_id;
		public Club club;
		public Club.Member member;
		// -- lifted for json serialization
		public RespondJoinClubResponse() {}
		public string ClubId { get { return club_id; } }
		public Club UpdatedClub { get { return club; } }
		public Club.Member UpdatedMember { get { return member; } }
	}
	// -- DeleteClubMemberRequest
	[Serializable]
	public class DeleteClubMemberRequest
	{
		public string member_id;
		// -- lifted for json serialization
		public DeleteClubMemberRequest() {}
	}
	/// <summary>
	/// Returned by KickClubMember. It reports the removed member's id through IMemberRemove
	/// alongside the refreshed club.
	/// </summary>
	[Serializable]
	public class DeleteClubMemberResponse : MeResponseBase, IClubUpdate, IMemberRemove
	{
		public string club_id;
		public string member_id;
		public Club club;
		// -- lifted for json serialization
		public DeleteClubMemberResponse() {}
		public string ClubId { get { return club_id; } }
		public string RemovedMemberId { get { return member_id; } }
		public Club UpdatedClub { get { return club; } }
	}
	// -- QuitClub
	[Serializable]
	public class QuitClubRequest
	{
		// -- lifted for json serialization
		public QuitClubRequest() {}
	}
	/// <summary>
	/// QuitClub and ArchiveClub replies both expose their club_id through IClubRemove as
	/// RemovedClubId.
	/// </summary>
	[Serializable]
	public class QuitClubResponse : MeResponseBase, IClubRemove
	{
		public string club_id;
		// -- lifted for json serialization
		public QuitClubResponse() {}
		public string RemovedClubId { get { return club_id; } }
	}
	// -- ArchiveClub
	[Serializable]
	public class ArchiveClubRequest
	{
		// -- lifted for json serialization
		public ArchiveClubRequest() {}
	}
	[Serializable]
	public class ArchiveClubResponse : MeResponseBase, IClubRemove
	{
		public string club_id;
		// -- lifted for json serialization
		public ArchiveClubResponse() {}
		public string RemovedClubId { get { return club_id; } }
	}
	//
	// club-details
	//
	// -- EditClub
	[Serializable]
	public class EditClubRequest
	{
		public string display_name;
		public string notice;
		// -- lifted for json serialization
		public EditClubRequest() {}
	}
	[Serializable]
	public class EditClubResponse : MeResponseBase, IClubUpdate
	{
		public Club club;
		// -- lifted for json serialization
		public EditClubResponse() {}
		public Club UpdatedClub { get { return club; } }
	}
	// -- TransferChip
	[Serializable]
	public class TransferChipRequest
	{
		/// <summary>
		/// chip is an int in every transfer and claim request, while trade records report amounts
		/// as double.
		/// </summary>
		public string member_id;
		public int chip;
		// -- lifted for json serialization
		public TransferChipRequest() {}
	}
	[Serializable]
	public class TransferChipResponse : MeResponseBase, IClubUpdate, IMemberUpdate
	{
		public string club_id;
		public Club club;
		public Club.Member member;
		// -- lifted for json serialization
		public TransferChipResponse() {}
		public string ClubId { get { return club_id; } }
		public Club UpdatedClub { get { return club; } }
		public Club.Member UpdatedMember { get { return member; } }
	}
	// -- ClaimChip
	[Serializable]
	public class ClaimChipRequest
	{
		public string member_id;
		public int chip;
		// -- lifted for json serialization
		public ClaimChipRequest() {}
	}
	[Serializable]
	public class ClaimChipResponse : MeResponseBase, IClubUpdate, IMemberUpdate
	{
		public string club_id;
		public Club club;
		public Club.Member member;
		// -- lifted for json serialization
		public ClaimChipResponse() {}
		public string ClubId { get { return club_id; } }
		public Club UpdatedClub { get { return club; } }
		public Club.Member UpdatedMember { get { return member; } }
	}
	// -- GetTradeRecords
	[Serializable]
	public class GetTradeRecordsRequest
	{
		/// <summary>
		/// start_key has the same type as lastEvaluatedKey in the response, so the key ending one
		/// page can be copied into the next request.
		/// </summary>
		public StartKey start_key;
		[Serializable]
		public class StartKey
		{
			public string created;
			public string id;
			public string clubid_eventgroup;
			public string clubid_agentid_eventgroup;
			public string clubid_memberid_eventgroup;
			public string clubid_agentid_agentchip_eventgroup;
		}
		// -- lifted for json serialization
		public GetTradeRecordsRequest() {}
	}
	[Serializable]
	public class GetTradeRecordsResponse : MeResponseBase
	{
		[Serializable]
		public class TransferLogs
		{
			/// <summary>
			/// items holds one page of records; lastEvaluatedKey marks where that page ended.
			/// </summary>
			public TradeRecord[] items;
			public GetTradeRecordsRequest.StartKey lastEvaluatedKey;
		}
		[Serializable]
		public struct TradeRecord
		{
			public string id;
			public string club_id;
			public double received_chip;
			public double transferred_chip;
			public double tax;
			public string eventname;
			public string user_id;
			public string user_name;
			public string member_id;
			public string member_name;
			public string created;
		}
		public TransferLogs transfer_log;
		// -- lifted for json serialization
		public GetTradeRecordsResponse() {}
	}
	// -- -- -- GetClubMembers

	[Serializable]
	public class GetClubMembersResponse : MeResponseBase, IMembersUpdate
	{
		/// <summary>
		/// Exposes the full member list through IMembersUpdate, whereas the downline responses
		/// below use IPartialMembersUpdate.
		/// </summary>
		public string club_id;
		public Club.Member[] members;
		// -- lifted for json serialization
		public GetClubMembersResponse() {}
		public string ClubId { get { return club_id; } }
		public Club.Member[] UpdatedMembers { get { return members; } }
	}

	[Serializable]
	public class GetClubMemberResponse : MeResponseBase, IMemberUpdate
	{
		public string club_id;
		public Club.Member member;
		// -- lifted for json serialization
		public GetClubMemberResponse() {}
		public string ClubId { get { return club_id; } }
		public Club.Member UpdatedMember { get { return member; } }
	}

	/// <summary>
	/// Shared by the agent endpoints. The agent arrives in the agent field but is surfaced through
	/// IMemberUpdate, the same way member replies are.
	/// </summary>
	public class AgentResponseBase : MeResponseBase, IClubUpdate, IMemberUpdate
	{
		public string club_id;
		public Club club;
		public Club.Member agent;
		// -- lifted for json serialization
		public AgentResponseBase() {}
		public string ClubId { get { return club_id; } }
		public Club UpdatedClub { get { return club; } }
		public Club.Member UpdatedMember { get { return agent; } }
	}

	// -- PromoteAgent
	[Serializable]
	public class PromoteAgentRequest
	{
		/// <summary>
		/// Promote takes the member_id of the member being raised; the degrade and agent chip
		/// requests below key on agent_id instead.
		/// </summary>
		public string member_id;
		// -- lifted for json serialization
		public PromoteAgentRequest() {}
	}
	[Serializable]
	public class PromoteAgentResponse : AgentResponseBase
	{
		// -- lifted for json serialization
		public PromoteAgentResponse() {}
	}
	// -- DegradeAgent
	[Serializable]
	public class DegradeAgentRequest
	{
		public string agent_id;
		// -- lifted for json serialization
		public DegradeAgentRequest() {}
	}
	[Serializable]
	public class DegradeAgentResponse : AgentResponseBase
	{
		// -- lifted for json serialization
		public DegradeAgentResponse() {}
	}
	// -- TransferAgentChip
	[Serializable]
	public class TransferAgentChipRequest
	{
		public string agent_id;
		public int chip;
		// -- lifted for json serialization
		public TransferAgentChipRequest() {}
	}
	[Serializable]
	public class TransferAgentChipResponse : AgentResponseBase
	{
		// -- lifted for json serialization
		public TransferAgentChipResponse() {}
	}
	// -- ClaimAgentChip
	[Serializable]
	public class ClaimAgentChipRequest
	{
		public string agent_id;
		public int chip;
		// -- lifted for json serialization
		public ClaimAgentChipRequest() {}
	}
	[Serializable]
	public class ClaimAgentChipResponse : AgentResponseBase
	{
		// -- lifted for json serialization
		public ClaimAgentChipResponse() {}
	}

	// -- TransferDownlineChip
	[Serializable]
	public class TransferDownlineChipRequest
	{
		public string member_id;
		public int chip;
		// -- lifted for json serialization
		public TransferDownlineChipRequest() {}
	}
	/// <summary>
	/// Adds IPartialMembersUpdate on top of the agent update, so one reply updates the agent and
	/// the single downline member.
	/// </summary>
	[Serializable]
	public class TransferDownlineChipResponse : AgentResponseBase, IPartialMembersUpdate
	{
		public Club.Member member;
		/// <summary>
		/// Private and not marked for serialization, so JsonUtility ignores it; it only caches the
		/// one-element array built below.
		/// </summary>
		Club.Member[] fake_members;
		// -- lifted for json serialization
		public TransferDownlineChipResponse() {}
		public Club.Member[] UpdatedMembers { get {
				// Built on first read and reused afterward, so a later change to member isn't
				// reflected. If member is null, the array holds one null entry.
				if (fake_members == null) fake_members = new Club.Member[] { member };
				return fake_members;
			} }
	}
	// -- ClaimDownlineChip
	[Serializable]
	public class ClaimDownlineChipRequest
	{
		public string member_id;
		public int chip;
		// -- lifted for json serialization
		public ClaimDownlineChipRequest() {}
	}
	[Serializable]
	public class ClaimDownlineChipResponse : AgentResponseBase, IPartialMembersUpdate
	{
		public Club.Member member;
		/// <summary>
		/// Same cache as in TransferDownlineChipResponse, ignored by JsonUtility for the same
		/// reason.
		/// </summary>
		Club.Member[] fake_members;
		// -- lifted for json serialization
		public ClaimDownlineChipResponse() {}
		public Club.Member[] UpdatedMembers { get {
				// Same lazy wrap: built once, then reused even if member changes.
				if (fake_members == null) fake_members = new Club.Member[] { member };
				return fake_members;
			} }
	}
	// -- ChangeDownlines
	[Serializable]
	public class ChangeDownlinesRequest
	{
		/// <summary>
		/// Additions and removals for the agent named in agent_id travel in one call.
		/// </summary>
		public string[] add_member_ids;
		public string[] rm_member_ids;
		public string agent_id;
		// -- lifted for json serialization
		public ChangeDownlinesRequest() {}
	}
	[Serializable]
	public class ChangeDownlinesResponse : AgentResponseBase, IPartialMembersUpdate
	{
		/// <summary>
		/// Member details come back here and are exposed as a partial member update; the agent
		/// itself is still read from agent.
		/// </summary>
		public Club.Member[] membersDetail;
		// -- lifted for json serialization
		public ChangeDownlinesResponse() {}
		public Club.Member[] UpdatedMembers { get { return membersDetail; } }
	}

	[Serializable]
	public class GetAgentDetailResponse : AgentResponseBase
	{
		[Serializable]
		public class AgentDetail
		{
			/// <summary>
			/// Three time windows share the Stat shape, where sumWin is an int and sumRake is a
			/// double.
			/// </summary>
			public Stat total;
			public Stat thisWeek;
			public Stat lastWeek;
		}
		[Serializable]
		public class Stat
		{
			public int sumWin;
			public double sumRake;
		}
		public AgentDetail agent_detail;
		// -- lifted for json serialization
		public GetAgentDetailResponse() {}
	}

	// --------	media	--------

	// -- UploadMe
	[Serializable]
	public class UploadRequest
	{
		/// <summary>
		/// Sent as JSON text through the same data field as every other request; both UploadMe and
		/// UploadClub use it.
		/// </summary>
		public string source;
		public string avatar;
		// -- lifted for json serialization
		public UploadRequest() {}
	}
	[Serializable]
	public class DownloadRequest
	{
		/// <summary>
		/// Never sent as a body: Download passes no request object and puts only the string from
		/// ToUrlString into the query.
		/// </summary>
		public string[] avatar_ids;
		// -- lifted for json serialization
		public DownloadRequest() {}
		public string ToUrlString ()
		{
			// Builds a JSON-style array of quoted ids: for example, {"a","b"} gives ["a","b"] and
			// an empty array gives []. Ids are inserted verbatim with no URL encoding.
			string str = "[";
			for (int i = 0; i < avatar_ids.Length; i++) {
				str += "\"" + avatar_ids [i] + "\"";
				// A comma follows every id except the last, so the result has no trailing
				// separator.
				if (i != avatar_ids.Length - 1) {
					str += ",";
				}
			}
			str += "]";
			return str;
		}
	}
	[Serializable]
	public class UploadMeResponse : MeResponseBase
	{
		// -- lifted for json serialization
		public UploadMeResponse() {}
	}
	[Serializable]
	public class UploadClubResponse : MeResponseBase, IClubUpdate
	{
		public Club club;
		// -- lifted for json serialization
		public UploadClubResponse() {}
		public Club UpdatedClub { get { return club; } }
	}
	/// <summary>
	/// Derives from ResponseBase, not MeResponseBase, so it carries no user data.
	/// </summary>
	[Serializable]
	public class DownloadResponse : ResponseBase
	{
		[Serializable]
		public struct CustomAvatar
		{
			public string id;
			public string avatar;
		}
		public CustomAvatar[] avatar_customs;
		// -- lifted for json serialization
		public DownloadResponse() {}
	}
	// --------	holdem	--------

	//---------- [ Rooms ] ------------------

	public enum RoomGamePlay { None, ninek, pokdeng }
	[Serializable]
	public class NewRoomFormData
	{
		public string display_name;
		public string gameplay;
		public int players_limit;
		public float action_time;
		public float blinds_small;
		public float blinds_big;
		public float buyin_min;
		public float buyin_max;
		public float rake;
		public float cap;
		public int duration;
		public bool gps_restricted;
		// -- pokdengindo
		public string gamemode;
	}

	// -- GetClubTables
	[Serializable]
	public class GetClubTablesResponse : MeResponseBase, IClubUpdate, ITablesUpdate
	{
		/// <summary>
		/// tables feed ITablesUpdate keyed by club_id, while the club itself goes through
		/// IClubUpdate.
		/// </summary>
		public string club_id;
		public Club club;
		public Club.Table[] tables;
		public string ClubId { get { return club_id; } }
		public Club UpdatedClub { get { return club; } }
		public Club.Table[] UpdatedTables { get { return tables; } }
	}
	// -- CreateClubTable
	[Serializable]
	public class CreateClubTableRequest
	{
		public NewRoomFormData settings;
		// -- lifted for json serialization
		public CreateClubTableRequest() {}
	}
	[Serializable]
	public class CreateClubTableResponse : MeResponseBase, ITableUpdate
	{
		/// <summary>
		/// A single created table is returned and exposed through ITableUpdate with its club id.
		/// </summary>
		public string club_id;
		public Club.Table table;
		public string ClubId { get { return club_id; } }
		public Club.Table UpdatedTable { get { return table; } }
	}
	// -- AuthClubTable
	[Serializable]
	public class AuthClubTableRequest
	{
		// -- lifted for json serialization
		public AuthClubTableRequest() {}
	}
	[Serializable]
	public class AuthClubTableResponse : MeResponseBase
	{
		/// <summary>
		/// Bundles the table key, the table, group and user ids, the server address and the room
		/// settings.
		/// </summary>
		[Serializable]
		public class TableAuth
		{
			[Serializable]
			public class TableAddress
			{
				public string ip;
				public string port;
				public string protocol;
				// -- lifted for json serialization
				public TableAddress() {}
				public override string ToString()
				{
					return protocol + "://" + ip + ":" + port;
				}
			}
			public string tablekey;
			public string tableid;
			public string groupid;
			public string userid;
			public TableAddress tableaddress;
			public NewRoomFormData settings;
		}
		public TableAuth table_auth;
	}

	// -------- shop --------
	[Serializable]
	public class ShopRequest
	{
		/// <summary>
		/// shop_id is shared by both shop request kinds, which add their own fields.
		/// </summary>
		public string shop_id;
		// -- lifted for json serialization
		public ShopRequest() {}
	}
	[Serializable]
	public class ClubShopRequest : ShopRequest
	{
		public string club_id;
		/// <summary>
		/// Both amounts are ints sent alongside club_id.
		/// </summary>
		public int input_diamond;
		public int expected_chip;
		// -- lifted for json serialization
		public ClubShopRequest() {}
	}
	[Serializable]
	public class IapShopRequest : ShopRequest
	{
		public string iap_receipt;
		// -- lifted for json serialization
		public IapShopRequest() {}
	}
	/// <summary>
	/// Declares nothing of its own; the implicit parameterless constructor is enough for
	/// JsonUtility.
	/// </summary>
	[Serializable]
	public class ShopResponse : MeResponseBase
	{
	}
	[Serializable]
	public class ShopListingsRequest
	{
		// -- lifted for json serialization
		public ShopListingsRequest() {}
	}
	[Serializable]
	public class ShopListingsResponse : MeResponseBase, IProductsUpdate
	{
		/// <summary>
		/// The server's key is shop; the property renames it as UpdatedProducts for
		/// IProductsUpdate.
		/// </summary>
		public Product[] shop;
		// -- lifted for json serialization
		public ShopListingsResponse() {}
		public Product[] UpdatedProducts { get { return shop; } }
	}
	// -- helper
	public interface IResponse
	{
		/// <summary>
		/// API is constrained to IResponse so it can read OK after parsing any response type.
		/// </summary>
		bool OK { get; }
		string Error { get; }
	}

	// -------- "/auth/login"
	public static void Login(LoginRequest request, Action<RESTError> error, Action<LoginResponse> success)
	{
		// The auth endpoints that don't take a token pass null, so API adds no authorization
		// header.
		POST<LoginResponse>("/auth/login", request, null, error, success);
	}
	// -------- "/auth/facebooklogin"
	public static void FacebookLogin(FacebookLoginRequest request, Action<RESTError> error, Action<FacebookLoginResponse> success)
	{
		POST<FacebookLoginResponse>("/auth/facebooklogin", request, null, error, success);
	}
	// -------- "/auth/signup"
	public static void Signup(SignupRequest request, Action<RESTError> error, Action<SignupResponse> success)
	{
		POST<SignupResponse>("/auth/signup", request, null, error, success);
	}
	// -------- "/auth/signup-child"
	public static void SignupChild(SignupChildRequest request, string access_token, Action<RESTError> error, Action<SignupChildResponse> success)
	{
		POST<SignupChildResponse>("/auth/signup-child", request, access_token, error, success);
	}
	// -------- "/auth/login-child"
	public static void LoginChild(LoginChildRequest request, string id, string access_token, Action<RESTError> error, Action<LoginChildResponse> success)
	{
		// The child id goes into the path, unlike the other auth calls.
		POST<LoginChildResponse>("/auth/login-child/" + id, request, access_token, error, success);
	}
	// -------- "/clubs"
	public static void GetClubs(string ids, string alt_ids, string access_token, Action<RESTError> error, Action<GetClubsResponse> success)
	{
		// With neither list given, the error callback fires at once with an application error and
		// no request is sent.
		if (string.IsNullOrEmpty(ids) && string.IsNullOrEmpty(alt_ids)) {
			error (RESTError.ApplicationError ("ids or alt_ids must be provided", 0));
			return;
		}
		// The path already carries a query and append starts at 1, so each later parameter joins
		// with "&".
		string uri = "/clubs?my_clubs=false";
		int append = 1;
		if (!String.IsNullOrEmpty(ids)) {
			if (append == 0) {
				uri += "?";
			} else if (append > 0) {
				uri += "&";
			}
			// Example: ids "a,b" with empty alt_ids gives "/clubs?my_clubs=false&ids=a,b"; values
			// go in as-is.
			uri += "ids=" + ids;
			append++;
		}
		if (!String.IsNullOrEmpty(alt_ids)) {
			if (append == 0) {
				uri += "?";
			} else if (append > 0) {
				uri += "&";
			}
			// With both lists set, ids "a" and alt_ids "b" give
			// "/clubs?my_clubs=false&ids=a&alt_ids=b".
			uri += "alt_ids=" + alt_ids;
		}
		GET<GetClubsResponse>( uri, access_token, error, success);
	}
	// -------- "/auth/me"
	public static void Me(string access_token, Action<RESTError> error, Action<MeResponseBase> success)
	{        
		// Uses the plain MeResponseBase type, since this endpoint has no extra response fields
		// here.
		GET<MeResponseBase>("/auth/me", access_token, error, success);
	}
	// -------- "/clubs"
	public static void CreateClub(CreateClubRequest request, string access_token, Action<RESTError> error, Action<CreateClubResponse> success)
	{
		// Same path as GetClubs, but sent as POST with a request body.
		POST<CreateClubResponse>("/clubs?my_clubs=false", request, access_token, error, success);
	}
	// -------- "/clubs/:id/request-join"
	public static void RequestJoinClub(RequestJoinClubRequest request, string club_alt_id, string access_token, Action<RESTError> error, Action<RequestJoinClubResponse> success)
	{
		// The path takes the club's alt id rather than the club id used by the other club routes.
		POST<RequestJoinClubResponse>("/clubs/" + club_alt_id + "/request-join?my_clubs=false", request, access_token, error, success);
	}
	// -------- "/clubs/:id/response-join"
	public static void RespondJoinClub(RespondJoinClubRequest request, string club_id, string access_token, Action<RESTError> error, Action<RespondJoinClubResponse> success)
	{
		POST<RespondJoinClubResponse>("/clubs/" + club_id + "/response-join?my_clubs=false", request, access_token, error, success);
	}
	// -------- "/clubs/:id/kick-member" KickClubMember
	public static void KickClubMember(DeleteClubMemberRequest request, string club_id, string access_token, Action<RESTError> error, Action<DeleteClubMemberResponse> success)
	{
		POST<DeleteClubMemberResponse>("/clubs/" + club_id + "/kick-member?my_clubs=false", request, access_token, error, success);
	}
	// -------- "/clubs/:id/quit" QuitClub
	public static void QuitClub(QuitClubRequest request, string club_id, string access_token, Action<RESTError> error, Action<QuitClubResponse> success)
	{
		POST<QuitClubResponse>("/clubs/" + club_id + "/quit?my_clubs=false", request, access_token, error, success);
	}
	// -------- "/clubs/:id/archive" ArchiveClub
	public static void ArchiveClub(ArchiveClubRequest request, string club_id, string access_token, Action<RESTError> error, Action<ArchiveClubResponse> success)
	{
		POST<ArchiveClubResponse>("/clubs/" + club_id + "/archive?my_clubs=false", request, access_token, error, success);
	}
	// -------- "/clubs/:id" EditClub
	public static void EditClub(EditClubRequest request, string club_id, string access_token, Action<RESTError> error, Action<EditClubResponse> success)
	{
		// Editing posts straight to the club's own path.
		POST<EditClubResponse>("/clubs/" + club_id + "?my_clubs=false", request, access_token, error, success);
	}
	// -------- "/clubs/:id/transfer-chip"
	public static void TransferChip(TransferChipRequest request, string club_id, string access_token, Action<RESTError> error, Action<TransferChipResponse> success)
	{
		POST<TransferChipResponse>("/clubs/" + club_id + "/transfer-chip?my_clubs=false", request, access_token, error, success);
	}
	// -------- "/clubs/:id/claim-chip"
	public static void ClaimChip(ClaimChipRequest request, string club_id, string access_token, Action<RESTError> error, Action<ClaimChipResponse> success)
	{
		POST<ClaimChipResponse>("/clubs/" + club_id + "/claim-chip?my_clubs=false", request, access_token, error, success);
	}
	// -------- "/clubs/:id/transfer-log"
	public static void GetTradeRecords(GetTradeRecordsRequest request, string club_id, string agent_id, int limit, string access_token, Action<RESTError> error, Action<GetTradeRecordsResponse> success)
	{
		// limit is always sent and agent_id only when non-empty. Example: club "c", limit 20 and
		// agent "a" give "/clubs/c/transfer-log?my_clubs=false&limit=20&agent_id=a".
		string uri = "/clubs/" + club_id + "/transfer-log?my_clubs=false&limit=" + limit;
		if (!String.IsNullOrEmpty(agent_id))
		{
			uri += "&agent_id=" + agent_id;
		}
		// Sent as POST even though it reads records, because the paging key travels in the body.
		POST<GetTradeRecordsResponse>(uri, request, access_token, error, success);
	}
	// -------- "/clubs/:id/members"
	public static void GetClubMembers(string clubid, string access_token, Action<RESTError> error, Action<GetClubMembersResponse> success)
	{
		GET<GetClubMembersResponse>("/clubs/" + clubid + "/members?my_clubs=false", access_token, error, success);
	}
	// -------- "/clubs/:id/members/:id" GetClubMember
	public static void GetClubMember(string clubid, string memberid, string access_token, Action<RESTError> error, Action<GetClubMemberResponse> success)
	{
		GET<GetClubMemberResponse>("/clubs/" + clubid + "/members/" + memberid + "?my_clubs=false", access_token, error, success);
	}
	// -------- "/clubs/:id/agent-promote"
	public static void PromoteAgent(PromoteAgentRequest request, string clubid, string access_token, Action<RESTError> error, Action<PromoteAgentResponse> success)
	{
		POST<PromoteAgentResponse>("/clubs/" + clubid + "/agent-promote?my_clubs=false", request, access_token, error, success);
	}
	// -------- "/clubs/:id/agent-degrade"
	public static void DegradeAgent(DegradeAgentRequest request, string clubid, string access_token, Action<RESTError> error, Action<DegradeAgentResponse> success)
	{
		POST<DegradeAgentResponse>("/clubs/" + clubid + "/agent-degrade?my_clubs=false", request, access_token, error, success);
	}
	// -------- "/clubs/:id/transfer-agent-chip"
	public static void TransferAgentChip(TransferAgentChipRequest request, string clubid, string access_token, Action<RESTError> error, Action<TransferAgentChipResponse> success)
	{
		POST<TransferAgentChipResponse>("/clubs/" + clubid + "/transfer-agent-chip?my_clubs=false", request, access_token, error, success);
	}
	// -------- "/clubs/:id/claim-agent-chip"
	public static void ClaimAgentChip(ClaimAgentChipRequest request, string clubid, string access_token, Action<RESTError> error, Action<ClaimAgentChipResponse> success)
	{
		POST<ClaimAgentChipResponse>("/clubs/" + clubid + "/claim-agent-chip?my_clubs=false", request, access_token, error, success);
	}
	// -------- "/clubs/:id/transfer-downline-chip"
	public static void TransferDownlineChip(TransferDownlineChipRequest request, string clubid, string access_token, Action<RESTError> error, Action<TransferDownlineChipResponse> success)
	{
		POST<TransferDownlineChipResponse>("/clubs/" + clubid + "/transfer-downline-chip?my_clubs=false", request, access_token, error, success);
	}
	// -------- "/clubs/:id/claim-downline-chip"
	public static void ClaimDownlineChip(ClaimDownlineChipRequest request, string clubid, string access_token, Action<RESTError> error, Action<ClaimDownlineChipResponse> success)
	{
		POST<ClaimDownlineChipResponse>("/clubs/" + clubid + "/claim-downline-chip?my_clubs=false", request, access_token, error, success);
	}
	// -------- "/clubs/:id/downlines-change"
	public static void ChangeDownlines(ChangeDownlinesRequest request, string clubid, string access_token, Action<RESTError> error, Action<ChangeDownlinesResponse> success)
	{
		POST<ChangeDownlinesResponse>("/clubs/" + clubid + "/downlines-change?my_clubs=false", request, access_token, error, success);
	}
	// -------- "/clubs/:id/agent-detail/agentId"
	public static void GetAgentDetail(string clubid, string agentid, string access_token, Action<RESTError> error, Action<GetAgentDetailResponse> success)
	{
		GET<GetAgentDetailResponse>("/clubs/" + clubid + "/agent-detail/" + agentid + "?my_clubs=false", access_token, error, success);
	}

	// helper
	static void GET<TResponse>(string apiName, string access_token, Action<RESTError> fail, Action<TResponse> success, bool silent_error = false) where TResponse : IResponse
	{
		// GET and POST differ only in the logged verb and whether a request object is passed. The
		// form-or-no-form choice in API is what separates them by the time they reach RESTHub.
		Debug.Log("GET " + apiName);
		API(apiName, null, access_token, fail, success, silent_error);
	}
	static void POST<TResponse>(string apiName, object request, string access_token, Action<RESTError> fail, Action<TResponse> success, bool silent_error = false) where TResponse : IResponse
	{
		Debug.Log("POST " + apiName);
		API(apiName, request, access_token, fail, success, silent_error);
	}

	static void API<TResponse>(string apiName, object request, string access_token, Action<RESTError> fail, Action<TResponse> success, bool silent_error = false) where TResponse : IResponse
	{
		WWWForm data = new WWWForm();
		// The whole request becomes one JSON string in a single form field named data, not
		// separate form fields.
		if (request != null) data.AddField("data", JsonUtility.ToJson(request));
		Dictionary<string, string> headers = null;
		if (!String.IsNullOrEmpty(access_token))
		{
			// Headers start from the form's own headers and get the bearer token added; without a
			// token, headers stays null.
			headers = data.headers;
			headers.Add("authorization", "bearer " + access_token);
		}

		// The form is dropped only after its headers are taken, so GET calls keep the
		// authorization header but send no form. Reversing the order would lose the header source.
		if (request == null)
		{
			data = null;
		}

		RESTHub.API(
			apiName,
			data,
			headers,
			(RESTError error, string body, WWW www) => {
				if (error != null)
				{
					// fail runs first; for system errors a notification follows unless
					// silent_error is set.
					fail(error);

					if (!silent_error && error.systemError)
					{
						// Only system errors trigger the notification; API errors reach fail
						// alone.
						NotificationUI.LocalizedShow("global_serverunreachable", "Cannot connect to server, please try again.");
					}
				}
				else
				{
					// Fields missing from the JSON keep their defaults, which is why a missing ok
					// reads as false.
					TResponse r = JsonUtility.FromJson<TResponse>(body);
					if (r.OK)
					{
						success(r);
					}
					else
					{
						// A reply that parsed but isn't ok is reported as a system error with code
						// NotOk. The server's error and message text aren't carried in it, and no
						// notification is shown.
						fail(new RESTError{ systemError = true, systemErrorCode= RESTErrorCode.NotOk});
					}
				}
			}
		);
	}

	// ------------------------------------------------------------
	// NOTE :
	// UPLOAD my avatar ( needs you send yours )
	public static void UploadMe(UploadRequest request, Action<RESTError> error, Action<UploadMeResponse> success)
	{
		// Reads Cache.user.access_token at call time, so a logged-in user must already be cached.
		POST<UploadMeResponse>("/me/avatar?my_clubs=false", request, Cache.user.access_token, error, success);
	}

	// club avatar

	// NOTE :
	// UPLOAD club avatar
	public static void UploadClub(UploadRequest request, string id, Action<RESTError> error, Action<UploadClubResponse> success)
	{
		// Also uses the cached user's token, with the club id placed in the path.
		POST<UploadClubResponse>("/clubs/" + id + "/avatar?my_clubs=false", request, Cache.user.access_token, error, success);
	}

	// NOTE :
	// DOWNLOAD avatars ( sends a list of ids, gets back the avatar_customs field )
	public static void Download(DownloadRequest request, Action<RESTError> error, Action<DownloadResponse> success)
	{
		// Passes a null token and silent_error true, so no authorization header is sent and system
		// errors show no notification. ToUrlString needs avatar_ids to be non-null.
		GET<DownloadResponse>("/avatar?avatar_ids=" + request.ToUrlString(), null, error, success, true);
	}
	// club tables
	// getAllTables
	public static void GetClubTables(string clubid, string access_token, Action<RESTError> error, Action<GetClubTablesResponse> success)
	{
		GET<GetClubTablesResponse>("/clubs/" + clubid + "/tables?my_clubs=false", access_token, error, success);
	}
	// createTable
	public static void CreateClubTable(CreateClubTableRequest request, string clubid, string access_token, Action<RESTError> error, Action<CreateClubTableResponse> success)
	{
		// Same path as GetClubTables, but sent as POST with the new table's settings.
		POST<CreateClubTableResponse>("/clubs/" + clubid + "/tables?my_clubs=false", request, access_token, error, success);
	}
	// authTable
	public static void AuthClubTable(AuthClubTableRequest request, string clubid, string tableid, string access_token, Action<RESTError> error, Action<AuthClubTableResponse> success)
	{
		// Both the club and table ids go into the path.
		POST<AuthClubTableResponse>("/clubs/" + clubid + "/tables/" + tableid + "/auth?my_clubs=false", request, access_token, error, success);
	}

	// -------- "/shops/:strategy"
	public static void Shop(ShopRequest request, string strategy, string access_token, Action<RESTError> error, Action<ShopResponse> success)
	{
		// Both overloads post to /shops/ plus the strategy. The ClubShopRequest overload is chosen
		// when the argument's static type is ClubShopRequest; an IapShopRequest goes through this
		// one.
		POST<ShopResponse> ("/shops/"+strategy, request, access_token, error, success);
	}
	public static void Shop(ClubShopRequest request, string strategy, string access_token, Action<RESTError> error, Action<ShopResponse> success)
	{
		POST<ShopResponse> ("/shops/"+strategy, request, access_token, error, success);
	}
	public static void ShopListings(ShopListingsRequest request, Action<RESTError> error, Action<ShopListingsResponse> success)
	{
		// The request parameter is ignored: this sends a GET with the cached user's token.
		GET<ShopListingsResponse>("/shops?my_clubs=false", Cache.user.access_token, error, success);
	}
}
