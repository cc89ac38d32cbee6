/// <summary>
/// Holds what the local player has changed that the server may not yet reflect: a bet, a seat
/// choice or unsit, and the last emitted turn action and pre-action with their timer timestamps.
/// IsDirty is a plain flag that Commit raises and Consume lowers, leaving the fields untouched.
/// </summary>
public class PayloadLocalChanges {

    public bool IsDirty { get; private set; }

    public void Commit() { this.IsDirty = true; }
    public void Consume() { this.IsDirty = false; }

    public int? bet;

    private int? _sitSlot;
    /// <summary>
    /// Assigning any seat, including null, resets unsit to false, while setting unsit does not
    /// clear the seat.
    /// </summary>
    public int? sitSlot
    {
        get
        {
            return _sitSlot;
        }

        set
        {
            _sitSlot = value;
            this.unsit = false;
        }
    }
    public bool unsit;

    public string emitted_turnaction;
    public double emitted_turnaction_timestamp;

    public string emitted_preaction;
    public double emitted_preaction_timestamp;

    /// <summary>
    /// A turn action takes priority over a pre-action, and empty strings count as none.
    /// </summary>
    public string PlayAction
    {
        get
        {
            if (!string.IsNullOrEmpty(emitted_turnaction))
            {
                return emitted_turnaction;
            }

            if (!string.IsNullOrEmpty(emitted_preaction))
            {
                return emitted_preaction;
            }

            return null;
        }
    }

    public bool HasPlayAction
    {
        get
        {
            return !string.IsNullOrEmpty(this.emitted_turnaction) ||
                !string.IsNullOrEmpty(this.emitted_preaction);
        }
    }

    /// <summary>
    /// Uses the same priority and also returns the time since the chosen action's timestamp. For
    /// example, current_time 105.0 and a timestamp of 103.5 give 1.5. Returns false with null and 0
    /// when neither action is set.
    /// </summary>
    public bool GetPlayAction(GambitTimer timer, out string playAction, out double timeDiff)
    {
        if (this.has_emitted_turnaction)
        {
            timeDiff = this.emitted_turnaction_diff(timer);
            playAction = this.emitted_turnaction;
            return true;
        }

        if (this.has_emitted_preaction)
        {
            timeDiff = this.emitted_preaction_diff(timer);
            playAction = this.emitted_preaction;
            return true;
        }

        timeDiff = 0;
        playAction = null;
        return false;
    }

    public bool has_emitted_turnaction { get { return !string.IsNullOrEmpty(this.emitted_turnaction); } }
    public double emitted_turnaction_diff(GambitTimer timer) { return timer.current_time - this.emitted_turnaction_timestamp; }

    public bool has_emitted_preaction { get { return !string.IsNullOrEmpty(this.emitted_preaction); } }
    public double emitted_preaction_diff(GambitTimer timer) { return timer.current_time - this.emitted_preaction_timestamp; }
}
