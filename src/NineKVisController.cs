using System;

/// <summary>
/// Root of the 9K and Pokdeng table visuals: holds the current payload and passes server changes
/// and local (not yet confirmed) changes on to the table UI below it.
/// </summary>
public class NineKVisController : GambitVisualController
{
    /// <summary>
    /// The latest accepted payload; null until the client has one.
    /// </summary>
    public NineKPayload Current { get; private set; }

    /// <summary>
    /// Raised for each payload the registry accepts, after Current is set to it.
    /// </summary>
    public event Action<NineKPayload.Change> Changed;

    /// <summary>
    /// Raised from Update once Current.localChanges was committed; the changes are consumed first,
    /// so a Commit made by a handler is raised again on the next frame.
    /// </summary>
    public event Action<NineKPayload> LocalChanged;

    protected override void Init()
    {
        Current = GambitClient.MessengingDevice.ServerPayload as NineKPayload;
    }

    /// <summary>
    /// Drops the UI handlers, so nothing reaches the table UI while it is torn down.
    /// </summary>
    protected override void UnInit()
    {
        Changed = null;
        LocalChanged = null;
    }

    protected override void ServerPayloadChanged(PayloadRegistry.Change change)
    {
        Current = (NineKPayload)change.after;
        if (Changed != null)
            Changed(new NineKPayload.Change(change));
    }

    protected override void OnUpdate()
    {
        if (Current != null && Current.localChanges.IsDirty)
        {
            Current.localChanges.Consume();
            if (LocalChanged != null)
                LocalChanged(Current);
        }
    }
}
