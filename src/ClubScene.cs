/*
 * Drives one club's screen: Config supplies the club id, and Start checks the club is in the local
 * cache, picks the viewer's role and has the UI build itself before querying tables and the user's
 * membership. Most public methods wrap one API999K call the same way: show a loading overlay, send
 * a request keyed by the stored club id and cached access token, then hide the overlay, store the
 * response in Local and pass it on. Local change events refresh the UI, or return to the club menu
 * when this club is gone; isDestroyed stops handling once that switch starts.
 */
using System;
using static RESTHub;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class ClubScene : ConfigurableScene
{
	/// <summary>
	/// Club id received through Config; requests and cache lookups in this class are keyed by it,
	/// and it stays null until Config runs.
	/// </summary>
	private string sceneConfig_clubId;
	/// <summary>
	/// Set by BackToMenu before the scene switch, so Local change events that arrive afterwards
	/// neither touch the UI nor start a second switch.
	/// </summary>
	private bool isDestroyed = false;
	public ClubSceneUI clubSceneUI;

	/// <summary>
	/// Role the screen is shown in; Start picks it and AbstractClubChips uses it to choose whose
	/// chip balance to report.
	/// </summary>
	public enum ClubView
	{
		NonAdmin = 0,
		Admin = 1,
		Agent = 2,
	}

	private ClubView _view = ClubView.NonAdmin;
	/// <summary>
	/// Guards TryQueryMembers: true while a members query is in flight or after one has succeeded,
	/// false again after a failure.
	/// </summary>
	private bool _membersQueried = false;

	public ClubScene()
	{
	}

	private void HandleAction1(API999K.GetAgentDetailResponse obj)
	{
	}

	private void HandleAction(RESTError obj)
	{
	}

	/// <summary>
	/// The scene's config is a plain string holding the club id; a null id makes Start leave the
	/// scene at once.
	/// </summary>
	public override Type ConfigType { get { return typeof(string); } }

	public override object DefaultConfig { get { return null; } }

	public override void Config(object config)
	{
		sceneConfig_clubId = (string)config;
	}

	public string clubid
	{
		get
		{
			return sceneConfig_clubId;
		}
	}

	/// <summary>
	/// Looked up in Local.Cache on every access rather than held, so it reflects the latest stored
	/// state and is null once the club is no longer cached.
	/// </summary>
	public Local.State.Club club
	{
		get
		{
			return Local.Cache.FindClub(clubid);
		}
	}

	/// <summary>
	/// Chip balance for the current role: a non-admin sees their own member chips and the owner
	/// sees the club's pool. An agent sees their member club_chip only when the cached member
	/// record has level 4. A missing member record gives 0.
	/// </summary>
	public int AbstractClubChips
	{
		get
		{
			if (this.View == ClubView.NonAdmin)
			{
				Local.State.Club.Member member = club.FindMember(Local.Cache.user.id);
				if (member != null)
					return member.chip;
				else
					return 0;
			}
			else if (this.View == ClubView.Admin)
				return club.chip;
			else if (this.View == ClubView.Agent) {
				Local.State.Club.Member member = club.FindMember(Local.Cache.user.id);
				if (member != null && member.level == 4) {
					return member.club_chip;
				}
				return 0;
			}
			return 0;
		}	
	}

	public ClubView View { get {return _view; } }

	/// <summary>
	/// Subscribing in Awake and unsubscribing in OnDestroy keeps Local from calling into a
	/// destroyed scene.
	/// </summary>
	void Awake()
	{
		Local.OnChange += Local_OnChange;
	}
	void OnDestroy()
	{
		Local.OnChange -= Local_OnChange;
	}
	/// <summary>
	/// A club deletion for this id, or a clubs-list update that no longer contains this id, sends
	/// the user back to the menu and skips the redraw; any other change just invalidates the UI.
	/// Example: a Clubs update listing ids A and B while this scene shows C leaves via
	/// BackToMenu(true).
	/// </summary>
	void Local_OnChange(Local.Change change)
	{
		if (isDestroyed)
			return;
		if (change.Scope == Local.Change.ChangeScope.Club)
		{
			if (change.IsDelete && change.RemovedClubId == sceneConfig_clubId)
			{
				BackToMenu(true);
				return;
			}
		}
		else if (change.Scope == Local.Change.ChangeScope.Clubs)
		{
			if (change.IsUpdate)
			{
				bool exists = false;
				foreach (Local.State.Club club in change.clubs)
				{
					if (club.id == sceneConfig_clubId)
					{
						exists = true;
						break;
					}
				}
				if (!exists)
				{
					BackToMenu(true);
					return;
				}
			}
		}
		clubSceneUI.Invalidate();
	}

	void Start()
	{
		// Leaves at once if no id was configured or the club is not cached, because every later
		// step reads club.
		if (sceneConfig_clubId == null || Local.Cache.FindClub(sceneConfig_clubId) == null)
		{
			Debug.LogError("invalid club when loading ClubScene");
			BackToMenu();
			return;
		}
		// The owner check runs first and a user_level of 4 then overrides it, so an owner whose
		// level is 4 gets the Agent view.
		_view = (club.owner_id == Local.Cache.user.id) ? ClubView.Admin : ClubView.NonAdmin;
		if (club.user_level == 4) {
			_view = ClubScene.ClubView.Agent;
		}
		// The UI is drawn from cached data first; the club's tables and this user's membership are
		// requested afterwards.
		clubSceneUI.Init(club);
		clubSceneUI.Invalidate();
		GlobalQuery.QueryClubTables(sceneConfig_clubId);
		GlobalQuery.QueryClubMember(sceneConfig_clubId, Local.Cache.user.id);
	}

	/// <summary>
	/// isDestroyed is set before switching so no further Local change handling runs; with
	/// killClients the game clients tied to this club are torn down as well, which Local_OnChange
	/// asks for when the club vanishes.
	/// </summary>
	public void BackToMenu(bool killClients = false)
	{
		isDestroyed = true;
		if (killClients)
			GambitEngine.Instance.DestroyAllClients(sceneConfig_clubId);
		SceneSwitcher.Switch<MenuScene>(MenuScene.Tab.Clubs);
	}

	/// <summary>
	/// API errors become localized text: the key is the prefix plus the error code, falling back to
	/// the prefix plus "generic" if that key is absent, and the code is passed as the "code"
	/// parameter. Example: prefix "clubscene_disband_error_" with code 5 looks up
	/// "clubscene_disband_error_5". With no default given, the default becomes "Error Code : 5".
	/// Non-API errors return their raw errorMessage.
	/// </summary>
	private string GetErrorMessage(RESTHub.RESTError e, string localizationPrefix, string defaultMessage = null)
	{
		if (e.apiError)
		{
			string err = localizationPrefix + e.apiErrorCode;
			if (!LocalizationService.Exist(err))
				err = localizationPrefix + "generic";
			if (string.IsNullOrEmpty(defaultMessage))
				defaultMessage = "Error Code : " + e.apiErrorCode;
			return LocalizationService.Get(err, defaultMessage, "code", e.apiErrorCode.ToString());
		}
		else
		{
			return e.errorMessage;
		}
	}

	/// <summary>
	/// If a query is pending or has succeeded, nothing is sent: an "already queried" application
	/// error goes to error and false is returned. Otherwise the result of
	/// GlobalQuery.QueryClubMembers is returned, and the wrapped callbacks reset the flag so that a
	/// failed query can be retried.
	/// </summary>
	public bool TryQueryMembers(System.Action<RESTHub.RESTError> error = null, System.Action<API999K.GetClubMembersResponse> success = null)
	{
		if (_membersQueried)
		{
			if (error != null)
				error(RESTHub.RESTError.ApplicationError("already queried", 0));
			return false;
		}
		else
		{
			_membersQueried = true;
			return GlobalQuery.QueryClubMembers(sceneConfig_clubId, false, error: delegate(RESTHub.RESTError e) {
				_membersQueried = false;
				if (error != null)
					error(e);
			}, success: delegate(API999K.GetClubMembersResponse response) {
				_membersQueried = true;
				if (success != null)
					success(response);
			});
		}
	}

	/// <summary>
	/// The club's game clients are destroyed before the archive request is sent, so they are gone
	/// even if it fails. On failure the caller's error callback runs only after the user dismisses
	/// the dialog.
	/// </summary>
	public void Disband(
		System.Action<API999K.ArchiveClubResponse> success,
		System.Action<RESTHub.RESTError> error)
	{
		GambitEngine.Instance.DestroyAllClients(sceneConfig_clubId);
		var req = new API999K.ArchiveClubRequest {
		};
		LoadingUI.LocalizedShow("clubscene_disbanding", "Disbanding Club...");
		API999K.ArchiveClub(req, sceneConfig_clubId, Local.Cache.user.access_token,
			delegate (RESTHub.RESTError e) {
				LoadingUI.Hide();
				string errorMsg = GetErrorMessage(e, "clubscene_disband_error_", "Disband Club Error " + e.apiErrorCode.ToString());
				AppDialog.Ok(errorMsg,
					delegate(AppDialog dialog) {
						API999K.HandleError(e, sceneConfig_clubId);
						error(e);
					});
			},
			delegate (API999K.ArchiveClubResponse response) {
				LoadingUI.Hide();
				Local.Store(response);
				success(response);
			});
	}

	/// <summary>
	/// As in Disband, clients are torn down first; a failure goes straight to HandleError and the
	/// caller without any dialog.
	/// </summary>
	public void QuitClub(
		System.Action<API999K.QuitClubResponse> success,
		System.Action<RESTHub.RESTError> error)
	{
		GambitEngine.Instance.DestroyAllClients(sceneConfig_clubId);
		var req = new API999K.QuitClubRequest
		{
		};
		LoadingUI.LocalizedShow("clubscene_quitting", "Quitting Club...");
		API999K.QuitClub(req, sceneConfig_clubId, Local.Cache.user.access_token,
			delegate(RESTHub.RESTError e) {
				LoadingUI.Hide();
				API999K.HandleError(e, sceneConfig_clubId);
				error(e);
			},
			delegate(API999K.QuitClubResponse response) {
				LoadingUI.Hide();
				Local.Store(response);
				success(response);
			});
	}

	/// <summary>
	/// Only display_name and notice go in the edit request; a non-empty thumbnail is sent in a
	/// second upload call, and when that succeeds the caller receives the upload response in place
	/// of the edit response.
	/// </summary>
	public void EditClub(
		string display_name,
		string notice,
		string thumbnail_base64,
		System.Action<API999K.MeResponseBase> success,
		System.Action<RESTHub.RESTError> error)
	{
		var req = new API999K.EditClubRequest
		{
			display_name = display_name,
			notice = notice,
		};
		LoadingUI.LocalizedShow("clubscene_saving", "Saving...");
		API999K.EditClub(req, sceneConfig_clubId, Local.Cache.user.access_token,
			delegate(RESTHub.RESTError e) {
				LoadingUI.Hide();
				API999K.HandleError(e, sceneConfig_clubId);
				error(e);
			},
			delegate (API999K.EditClubResponse editResponse) {
				// The thumbnail is uploaded only after the edit succeeds. If the upload fails, the
				// edit still counts as a success and the edit result is stored; the upload result is
				// not.
				if (!string.IsNullOrEmpty(thumbnail_base64))
				{
					var uploadRequest = new API999K.UploadRequest
					{
						source = "ct",
						avatar = thumbnail_base64,
					};
					API999K.UploadClub(uploadRequest, club.id,
						delegate(RESTHub.RESTError e) {
							LoadingUI.Hide();
							Local.Store(editResponse);
							success(editResponse);
						},
						delegate (API999K.UploadClubResponse uploadResponse) {
							LoadingUI.Hide();
							Local.Store(uploadResponse);
							success(uploadResponse);
						});
				}
				else
				{
					LoadingUI.Hide();
					Local.Store(editResponse);
					success(editResponse);
				}
			});
	}

	/// <summary>
	/// On success the new table from the response is entered immediately; on failure the error
	/// reaches only HandleError, since there is no caller callback.
	/// </summary>
	public void CreateRoom(API999K.NewRoomFormData formData)
	{
		var req = new API999K.CreateClubTableRequest
		{
			settings = formData
		};
		LoadingUI.LocalizedShow("clubscene_creating", "Creating...");
		API999K.CreateClubTable(req, sceneConfig_clubId, Local.Cache.user.access_token,
			delegate(RESTHub.RESTError e) {
				LoadingUI.Hide();
				API999K.HandleError(e, sceneConfig_clubId);
			},
			delegate(API999K.CreateClubTableResponse response) {
				LoadingUI.Hide();
				Local.Store(response);
				EnterRoom(response.table);
			});
	}

	/// <summary>
	/// If a client for this table already exists, the scene switches straight to the game with its
	/// info. Otherwise Sessions.Auth creates one using the table's gps_restricted setting, and an
	/// auth error only hides the overlay.
	/// </summary>
	public void EnterRoom(Local.State.Club.Table table)
	{
		GambitClient existing = GambitEngine.Instance.GetClient(table.tableid);
		if (existing != null)
		{
			SceneSwitcher.Switch<GameScene>(existing.Info);
			return;
		}
		LoadingUI.LocalizedShow("clubscene_entering", "Entering...");
		Sessions.Auth(table.tableid, sceneConfig_clubId, table.settings.gps_restricted,
			delegate(RESTHub.RESTError error) {
				LoadingUI.Hide();
			},
			delegate(GambitClient client) {
				LoadingUI.Hide();
				SceneSwitcher.Switch<GameScene>(client.Info);
			});
	}

	/// <summary>
	/// Answers a join request identified by member_id; the outcome is only stored in Local or
	/// passed to HandleError, with no caller callback.
	/// </summary>
	public void AcceptOrReject(bool accept, string member_id)
	{
		if (accept)
			LoadingUI.LocalizedShow("clubscene_member_accepting", "Accepting...");
		else
			LoadingUI.LocalizedShow("clubscene_member_rejecting", "Rejecting...");
		var req = new API999K.RespondJoinClubRequest
		{
			isAccept = accept,
			user_request_id = member_id
		};
		API999K.RespondJoinClub(req, sceneConfig_clubId, Local.Cache.user.access_token,
			delegate (RESTHub.RESTError e) {
				LoadingUI.Hide();
				API999K.HandleError(e, sceneConfig_clubId);
			},
			delegate (API999K.RespondJoinClubResponse response) {
				LoadingUI.Hide();
				Local.Store(response);
			});
	}

	/// <summary>
	/// Sendout, Claimback and their Agent and Downline variants share one shape. The request
	/// carries the target id and chip amount. A failure shows a localized dialog and, once it is
	/// dismissed, calls HandleError with the target id and then error. A success shows a
	/// notification before success runs.
	/// </summary>
	public void Sendout(string member_id, int chipAmount, System.Action<API999K.TransferChipResponse> success, System.Action<RESTHub.RESTError> error)
	{
		LoadingUI.LocalizedShow("clubscene_counter_sending", "Sending...");
		var req = new API999K.TransferChipRequest
		{
			member_id = member_id,
			chip = chipAmount,
		};

		API999K.TransferChip(req, sceneConfig_clubId, Local.Cache.user.access_token,
			delegate (RESTHub.RESTError e)
			{
				LoadingUI.Hide();
				string errorMsg = GetErrorMessage(e, "clubscene_counter_senderror_", "Send chips error " + e.apiErrorCode.ToString());
				AppDialog.Ok(errorMsg,
					delegate(AppDialog dialog) {
						API999K.HandleError(e, sceneConfig_clubId, member_id);
						error(e);
					});
			},
			delegate (API999K.TransferChipResponse response)
			{
				LoadingUI.Hide();
				Local.Store(response);
				NotificationUI.LocalizedShow("clubscene_counter_sendsuccess", "Send success!");
				success(response);
			}
		);
	}

	public void Claimback(string member_id, int chipAmount, System.Action<API999K.ClaimChipResponse> success, System.Action<RESTHub.RESTError> error)
	{
		LoadingUI.LocalizedShow("clubscene_counter_claiming", "Claiming...");

		var req = new API999K.ClaimChipRequest
		{
			member_id = member_id,
			chip = chipAmount,
		};

		API999K.ClaimChip(req, sceneConfig_clubId, Local.Cache.user.access_token,
			delegate (RESTHub.RESTError e)
			{
				LoadingUI.Hide();
				string errorMsg = GetErrorMessage(e, "clubscene_counter_claimerror_", "Claim chips error " + e.apiErrorCode.ToString());
				AppDialog.Ok(errorMsg,
					delegate(AppDialog dialog) {
						API999K.HandleError(e, sceneConfig_clubId, member_id);
						error(e);
					});
			},
			delegate (API999K.ClaimChipResponse response)
			{
				LoadingUI.Hide();
				Local.Store(response);
				NotificationUI.LocalizedShow("clubscene_counter_claimsuccess", "Claim success!");
				success(response);
			}
		);
	}

	/// <summary>
	/// Same flow as Sendout, but the target is an agent id and the request goes to
	/// TransferAgentChip.
	/// </summary>
	public void SendoutAgent(string agent_id, int chipAmount, System.Action<API999K.TransferAgentChipResponse> success, System.Action<RESTHub.RESTError> error)
	{
		LoadingUI.LocalizedShow("clubscene_counter_sending", "Sending...");
		var req = new API999K.TransferAgentChipRequest
		{
			agent_id = agent_id,
			chip = chipAmount,
		};

		API999K.TransferAgentChip(req, sceneConfig_clubId, Local.Cache.user.access_token,
			delegate (RESTHub.RESTError e)
			{
				LoadingUI.Hide();
				string errorMsg = GetErrorMessage(e, "clubscene_counter_senderror_", "Send chips error " + e.apiErrorCode.ToString());
				AppDialog.Ok(errorMsg,
					delegate(AppDialog dialog) {
						API999K.HandleError(e, sceneConfig_clubId, agent_id);
						error(e);
					});
			},
			delegate (API999K.TransferAgentChipResponse response)
			{
				LoadingUI.Hide();
				Local.Store(response);
				NotificationUI.LocalizedShow("clubscene_counter_sendsuccess", "Send success!");
				success(response);
			}
		);
	}

	public void ClaimbackAgent(string agent_id, int chipAmount, System.Action<API999K.ClaimAgentChipResponse> success, System.Action<RESTHub.RESTError> error)
	{
		LoadingUI.LocalizedShow("clubscene_counter_claiming", "Claiming...");

		var req = new API999K.ClaimAgentChipRequest
		{
			agent_id = agent_id,
			chip = chipAmount,
		};

		API999K.ClaimAgentChip(req, sceneConfig_clubId, Local.Cache.user.access_token,
			delegate (RESTHub.RESTError e)
			{
				LoadingUI.Hide();
				string errorMsg = GetErrorMessage(e, "clubscene_counter_claimerror_", "Claim chips error " + e.apiErrorCode.ToString());
				AppDialog.Ok(errorMsg,
					delegate(AppDialog dialog) {
						API999K.HandleError(e, sceneConfig_clubId, agent_id);
						error(e);
					});
			},
			delegate (API999K.ClaimAgentChipResponse response)
			{
				LoadingUI.Hide();
				Local.Store(response);
				NotificationUI.LocalizedShow("clubscene_counter_claimsuccess", "Claim success!");
				success(response);
			}
		);
	}


	/// <summary>
	/// Same flow as Sendout, routed to TransferDownlineChip.
	/// </summary>
	public void SendoutDownline(string member_id, int chipAmount, System.Action<API999K.TransferDownlineChipResponse> success, System.Action<RESTHub.RESTError> error)
	{
		LoadingUI.LocalizedShow("clubscene_counter_sending", "Sending...");
		var req = new API999K.TransferDownlineChipRequest
		{
			member_id = member_id,
			chip = chipAmount,
		};

		API999K.TransferDownlineChip(req, sceneConfig_clubId, Local.Cache.user.access_token,
			delegate (RESTHub.RESTError e)
			{
				LoadingUI.Hide();
				string errorMsg = GetErrorMessage(e, "clubscene_counter_senderror_", "Send chips error " + e.apiErrorCode.ToString());
				AppDialog.Ok(errorMsg,
					delegate(AppDialog dialog) {
						API999K.HandleError(e, sceneConfig_clubId, member_id);
						error(e);
					});
			},
			delegate (API999K.TransferDownlineChipResponse response)
			{
				LoadingUI.Hide();
				Local.Store(response);
				NotificationUI.LocalizedShow("clubscene_counter_sendsuccess", "Send success!");
				success(response);
			}
		);
	}

	public void ClaimbackDownline(string member_id, int chipAmount, System.Action<API999K.ClaimDownlineChipResponse> success, System.Action<RESTHub.RESTError> error)
	{
		LoadingUI.LocalizedShow("clubscene_counter_claiming", "Claiming...");

		var req = new API999K.ClaimDownlineChipRequest
		{
			member_id = member_id,
			chip = chipAmount,
		};

		API999K.ClaimDownlineChip(req, sceneConfig_clubId, Local.Cache.user.access_token,
			delegate (RESTHub.RESTError e)
			{
				LoadingUI.Hide();
				string errorMsg = GetErrorMessage(e, "clubscene_counter_claimerror_", "Claim chips error " + e.apiErrorCode.ToString());
				AppDialog.Ok(errorMsg,
					delegate(AppDialog dialog) {
						API999K.HandleError(e, sceneConfig_clubId, member_id);
						error(e);
					});
			},
			delegate (API999K.ClaimDownlineChipResponse response)
			{
				LoadingUI.Hide();
				Local.Store(response);
				NotificationUI.LocalizedShow("clubscene_counter_claimsuccess", "Claim success!");
				success(response);
			}
		);
	}

	/// <summary>
	/// Adds and removes an agent's downline members in one request, using the id arrays supplied by
	/// the caller.
	/// </summary>
	public void ChangeDownlines(string agent_id, string[] toAdds, string[] toRemoves,System.Action<API999K.ChangeDownlinesResponse> success, System.Action<RESTHub.RESTError> error)
	{
		LoadingUI.Show("Updating...");

		var req = new API999K.ChangeDownlinesRequest
		{
			agent_id = agent_id,
			add_member_ids = toAdds,
			rm_member_ids = toRemoves
		};

		API999K.ChangeDownlines(req, sceneConfig_clubId, Local.Cache.user.access_token,
			delegate (RESTHub.RESTError e)
			{
				LoadingUI.Hide();
				string errorMsg = GetErrorMessage(e, "x",  "Downlines update error " + e.apiErrorCode.ToString());
				AppDialog.Ok(errorMsg,
					delegate(AppDialog dialog) {
						API999K.HandleError(e, sceneConfig_clubId, agent_id);
						error(e);
					});
			},
			delegate (API999K.ChangeDownlinesResponse response)
			{
				LoadingUI.Hide();
				Local.Store(response);
				NotificationUI.LocalizedShow("x", "Downlines update success!");
				success(response);
			}
		);

	}

	/// <summary>
	/// The request goes to KickClubMember; unlike the chip transfers, a failure shows no dialog and
	/// goes straight to HandleError and error.
	/// </summary>
	public void DeleteMember(string member_id, System.Action<API999K.DeleteClubMemberResponse> success, System.Action<RESTHub.RESTError> error)
	{
		LoadingUI.LocalizedShow("clubscene_deletingmember", "Deleting Member...");

		var req = new API999K.DeleteClubMemberRequest {
			member_id = member_id,
		};

		API999K.KickClubMember(req, sceneConfig_clubId, Local.Cache.user.access_token, delegate (RESTHub.RESTError e)
		{
			LoadingUI.Hide();
			API999K.HandleError(e, sceneConfig_clubId, member_id);
			error(e);
		},
		delegate (API999K.DeleteClubMemberResponse response)
		{
			LoadingUI.Hide();
			Local.Store(response);
			NotificationUI.LocalizedShow("clubscene_memberdeleted", "Member deleted");
			success(response);
		});
	}

	/// <summary>
	/// Exchanges diamonds for club chips: the club id travels inside the request body, and strategy
	/// is passed to API999K.Shop as a separate argument.
	/// </summary>
	public void ClubShop(
		string shop_id,
		string strategy, 
		int input_diamond,
		int expected_chip,
		System.Action<API999K.ShopResponse> success,
		System.Action<RESTHub.RESTError> error)
	{
		var req = new API999K.ClubShopRequest
		{
			input_diamond = input_diamond,
			expected_chip = expected_chip,
			club_id = sceneConfig_clubId,
			shop_id = shop_id,
		};
		LoadingUI.LocalizedShow("clubscene_clubshop_exchanging", "Exchanging...");
		API999K.Shop(req, strategy, Local.Cache.user.access_token,
			delegate(RESTHub.RESTError e) {
				LoadingUI.Hide();
				API999K.HandleError (e, sceneConfig_clubId);
				error(e);
			},
			delegate(API999K.ShopResponse response) {
				LoadingUI.Hide();
				Local.Store(response);
				success(response);
			});
	}

	/// <summary>
	/// Forwards to the overload below with a null agent id.
	/// </summary>
	public void GetTradeRecords(API999K.GetTradeRecordsRequest.StartKey startKey, int limit, System.Action<API999K.GetTradeRecordsResponse> success, System.Action<RESTHub.RESTError> error)
	{
		GetTradeRecords(null, startKey, limit, success, error);
	}

	/// <summary>
	/// Fetches one page of trade records starting after startKey, passing limit through. It does
	/// not show the loading overlay itself but hides it on either result.
	/// </summary>
	public void GetTradeRecords(string agent_id, API999K.GetTradeRecordsRequest.StartKey startKey, int limit, System.Action<API999K.GetTradeRecordsResponse> success, System.Action<RESTHub.RESTError> error)
	{
		var req = new API999K.GetTradeRecordsRequest
		{
			start_key = startKey,
		};
		API999K.GetTradeRecords(req, this.sceneConfig_clubId, agent_id, limit, Local.Cache.user.access_token,
				delegate(RESTHub.RESTError e) {
					LoadingUI.Hide();
					API999K.HandleError (e, this.sceneConfig_clubId);
					error(e);
				},
			delegate(API999K.GetTradeRecordsResponse response) {
				LoadingUI.Hide();
				Local.Store(response);
				success(response);
			});
	}


	/// <summary>
	/// Shows an unlocalized loading text, then stores the agent detail response before passing it
	/// on.
	/// </summary>
	public void GetAgentDetail(string agent_id, System.Action<API999K.GetAgentDetailResponse> success, System.Action<RESTHub.RESTError> error)
	{
		LoadingUI.Show("Loading...");
		API999K.GetAgentDetail (sceneConfig_clubId, agent_id, Local.Cache.user.access_token,
			delegate(RESTHub.RESTError e) {
				LoadingUI.Hide();
				API999K.HandleError(e, this.sceneConfig_clubId);
				error(e);
			},
			delegate(API999K.GetAgentDetailResponse response) {
				LoadingUI.Hide();
				Local.Store(response);
				success(response);
			}
		);
	}
}
