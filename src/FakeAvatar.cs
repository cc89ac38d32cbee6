using UnityEngine;

/// <summary>
/// An avatar whose picture can also be set by hand: the guest picture for an empty or unknown
/// player, or a picked photo shown before it is uploaded. Loads avatars like AvatarImage, club
/// members included.
/// </summary>
public class FakeAvatar : AvatarImage
{
    public Texture guestTexture;

    public void LoadAvatar(Local.State.Club.Member member)
    {
        if (member == null) { Show(guestTexture); return; }
        LoadAvatar(member.id, member.facebook_id, member.avatar_source, member.avatar_custom_id, member.avatar_builtin_id, member.avatar_timestamp);
    }

    public void SetDefaultGuestTexture()
    {
        Show(guestTexture);
    }

    public void SetTempTexture(Texture2D texture)
    {
        Show(texture);
    }
}
