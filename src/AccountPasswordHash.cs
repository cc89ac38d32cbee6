/*
 * Turns a password into the first 20 lowercase hex characters of its UTF-8 MD5 digest.
 */
using System.Security.Cryptography;
using System.Text;

public static class AccountPasswordHash {
    public static string Hash(string password) {
        using (var md5Hash = MD5.Create()) {
            byte[] data = md5Hash.ComputeHash(Encoding.UTF8.GetBytes(password));
            StringBuilder sBuilder = new StringBuilder();
            for (int i = 0; i < data.Length; i++) {
                sBuilder.Append(data[i].ToString("x2"));
            }
            // The 16-byte digest yields 32 hex characters, and only the first 20 are kept.
            return sBuilder.ToString().Substring(0, 20);
        }
    }
}
