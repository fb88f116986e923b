/*
 * Sends a FileItem to the service for its kind and reports outcomes through CryptoException.
 * MainWindow reads the exception's ResultReason and optional detail for the item's result.
 */
using BatchLock.Models;

namespace BatchLock.Services;

public class CryptoException : Exception
{
    /// <summary>
    /// Message falls back to the enum name, so new CryptoException(ResultReason.WrongPassword) has
    /// the Message "WrongPassword".
    /// </summary>
    public CryptoException(ResultReason reason, string? detail = null, Exception? inner = null)
        : base(detail ?? reason.ToString(), inner)
    {
        Reason = reason;
        Detail = detail;
    }

    public ResultReason Reason { get; }
    public string? Detail { get; }
}

public static class CryptoRouter
{
    public static void Lock(FileItem item, string password, bool zipAes)
    {
        // The three Office kinds share OfficeCrypto; zipAes only matters for Zip.
        switch (item.Kind)
        {
            case FileKind.Word:
            case FileKind.Excel:
            case FileKind.PowerPoint:
                OfficeCrypto.Encrypt(item.FullPath, password);
                break;
            case FileKind.Pdf:
                PdfCrypto.Encrypt(item.FullPath, password);
                break;
            case FileKind.Zip:
                ZipCrypto.Encrypt(item.FullPath, password, zipAes);
                break;
            case FileKind.LegacyOffice:
                // Legacy files are listed but cannot be processed, and this throw becomes that
                // item's error result.
                throw new CryptoException(ResultReason.UnsupportedLegacyFormat);
        }
    }

    /// <summary>
    /// Unlock takes no AES option, because decrypting does not depend on it.
    /// </summary>
    public static void Unlock(FileItem item, string password)
    {
        switch (item.Kind)
        {
            case FileKind.Word:
            case FileKind.Excel:
            case FileKind.PowerPoint:
                OfficeCrypto.Decrypt(item.FullPath, password);
                break;
            case FileKind.Pdf:
                PdfCrypto.Decrypt(item.FullPath, password);
                break;
            case FileKind.Zip:
                ZipCrypto.Decrypt(item.FullPath, password);
                break;
            case FileKind.LegacyOffice:
                throw new CryptoException(ResultReason.UnsupportedLegacyFormat);
        }
    }
}
