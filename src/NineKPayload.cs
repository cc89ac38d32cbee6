using System;
using UnityEngine;

/// <summary>
/// Server payload of the 9K and Pokdeng tables (both gameplays use it). Short lowercase fields are
/// the JSON keys of the wire format and cannot be renamed; PascalCase members are derived from
/// them. Fields that callers read without a null check start non-null, as Unity's JsonUtility
/// leaves them when the key is missing.
/// </summary>
[Serializable]
public class NineKPayload : GambitPayload
{
    public int v; //game state version
    public NineKGameState gs = new NineKGameState();

    public override IGameState GameState { get { return gs; } }
    public override int GameStateVersion { get { return v; } }
    public override IPlayerState SelfPlayerBase { get { return SelfPlayer; } }

    /// <summary>
    /// Empty, never null, when there is no self player or it is offered nothing.
    /// </summary>
    public override ServerPayload_Action[] SelfPlayerActions
    {
        get
        {
            var self = SelfPlayer;
            return self != null && self.acts != null ? self.acts : new ServerPayload_Action[0];
        }
    }

    /// <summary>
    /// True while the self player is still in the hand and its turn window has not passed yet, so
    /// an advance action can still be played.
    /// </summary>
    public override bool HasPossibleAction
    {
        get
        {
            var self = SelfPlayer;
            return self != null && self.is_playing_and_not_folded && self.dl > ct;
        }
    }

    /// <summary>
    /// The slot of the self player's seat, else the seat just chosen locally (localChanges.sitSlot)
    /// until the server answers, else null while standing or only watching.
    /// </summary>
    public override int? SelfSittingSlot
    {
        get
        {
            var seat = gs == null ? null : NineKGameState.Find(gs.comp, SelfPlayerID);
            return seat != null ? seat.slot : localChanges.sitSlot;
        }
    }

    /// <summary>
    /// The hand is settled once a winner is marked; this holds until the next hand is dealt.
    /// </summary>
    public override bool IsEnded { get { return gs != null && gs.HasWinner; } }

    /// <summary>
    /// The self player's seat entry, else its visitor entry, else null. Returns the same object as
    /// the array entry, so callers may compare it by reference with gs.comp[i].
    /// </summary>
    public NineKPlayer SelfPlayer
    {
        get
        {
            if (gs == null)
                return null;
            var self = NineKGameState.Find(gs.comp, SelfPlayerID) ?? NineKGameState.Find(gs.vis, SelfPlayerID);
            // The gameplay is on the game state only; DefaultAction reads it from the player.
            if (self != null)
                self.gameplay = gs.gp;
            return self;
        }
    }

    /// <summary>
    /// Whether the pokdeng manual reveal should start for this player now: only the self player,
    /// with manual reveal on and auto-play off, its cards decrypted and not seen yet, the hand not
    /// ended, and a hand (game, round, card count) other than the one last revealed.
    /// </summary>
    public bool IsValidToReveal(NineKVisController control, NineKPlayer player, int lastGi, int lastRi, int lastCamo)
    {
        if (player == null || player != SelfPlayer || IsEnded || player.seen)
            return false;
        if (!ManualReveal.IsOn || control.GambitClient.AutoPlay.IsOn)
            return false;
        if (player.cards == null || player.cards.Length == 0)
            return false;
        return gi != lastGi || ri != lastRi || player.camo != lastCamo;
    }

    [Serializable]
    public class NineKGameState : IGameState
    {
        public string gp; //gameplay: "ninek" | "pokdeng"
        public bool tbst; //table started
        public NineKPlayer[] comp = new NineKPlayer[0]; //competitors, one per seat, indexed by slot
        public NineKPlayer[] vis = new NineKPlayer[0]; //visitors
        public ControllerCards cont; //pokdeng "shot" controller cards
        public SummaryPot[] smp;

        [Serializable]
        public class ControllerCards { public int[] c; public int m; }
        [Serializable]
        public class SummaryPot { public float val; }

        public bool IsTableStart { get { return tbst; } }

        /// <summary>
        /// A hand has been dealt: some seated player takes part in it.
        /// </summary>
        public bool IsGameStart
        {
            get
            {
                for (int i = 0; i < comp.Length; i++)
                    if (comp[i].Exists && comp[i].play)
                        return true;
                return false;
            }
        }

