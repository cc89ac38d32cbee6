using System;
using System.Collections.Generic;

/// <summary>
/// Opens table sessions: authenticates the signed-in user at a club table and creates (or reuses)
/// the GambitClient that connects to its table server.
/// </summary>
public static class Sessions
{
    /// <summary>
    /// API errors go through API999K.HandleError (e.g. a gone table is dropped from the cache)
    /// before error is called. gpsRestricted is not sent: the auth request carries no data, and
    /// the position goes with every table action (GPS).
    /// </summary>
    public static void Auth(string tableId, string clubId, bool gpsRestricted, Action<RESTHub.RESTError> error, Action<GambitClient> success)
    {
        API999K.AuthClubTable(new API999K.AuthClubTableRequest(), clubId, tableId, Local.Cache.user.access_token,
            delegate(RESTHub.RESTError e)
            {
                API999K.HandleError(e, clubId, null, tableId);
                error(e);
            },
            delegate(API999K.AuthClubTableResponse response)
            {
                GambitClient client = CreateClient(response.table_auth);
                if (client != null)
                    success(client);
                else
                    error(RESTHub.RESTError.ApplicationError("unusable table auth for table " + tableId));
            });
    }

    /// <summary>
    /// Authenticates each saved session again (a session holds no table key) and calls done once
    /// every one has answered, with the clients of those that succeeded; at once for none.
    /// </summary>
    public static void Restore(API999K.MeResponseBase.Session[] sessions, Action<GambitClient[]> done)
    {
        var clients = new List<GambitClient>();
        int waiting = sessions == null ? 0 : sessions.Length;
        if (waiting == 0)
        {
            done(clients.ToArray());
            return;
        }

        Action<GambitClient> answered = (client) =>
        {
            if (client != null)
                clients.Add(client);
            if (--waiting == 0)
                done(clients.ToArray());
        };

        foreach (var session in sessions)
        {
            bool gpsRestricted = session.settings != null && session.settings.gps_restricted;
            Auth(session.tableid, session.groupid, gpsRestricted, (e) => answered(null), answered);
        }
    }

    /// <summary>
    /// Null when the reply has no auth or names a gameplay this client does not play.
    /// </summary>
    static GambitClient CreateClient(API999K.AuthClubTableResponse.TableAuth auth)
    {
        API999K.RoomGamePlay gameplay;
        if (auth == null || auth.settings == null || auth.tableaddress == null
            || !Enum.TryParse(auth.settings.gameplay, out gameplay)
            || (gameplay != API999K.RoomGamePlay.ninek && gameplay != API999K.RoomGamePlay.pokdeng))
            return null;

        var info = new GambitClientInfo
        {
            gameplay = gameplay,
            room_id = auth.tableid,
            club_id = auth.groupid,
            session_token = auth.tablekey,
            server_endpoint = auth.tableaddress.ToString(),
            settings = auth.settings
        };
        return GambitEngine.Instance.GetOrCreateClient(info);
    }
}
