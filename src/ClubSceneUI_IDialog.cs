public partial class ClubSceneUI
{
    /// <summary>
    /// A club-scene dialog. It is also a sub-UI, so ClubSceneUI.Invalidate refreshes every dialog,
    /// hidden ones included; several dialogs build their lists in Invalidate before they are
    /// first shown.
    /// </summary>
    public interface IDialog : ISubUI
    {
    }
}
