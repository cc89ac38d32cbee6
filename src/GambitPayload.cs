using System;
using System.Linq;
using Newtonsoft.Json;

/// <summary>
/// Base of every server payload; short field names must match the server JSON keys, so they cannot
/// be renamed.
/// </summary>
public abstract class GambitPayload
{
    //----- FROM SERVER: LEAVE IT BE
    public string en; //sesi token from GambitClient.Info;
    public ServerPayload_ErrorMessage e;
    //---- FROM SERVER but discard, will be replace/derrive by the local calculation
    public int ct; //current_time
    [NonSerialized, Obsolete("this is useless data, will be replace by derived property from the GameState data itself and the RecomendBetValues")]
    public int highest_bet;//it is not follow the original ID convention because we might remove this completly lated
    public int srt; //start_time | for JSON.parse
    public int frt; //finish_time| for JSON.parse
    public int fgd;
    public bool tbex; //Table is expired, found in HandInfo
    public int gi;
    public int ri;
    //----- Shared: LEAVE IT BE
    [NonSerialized, Obsolete("Player information isn't consistent between websocket and database.we'll probably will research this information by its ID, runtime and caching each of it for better possibly-shared-usage in the future")]
    public ServerPayload_ScoreBoard[] scoreboard; //Player information isn't consistent between websocket and database.we'll probably will research this information by its ID, runtime and caching each of it for better possibly-shared-usage in the future

    //----- Shared-Derived
    [Serializable]
    public class ServerPayload_Action { public string name; public ServerPayload_ActionParameter[] p; public ServerPayload_Hint[] h; public bool FindHintInt(string name, out int result) { for (int i = 0; i < h.Length; i++) if (h[i].type == "integer" && h[i].name == name) { result = int.Parse(h[i].val); return true; } result = 0; return false; } }
    [Serializable]
    public class ServerPayload_ActionParameter { public string name; public string type; }
    [Serializable]
    public class ServerPayload_ErrorMessage { public int code; public string message; public bool fatal; public bool verbose; }
    [Serializable]
    public class ServerPayload_ScoreBoard { public string userid; public string display_name; public int buyinamount; public double winningsamount; }
    [Serializable]
    public class ServerPayload_Sticker { public string sticker_id; public int start_time; public int finish_time; public int to_target; }
    [Serializable]
    public class ServerPayload_Hint { public string name; public string type; public string val; }
    [Serializable]
    public class ServerPayload_Topup { public int amo; [NonSerialized, Obsolete] public bool isRequest; }


    public abstract IGameState GameState { get; }
    public abstract int GameStateVersion { get; }
    public abstract IPlayerState SelfPlayerBase { get; }
    public abstract ServerPayload_Action[] SelfPlayerActions { get; }
    public abstract bool HasPossibleAction { get; }
    public abstract int? SelfSittingSlot { get; }
    public abstract bool IsEnded { get; }

    /// <summary>
    /// NonSerialized keeps this client-only state out of JSON, so each deserialized payload starts
    /// with a fresh instance.
    /// </summary>
    [NonSerialized] public PayloadLocalChanges localChanges = new PayloadLocalChanges(); //THIS IS ONLY USED AT THE CLIENT, BUT STILL I THINK THIS IS THE WAY OF SERVER TO TELL CLIENT
#pragma warning disable
    /// <summary>
    /// Both getters throw when SelfPlayerBase is null, e.g. for a spectator without a player state.
    /// </summary>
    public int self_deadline { get { return SelfPlayerBase.DeadLine; } }
    public int self_startline { get { return SelfPlayerBase.StartLine; } }
#pragma warning restore
    //private = GambitClient can only modify this value | public getter to access the value from any object
    public string SelfPlayerID { get; private set; } //This value specific only for realtime game, you won't get this in another way then using this getter at realtime update loop.

    //private = GambitClient can only modify this value 
    //public getter to access the value from any object
    public GambitClient Client { get; private set; }

    public void InjectClient(GambitClient client) { Client = client; }

    public void InjectSelfPlayerID(string selfPlayerId) { SelfPlayerID = selfPlayerId; }

    /// <summary>
    /// Needs Client to be injected first; with no cached club for the club id this returns false.
    /// </summary>
    public bool IsSelfPlayerAdmin
    {
        get
        {
            var club = Local.Cache.FindClub(Client.Info.club_id);
            return club != null && club.owner_id == SelfPlayerID;
        }
    }

    /// <summary>
    /// Returns false when SelfPlayerActions is empty, so an empty action list allows nothing.
    /// </summary>
    public bool IsValidAction(string action)
    {
        for (int i = 0; i < SelfPlayerActions.Length; i++)
            if (SelfPlayerActions[i].name == action)
                return true;
        return false;
    }

    /// <summary>
    /// A turn counts only when the player window lies inside the round window srt..frt; the
    /// deadline is exclusive, so at current_time equal to the deadline it is no longer the turn.
    /// </summary>
    public bool IsSelfTurn(GambitTimer timer)
    {
        double currentTime = timer.current_time;
        return self_startline >= srt && self_deadline <= frt && currentTime >= self_startline && currentTime < self_deadline;
    }

    /// <summary>
    /// timePassed is seconds since the start line, e.g. start 100 and time 103.5 give 3.5; -1 means
    /// not the turn.
    /// </summary>
    public bool IsSelfTurn(GambitTimer timer, out float timePassed) { if (IsSelfTurn(timer)) { timePassed = (float)(timer.current_time - self_startline); return true; } timePassed = -1; return false; }

    /// <summary>
    /// Casts both snapshots to T, so the registry must only hold payloads of type T or the cast
    /// throws.
    /// </summary>
    public class ChangeBase<T> where T : GambitPayload { public ChangeBase(PayloadRegistry.Change origin) { before = (T)origin.before; after = (T)origin.after; } public T before { get; private set; } public T after { get; private set; } }


    public interface IGameState
    {
        bool IsGameStart { get; }
        bool IsTableStart { get; }

        int MaxCards { get; }
        int CompetitorsCount { get; }

        bool HasWinner { get; }
    }

    public interface IPlayerState
    {

        int[] Cards { get; }

        int StartLine { get; } //time when user allow to take action
        int DeadLine { get; } //time when timer end

        bool IsPlaying { get; } //user can join the table but sit as a spectator

        string DefaultAction { get; }
        bool FindActionHint(string actionName, string hintName, out int result);
        void InjectDecryptionKey(byte[] decryptionKey);
        bool GetTimerAnimation(GambitTimer timer, out float fillPercent);
    }
}
