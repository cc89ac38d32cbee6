/*
 * Static helpers fetch club members, club tables or the current user through API999K, using the
 * cached access token, and store each response with Local.Store. Each helper checks its
 * preconditions first: the club must be in Local.Cache, and an optional skip condition must not
 * hold. When a check fails, the helper calls error right away and returns false; otherwise it
 * starts the request and returns true, and the result arrives later through the callbacks. Me uses
 * a static flag to block overlapping calls. After a successful Me, OnMeQueried refreshes tables
 * and members for the club shown in ClubScene or GameScene.
 */
using UnityEngine;

public static class GlobalQuery
{
	public static bool QueryClubMember(string clubid, string memberid,
		bool onlyIfNotExist = false,
		System.Action<RESTHub.RESTError> error = null, System.Action<API999K.GetClubMemberResponse> success = null)
	{
		// get club
		Local.State.Club club = Local.Cache.FindClub(clubid);
		if (club == null)
		{
			if (error != null)
			{
				// error runs synchronously here, before the method returns false.
				error(RESTHub.RESTError.ApplicationError("unable to find club when querying member clubid:" + clubid + " memnerid:" + memberid));
			}
			return false;
		}

		// check if member exist
		if (onlyIfNotExist)
		{
			// With onlyIfNotExist, a member already in the cached club makes the call report an
			// error and skip the fetch.
			Local.State.Club.Member existing = club.FindMember(memberid);
			if (existing != null)
			{
				if (error != null)
				{
					error(RESTHub.RESTError.ApplicationError("member already exist when querying member clubid:" + clubid + " memberid:" + memberid));
				}

				return false;
			}
		}

		// fetch
		API999K.GetClubMember(clubid, memberid, Local.Cache.user.access_token, delegate (RESTHub.RESTError e)
		{
			if (error != null)
			{
				error(e);
			}
		}
		, delegate (API999K.GetClubMemberResponse response)
		{
			if (success != null)
			{
				success(response);
			}

			// Store runs after the caller's success callback, so that callback sees Local.Cache as
			// it was before this response.
			Local.Store(response);
		});

		return true;
	}

	public static bool QueryClubMembers(string clubid,
		bool onlyIfMembersCountUnmatched = false,
		System.Action<RESTHub.RESTError> error = null, System.Action<API999K.GetClubMembersResponse> success = null)
	{
		// get club
		Local.State.Club club = Local.Cache.FindClub(clubid);
		if (club == null)
		{
			if (error != null)
			{
				error(RESTHub.RESTError.ApplicationError("unable to find club when querying members clubid:" + clubid));
			}
			return false;
		}

		// check if member count matches
		if (onlyIfMembersCountUnmatched)
		{
			// Null members counts as zero. For example, 10 cached members against member_count 12
			// triggers a fetch, while null members against member_count 0 counts as matched and
			// skips it.
			int localMembersCount = club.members == null ? 0 : club.members.Length;
			if (localMembersCount == club.member_count)
			{
				if (error != null)
				{
					error(RESTHub.RESTError.ApplicationError("members count already matched when querying members clubid:" + clubid));
				}

				return false;
			}
		}

		// fetch
		API999K.GetClubMembers(clubid, Local.Cache.user.access_token, delegate (RESTHub.RESTError e)
		{
			if (error != null)
			{
				error(e);
			}
		}
        , delegate (API999K.GetClubMembersResponse response)
		{
			if (success != null)
			{
				success(response);
			}

			Local.Store(response);
		});

		return true;
	}

	public static bool QueryClubTables(string clubid,
		bool onlyIfNullTables = false,
		System.Action<RESTHub.RESTError> error = null, System.Action<API999K.GetClubTablesResponse> success = null)
	{
		// get club
		Local.State.Club club = Local.Cache.FindClub(clubid);
		if (club == null)
		{
			if (error != null)
			{
				error(RESTHub.RESTError.ApplicationError("unable to find club when querying tables clubid:" + clubid));
			}
			return false;
		}

		// check if tables are already loaded
		if (onlyIfNullTables)
		{
			// Any non-null tables array, even an empty one, counts as loaded.
			if (club.tables != null)
			{
				if (error != null)
				{
					error(RESTHub.RESTError.ApplicationError("tables not null when querying tables clubid:" + clubid));
				}

				return false;
			}
		}

		// fetch
		API999K.GetClubTables(clubid, Local.Cache.user.access_token, delegate (RESTHub.RESTError e)
		{
			// Table errors go through API999K.HandleError, with the club id, before the caller's
			// error callback.
			API999K.HandleError(e, clubid);
			if (error != null)
			{
				error(e);
			}
		}
        , delegate (API999K.GetClubTablesResponse response)
		{
			if (success != null)
			{
				success(response);
			}

			Local.Store(response);
		});

		return true;
	}

    /// <summary>
    /// _queryingMe is true from the start of the request until one of its callbacks finishes; a Me
    /// call in between returns false with "already querying me".
    /// </summary>
    private static bool _queryingMe = false;
    public static bool Me(bool silent = true,
                        System.Action<RESTHub.RESTError> error = null, System.Action<API999K.MeResponseBase> success = null)
    {
        if(_queryingMe)
        {
            if (error != null)
            {
                error(RESTHub.RESTError.ApplicationError("already querying me"));
            }

            return false;
        }

        // get user
        if (Local.Cache == null || Local.Cache.user == null)
        {
            // A missing cache or missing user both fail before any request is sent.
            if (error != null)
            {
                error(RESTHub.RESTError.ApplicationError("unable to find current user when querying me"));
            }

            return false;
        }

        // Only the non-silent form shows the overlay, but both callbacks call LoadingUI.Hide
        // whatever silent is.
        if (!silent)
        {
            LoadingUI.LocalizedShow("global_refreshing", "Loading...");
        }

        _queryingMe = true;

        API999K.Me(Local.Cache.user.access_token, 
            delegate (RESTHub.RESTError e)
            {
                LoadingUI.Hide();
                API999K.HandleError(e);
                if (error != null)
                {
                    error(e);
                }

                _queryingMe = false;
            },
            delegate (API999K.MeResponseBase response)
            {
                LoadingUI.Hide();
                // Unlike the club queries, Store runs before the success callback, so the callback
                // sees the updated cache.
                Local.Store(response);
                if (success != null)
                {
                    success(response);
                }

                OnMeQueried();

                // The flag is cleared last, so a Me call made from inside success or from
                // OnMeQueried is rejected.
                _queryingMe = false;
            });

        return true;
    }

    private static void OnMeQueried()
    {
        string club_id = null;
        // The club id comes from the active scene: the ClubScene's club, or the club of the
        // GameScene's client if that client is not killed. Other scenes refresh nothing.
        if (SceneSwitcher.CurrentScene == typeof(ClubScene).Name)
        {
            ClubScene clubScene = GameObject.FindObjectOfType<ClubScene>();
            if (clubScene != null && clubScene.club != null)
            {
                club_id = clubScene.club.id;
            }
        }
        else if (SceneSwitcher.CurrentScene == typeof(GameScene).Name)
        {
            GameScene gameScene = GameObject.FindObjectOfType<GameScene>();
            if (gameScene != null && gameScene.gambitClient != null && !gameScene.gambitClient.IsKilled)
            {
                club_id = gameScene.gambitClient.Info.club_id;
            }
        }

        if (!string.IsNullOrEmpty(club_id))
        {
            // Both calls use the default flags, so they always fetch while the club is cached;
            // their results go only to Local.Store.
            QueryClubTables(club_id);
            QueryClubMembers(club_id);
        }
    }
}
