using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows a user's or club's avatar on the RawImage of the same object. A custom ("ct") avatar is
/// downloaded once by its avatar_custom_id and kept for the rest of the run; any other source
/// (facebook, built-in, none) shows defaultTexture. The default shows while a download runs, and a
/// download that ends after another avatar was asked for is not shown.
/// </summary>
public class AvatarImage : MonoBehaviour
{
    public Texture defaultTexture;

    static Dictionary<string, Texture2D> downloaded = new Dictionary<string, Texture2D>();
    static Dictionary<string, Action<Texture2D>> downloading = new Dictionary<string, Action<Texture2D>>();

    RawImage _rawImage;
    string wantedCustomId;

    public void LoadAvatar(Local.State.Club club)
    {
        if (club == null) { Show(defaultTexture); return; }
        LoadAvatar(club.id, string.Empty, club.avatar_source, club.avatar_custom_id, string.Empty, club.avatar_timestamp);
    }

    public void LoadAvatar(Local.State.User user)
    {
        if (user == null) { Show(defaultTexture); return; }
        LoadAvatar(user.id, user.facebook_id, user.avatar_source, user.avatar_custom_id, string.Empty, user.avatar_timestamp);
    }

    public void LoadAvatar(Local.State.User.SubAccount account)
    {
        if (account == null) { Show(defaultTexture); return; }
        LoadAvatar(account.id, account.facebook_id, account.avatar_source, account.avatar_custom_id, string.Empty, account.avatar_timestamp);
    }

    public void LoadAvatar(string id, string facebookId, string avatarSource, string avatarCustomId, string avatarBuiltinId, string avatarTimestamp)
    {
        if (avatarSource != "ct" || string.IsNullOrEmpty(avatarCustomId))
        {
            Show(defaultTexture);
            return;
        }
        Texture2D texture;
        if (downloaded.TryGetValue(avatarCustomId, out texture))
        {
            Show(texture);
            return;
        }
        Show(defaultTexture);
        wantedCustomId = avatarCustomId;
        Download(avatarCustomId, (result) =>
        {
            // Skipped when this object is gone or was given another avatar meanwhile.
            if (this != null && result != null && wantedCustomId == avatarCustomId)
            {
                Show(result);
            }
        });
    }

    /// <summary>
    /// Puts a texture on the image and drops any download still wanted.
    /// </summary>
    protected void Show(Texture texture)
    {
        wantedCustomId = null;
        if (_rawImage == null) _rawImage = GetComponent<RawImage>();
        if (_rawImage != null) _rawImage.texture = texture;
    }

    /// <summary>
    /// One request per id at a time; everyone asking meanwhile is called back with the same
    /// texture, or with null when the download failed (it is then tried again on the next ask).
    /// </summary>
    static void Download(string customId, Action<Texture2D> done)
    {
        if (downloading.ContainsKey(customId))
        {
            downloading[customId] += done;
            return;
        }
        downloading[customId] = done;
        var request = new API999K.DownloadRequest();
        request.avatar_ids = new string[] { customId };
        API999K.Download(request, (error) =>
        {
            Finish(customId, null);
        }, (response) =>
        {
            Texture2D texture = null;
            if (response.avatar_customs != null)
            {
                foreach (var custom in response.avatar_customs)
                {
                    if (custom.id == customId) texture = Decode(custom.avatar);
                }
            }
            if (texture != null) downloaded[customId] = texture;
            Finish(customId, texture);
        });
    }

    static void Finish(string customId, Texture2D texture)
    {
        var done = downloading[customId];
        downloading.Remove(customId);
        done(texture);
    }

    /// <summary>
    /// Plain base64, or a data URL ("data:image/png;base64,..."); null when it is not an image.
    /// </summary>
    static Texture2D Decode(string base64)
    {
        if (string.IsNullOrEmpty(base64)) return null;
        int comma = base64.IndexOf(',');
        if (base64.StartsWith("data:") && comma >= 0) base64 = base64.Substring(comma + 1);
        try
        {
            var texture = new Texture2D(2, 2);
            return texture.LoadImage(Convert.FromBase64String(base64)) ? texture : null;
        }
        catch (FormatException)
        {
            return null;
        }
    }
}
