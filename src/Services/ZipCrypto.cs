using BatchLock.Models;
using ICSharpCode.SharpZipLib.Zip;

namespace BatchLock.Services;

/// <summary>
/// Locks / unlocks ZIP archives by rewriting every entry: WinZip AES-256 or traditional PKWARE
/// ZipCrypto on lock, no encryption on unlock. Entry names, folders and times stay.
/// </summary>
public static class ZipCrypto
{
    public static void Encrypt(string path, string password, bool aes) =>
        Rewrite(path, readPassword: null, writePassword: password, aesKeySize: aes ? 256 : 0);

    public static void Decrypt(string path, string password) =>
        Rewrite(path, readPassword: password, writePassword: null, aesKeySize: 0);

    /// <summary>A damaged archive throws; FileInspector catches that.</summary>
    public static bool IsEncrypted(string path)
    {
        using var zip = new ZipFile(path);
        return zip.Cast<ZipEntry>().Any(e => e.IsCrypted);
    }

    private static void Rewrite(string path, string? readPassword, string? writePassword, int aesKeySize)
    {
        SafeFile.Replace(path, tmp =>
        {
            using var zip = new ZipFile(path) { Password = readPassword };
            using var output = new ZipOutputStream(File.Create(tmp)) { Password = writePassword };
            foreach (ZipEntry entry in zip)
            {
                output.PutNextEntry(new ZipEntry(entry.Name) { DateTime = entry.DateTime, AESKeySize = aesKeySize });
                if (!entry.IsFile) continue;

                Stream input;
                try
                {
                    input = zip.GetInputStream(entry);
                }
                catch (ZipException) when (entry.IsCrypted)
                {
                    // Thrown when the password check of an encrypted entry fails.
                    throw new CryptoException(ResultReason.WrongPassword);
                }
                using (input) input.CopyTo(output);
            }
        });
    }
}