        public int MaxCards { get { return 3; } }

        public int CompetitorsCount
        {
            get
            {
                int count = 0;
                for (int i = 0; i < comp.Length; i++)
                    if (comp[i].Exists)
                        count++;
                return count;
            }
        }

        public int NonFoldCompetitorsCount
        {
            get
            {
                int count = 0;
                for (int i = 0; i < comp.Length; i++)
                    if (comp[i].Exists && comp[i].is_playing_and_not_folded)
                        count++;
                return count;
            }
        }

        public bool HasWinner
        {
            get
            {
                for (int i = 0; i < comp.Length; i++)
                    if (comp[i].Exists && comp[i].win)
                        return true;
                return false;
            }
        }

        /// <summary>
        /// Whether the id has a seat; with mustPlay the seat must also take part in the hand.
        /// </summary>
        public bool IsCompetitor(string playerId, bool mustPlay = false)
        {
            var seat = Find(comp, playerId);
            return seat != null && (!mustPlay || seat.play);
        }

        /// <summary>
        /// The seated player whose turn it is at the timer's time, or null between turns.
        /// </summary>
        public NineKPlayer CurrentTurnPlayer(GambitTimer timer)
        {
            for (int i = 0; i < comp.Length; i++)
                if (comp[i].Exists && comp[i].IsCurrentTurn(timer))
                    return comp[i];
            return null;
        }

        public bool HasWinningPot(NineKPlayer p) { return p.win; }

        /// <summary>
        /// The player's own win (positive) or loss (negative) of this hand.
        /// </summary>
        public float SumWinLossRelation(NineKPlayer p) { return p.wl; }

        /// <summary>
        /// Place of the player in the deal: players still in the hand are counted seat by seat,
        /// starting after the dealer, so the dealer (if any) is served last. Without a dealer the
        /// count starts at seat 0.
        /// </summary>
        public int DrawingCardOrder(NineKPlayer p)
        {
            int dealerSlot = -1;
            for (int i = 0; i < comp.Length; i++)
                if (comp[i].Exists && comp[i].type == "dealer")
                    dealerSlot = i;

            int order = 0;
            for (int k = 1; k <= comp.Length; k++)
            {
                var seat = comp[(dealerSlot + k + comp.Length) % comp.Length];
                if (seat == p)
                    break;
                if (seat.Exists && seat.is_playing_and_not_folded)
                    order++;
            }
            return order;
        }

        /// <summary>
        /// The existing entry with this id, or null; an empty id never matches.
        /// </summary>
        public static NineKPlayer Find(NineKPlayer[] players, string playerId)
        {
            if (players == null || string.IsNullOrEmpty(playerId))
                return null;
            for (int i = 0; i < players.Length; i++)
                if (players[i] != null && players[i].id == playerId)
                    return players[i];
            return null;
        }
    }

    [Serializable]
    public class NineKPlayer : IPlayerState
    {
        public string id; //empty for an empty seat
        public int slot;
        public string type; //"player" | "dealer"
        public ServerPayload_Action act = new ServerPayload_Action(); //last action
        public ServerPayload_Action[] acts = new ServerPayload_Action[0]; //offered actions, only on one's own entry
        public int camo; //card amount
        public int[] bets; //per round, the last is the current one
        public int ch; //chips
        public int ch_p; //chips before this hand
        public int sl; //turn start line
        public int dl; //turn deadline
        public bool quit;
        public bool seen;
        public bool win;
        public ServerPayload_Topup tp = new ServerPayload_Topup(); //pending top-up
        public bool insf; //insufficient chips
        public bool play; //takes part in the hand
        public float wl; //win/loss of this hand
        public string ec; //base64 ciphertext of the own cards
        public string iv; //base64 IV of ec
        public int[] c; //cards shown in the clear once the hand is settled, only on others' entries
        public HandHistory h = new HandHistory(); //last hand
        public HandHistory[] hs; //history page, only in "gethistories" replies

        [NonSerialized] int[] decrypted;
        [NonSerialized] public string gameplay;

        public int ch_int { get { return ch; } }
        public int ch_p_int { get { return ch_p; } }

