using System.Security.Cryptography;
using System.Text;

/// <summary>
/// MD5 of a string, for the request signature header.
/// </summary>
public static class gtMd5
{
    /// <summary>
    /// The MD5 of the string's UTF-8 bytes, as 32 lower-case hex digits.
    /// </summary>
    public static string GetHash(string input)
    {
        byte[] hash = MD5.HashData(Encoding.UTF8.GetBytes(input ?? string.Empty));
        StringBuilder builder = new StringBuilder(hash.Length * 2);
        for (int i = 0; i < hash.Length; ++i)
        {
            builder.Append(hash[i].ToString("x2"));
        }

        return builder.ToString();
    }
}
