using static API999K;

using System.Text;

/// <summary>
/// Class that store info to create / connect to a specific Gambit room.
/// </summary>
public class GambitClientInfo
{
  public RoomGamePlay gameplay;
  public string room_id;
  public string club_id;
  public string session_token;
  public string server_endpoint;
  public NewRoomFormData settings;

  /// <summary>
  /// Generate the 16-bytes key used to decrypt message from Gambit server based on session token.
  /// Will return null if <see cref="session_token"/> is not set (null or empty).
  /// </summary>
  /// <returns>16 bytes key to decrypt message from Gambit server</returns>
  public byte[] GenerateDecryptionKey()
  {
    if (string.IsNullOrEmpty(session_token))
    {
      return null;
    }
    else
    {
      try
      {
        string hashedKey = GambitCrypto.GenerateSHA256String(session_token);
        // shorten to 16 digits
        hashedKey = hashedKey.Substring(0, 16);
        // lower case for javascript compatibility
        hashedKey = hashedKey.ToLower();
        return Encoding.ASCII.GetBytes(hashedKey);
      }
      catch(System.Exception)
      {
        // Any hashing failure yields null, the same as an unset token.
        return null;
      }
    }
  }
}