        public bool Exists { get { return !string.IsNullOrEmpty(id); } }
        public bool is_folded { get { return act != null && act.name == "fold"; } }
        public bool is_playing_and_not_folded { get { return play && !is_folded; } }
        public bool is_not_playing_or_folded { get { return !play || is_folded; } }

        /// <summary>
        /// Own cards once InjectDecryptionKey succeeds, another player's once shown (c); else null.
        /// </summary>
        public int[] cards { get { return decrypted ?? (c != null && c.Length > 0 ? c : null); } }
        public int[] Cards { get { return cards; } }
        public int StartLine { get { return sl; } }
        public int DeadLine { get { return dl; } }
        public bool IsPlaying { get { return play; } }

        /// <summary>
        /// What the server does at the deadline: stand ("check") in pokdeng, "fold" in 9K. Known
        /// only once the entry was reached through NineKPayload.SelfPlayer; "fold" before.
        /// </summary>
        public string DefaultAction { get { return gameplay == "pokdeng" ? "check" : "fold"; } }

        /// <summary>
        /// Turn window sl..dl, deadline exclusive, lying inside the round window of the timer.
        /// </summary>
        public bool IsCurrentTurn(GambitTimer timer)
        {
            double now = timer.current_time;
            return sl >= timer.start_round_time && dl <= timer.finish_round_time && now >= sl && now < dl;
        }

        /// <summary>
        /// fillPercent is the part of the turn still left, e.g. sl 100, dl 130 and time 120 give
        /// 0.33; false and 0 when it is not this player's turn.
        /// </summary>
        public bool GetTimerAnimation(GambitTimer timer, out float fillPercent)
        {
            if (!IsCurrentTurn(timer))
            {
                fillPercent = 0;
                return false;
            }
            fillPercent = Mathf.Clamp01((float)((dl - timer.current_time) / (dl - sl)));
            return true;
        }

        public ServerPayload_Action FindAction(string name)
        {
            if (acts == null)
                return null;
            for (int i = 0; i < acts.Length; i++)
                if (acts[i].name == name)
                    return acts[i];
            return null;
        }

        public bool FindActionHint(string actionName, string hintName, out int result)
        {
            var action = FindAction(actionName);
            if (action != null && action.h != null)
                return action.FindHintInt(hintName, out result);
            result = 0;
            return false;
        }

        /// <summary>
        /// Chips that went between the two players this hand, seen from this one. Each player
        /// settles with the dealer alone, so its wl is what it won (positive) or lost (negative)
        /// against the dealer; two players, or two dealers, exchanged nothing and give 0.
        /// </summary>
        public float GetWinLossRelation(NineKPlayer other)
        {
            if (type == "dealer" && other.type != "dealer")
                return -other.wl;
            if (type != "dealer" && other.type == "dealer")
                return wl;
            return 0;
        }

        /// <summary>
        /// Decrypts ec with iv into cards, one byte per card and camo cards. Own cards come from
        /// here only, so shown cards (c) are dropped. With no ciphertext or key, or a failed
        /// decryption (also a wrong key, seen as a byte that is no card index), cards is left as it
        /// was.
        /// </summary>
        public void InjectDecryptionKey(byte[] decryptionKey)
        {
            c = null;
            if (decryptionKey == null || string.IsNullOrEmpty(ec) || string.IsNullOrEmpty(iv))
                return;

            byte[] plain;
            try
            {
                plain = GambitCrypto.DecryptBytesAES(Convert.FromBase64String(ec), decryptionKey, Convert.FromBase64String(iv), camo);
            }
            catch (FormatException)
            {
                return;
            }
            if (plain == null)
                return;

            var decrypted = new int[plain.Length];
            for (int i = 0; i < plain.Length; i++)
            {
                if (plain[i] >= 52)
                    return;
                decrypted[i] = plain[i];
            }
            this.decrypted = decrypted;
        }
    }

    [Serializable]
    public class HandHistory
    {
        public HistoryData p = new HistoryData(); //self; an empty id means no record
        public HistoryData[] comp = new HistoryData[0]; //the others

        [Serializable]
        public class HistoryData
        {
            public string id;
            public int[] c = new int[0]; //cards
            public int camo; //card amount
            public float wlam; //win/loss amount
        }
    }

    public class Change : ChangeBase<NineKPayload>
    {
        public Change(PayloadRegistry.Change origin) : base(origin) { }
    }
}
