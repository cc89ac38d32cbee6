/*
 * Defines the string names of table actions and events shared across the game code.
 * GambitSoundPlayer uses several of them as dictionary keys to choose an audio source, so a value
 * here must match the key used when a sound is requested.
 */
using UnityEngine;

public class CommonGambitActions
{
	/// <summary>
	/// State exchange names.
	/// </summary>
	public const string SYNC = "sync";
	public const string GETSTATE = "getstate";
	public const string PUSHSTATE = "pushstate";

	/// <summary>
	/// Seat and table control names.
	/// </summary>
	public const string SIT = "sit";
	public const string STAND = "stand";
	public const string STARTTABLE = "starttable";

	/// <summary>
	/// Player betting actions; BET and CALL share one sound and RAISE has its own.
	/// </summary>
	public const string FOLD = "fold";
	public const string CALL= "call";
	public const string RAISE = "raise";
	public const string CHECK = "check";
	public const string BET = "bet";
	public const string ALLIN = "allin";
	public const string PRE_FC = "pre_fc";
	public const string PRE_CALLX = "pre_callx";
    public const string PRE_CALLANY = "pre_callany";
    public const string TOPUP = "topup";

    /// <summary>
    /// Rate-name prefixes and their three numbered variants for bet and raise.
    /// </summary>
    public const string BET_RATE_NAME= "bet_r";
    public const string BET_R1= "bet_r1";
    public const string BET_R2 = "bet_r2";
    public const string BET_R3 = "bet_r3";
    public const string RAISE_RATE_NAME= "raise_r";
    public const string RAISE_R1= "raise_r1";
    public const string RAISE_R2 = "raise_r2";
    public const string RAISE_R3 = "raise_r3";

    /// <summary>
    /// Table events, each mapped to its own sound effect.
    /// </summary>
    public const string DEAL = "deal";
    public const string FLIP = "flip";
    public const string GATHERCHIPS = "gatherchips";
    public const string GETCHIPS_ME = "getchips_me";
    public const string GETCHIPS_OTHER = "getchips_other";
    public const string MYTURN = "myturn";
    public const string TICKCHIP = "tickchip";
    public const string TIMESUP = "timesup";
    public const string TURN = "turn";

	/// <summary>
	/// Other table and session action names.
	/// </summary>
	public const string STIMULATE = "stimulate";
	public const string ENTER = "enter";
	public const string LEAVE = "leave";
	public const string SENDSTICKER = "sendsticker";
	public const string EXTENDACTIONTIME = "extendactiontime";
	public const string GETHISTORIES = "gethistories";
	public const string DISBANDTABLE = "disbandtable";
}
