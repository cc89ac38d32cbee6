using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Loads the avatars of list rows lazily: a registered row gets its avatar the first frame its
/// avatar is active, so rows hidden by a filter or not yet shown cost no download. A club member's
/// avatar fields are read from Local.Cache at that moment.
/// </summary>
public class AvatarVisibilityDetector : MonoBehaviour
{
    public enum AvatarType { ClubMember }

    public class Meta
    {
        public AvatarType avatarType;
        public string club_id;
        public string member_id;
    }

    List<IDetectableAvatar> waiting = new List<IDetectableAvatar>();

    public void Clear()
    {
        waiting.Clear();
    }

    public void Register(IDetectableAvatar item)
    {
        waiting.Add(item);
    }

    void Update()
    {
        for (int i = waiting.Count - 1; i >= 0; i--)
        {
            var avatar = waiting[i].Avatar;
            // Destroyed rows are dropped; hidden ones wait.
            if (avatar == null)
            {
                waiting.RemoveAt(i);
            }
            else if (avatar.gameObject.activeInHierarchy)
            {
                Load(avatar, waiting[i].AvatarMeta);
                waiting.RemoveAt(i);
            }
        }
    }

    static void Load(AvatarImage avatar, Meta meta)
    {
        if (meta.avatarType == AvatarType.ClubMember)
        {
            var club = Local.Cache == null ? null : Local.Cache.FindClub(meta.club_id);
            var member = club == null ? null : club.FindMember(meta.member_id);
            // A member not in the cache (a pending join request, say) shows the default picture.
            if (member == null) avatar.LoadAvatar(meta.member_id, null, null, null, null, null);
            else avatar.LoadAvatar(member.id, member.facebook_id, member.avatar_source, member.avatar_custom_id, member.avatar_builtin_id, member.avatar_timestamp);
        }
    }
}
