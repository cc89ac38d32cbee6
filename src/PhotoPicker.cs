using System;
using UnityEngine;

/// <summary>
/// Picks a photo from the device's library. This build has no photo library, so every pick ends at
/// once with no photo: the callback gets a response whose texture and base64 are null, and the
/// caller's base64 is left as it was.
/// </summary>
public class PhotoPicker
{
    public static PhotoPicker instance = new PhotoPicker();

    public class ImagePickResponse
    {
        public Texture2D texture;
        public string base64;
    }

    /// <summary>
    /// Returns whether a picker was opened (never, here). base64 would receive the picked photo.
    /// </summary>
    public bool Open(ref string base64, Action<ImagePickResponse> callback)
    {
        if (callback != null) callback(new ImagePickResponse());
        return false;
    }
}
