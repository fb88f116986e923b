using BatchLock.Models;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;

namespace BatchLock.Services;

/// <summary>
/// Locks / unlocks PDF files with one password, used as both the user and the owner password,
/// in AES-256 (PDF 2.0 / V5) encryption.
/// </summary>
public static class PdfCrypto
{
    public static void Encrypt(string path, string password)
    {
        SafeFile.Replace(path, tmp =>
        {
            using var doc = PdfReader.Open(path, PdfDocumentOpenMode.Modify);
            doc.SecuritySettings.UserPassword = password;
            doc.SecuritySettings.OwnerPassword = password;
            doc.SecurityHandler.SetEncryptionToV5();
            doc.Save(tmp);
        });
    }

    public static void Decrypt(string path, string password)
    {
        SafeFile.Replace(path, tmp =>
        {
            // The provider is asked only when the password does not open the file; aborting makes
            // Open return null.
            using var doc = PdfReader.Open(path, password, PdfDocumentOpenMode.Modify, args => args.Abort = true)
                ?? throw new CryptoException(ResultReason.WrongPassword);
            doc.SecurityHandler.SetEncryptionToNoneAndResetPasswords();
            doc.Save(tmp);
        });
    }

    /// <summary>True when the PDF needs a password to open; false for a damaged file.</summary>
    public static bool IsEncrypted(string path)
    {
        bool needsPassword = false;
        try
        {
            PdfReader.Open(path, PdfDocumentOpenMode.Import, args =>
            {
                needsPassword = true;
                args.Abort = true;
            })?.Dispose();
        }
        catch
        {
            // Damaged: not known to need a password.
        }
        return needsPassword;
    }
}
