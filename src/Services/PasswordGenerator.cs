/*
 * Builds passwords from characters drawn independently and uniformly from a 57-character set,
 * using the cryptographic RandomNumberGenerator.
 */
using System.Security.Cryptography;

namespace BatchLock.Services;

public static class PasswordGenerator
{
    // Ambiguous glyphs (0/O, 1/l/I) removed for better readability.
    private const string Chars = "23456789abcdefghijkmnopqrstuvwxyzABCDEFGHJKLMNPQRSTUVWXYZ";

    public static string Create(int length = 16)
    {
        var chars = new char[length];
        for (int i = 0; i < length; i++)
            chars[i] = Chars[RandomNumberGenerator.GetInt32(Chars.Length)];
        return new string(chars);
    }
}
