/*
 * Sorts a path into a FileKind by its extension, then checks the file's leading bytes against the
 * expected byte table. For PDF and ZIP it also asks the matching crypto service whether the file
 * is encrypted. A null result means the path is not listed, and MainWindow counts it as
 * unsupported. Legacy extensions skip the content check and are kept with the state Unknown, so
 * they still appear in the list.
 */
using BatchLock.Models;

namespace BatchLock.Services;

public static class FileInspector
{
    private static readonly byte[] Ole2Sig = { 0xD0, 0xCF, 0x11, 0xE0, 0xA1, 0xB1, 0x1A, 0xE1 };
    private static readonly byte[] ZipSig = { 0x50, 0x4B, 0x03, 0x04 };
    private static readonly byte[] PdfSig = { 0x25, 0x50, 0x44, 0x46 }; // %PDF

    private static readonly string[] WordExts = { ".docx", ".docm", ".dotx", ".dotm" };
    private static readonly string[] ExcelExts = { ".xlsx", ".xlsm", ".xltx", ".xltm" };
    private static readonly string[] PowerPointExts = { ".pptx", ".pptm", ".potx", ".potm", ".ppsx", ".ppsm" };
    private static readonly string[] LegacyExts = { ".doc", ".xls", ".ppt" };

    /// <summary>Returns null when the file isn't a format this app handles.</summary>
    public static FileItem? Inspect(string path)
    {
        // GetExtension includes the dot, and lower-casing lets ".DOCX" match; a name with no
        // extension gives "" and returns null.
        string ext = Path.GetExtension(path).ToLowerInvariant();

        FileKind kind;
        if (WordExts.Contains(ext)) kind = FileKind.Word;
        else if (ExcelExts.Contains(ext)) kind = FileKind.Excel;
        else if (PowerPointExts.Contains(ext)) kind = FileKind.PowerPoint;
        else if (ext == ".pdf") kind = FileKind.Pdf;
        else if (ext == ".zip") kind = FileKind.Zip;
        else if (LegacyExts.Contains(ext)) kind = FileKind.LegacyOffice;
        else return null;

        CryptState state = kind switch
        {
            FileKind.Word or FileKind.Excel or FileKind.PowerPoint => InspectOoxml(path),
            FileKind.Pdf => InspectPdf(path),
            FileKind.Zip => InspectZip(path),
            _ => CryptState.Unknown,
        };

        // Example: a text file renamed report.docx matches neither byte table, gets Unknown and is
        // dropped here.
        if (state == CryptState.Unknown && kind != FileKind.LegacyOffice)
            return null; // extension/content mismatch; ignore

        return new FileItem(path, kind, state);
    }

    private static bool HasSignature(string path, byte[] sig)
    {
        try
        {
            using var fs = File.OpenRead(path);
            var buf = new byte[sig.Length];
            // A file shorter than the byte table yields false, and any open or read error is
            // swallowed as false, which reads as a content mismatch.
            return fs.Read(buf, 0, buf.Length) == sig.Length && buf.AsSpan().SequenceEqual(sig);
        }
        catch
        {
            return false;
        }
    }

    private static CryptState InspectOoxml(string path)
    {
        // The ZIP table is tested first; if neither table matches, the .docx/.xlsx/.pptx file is
        // treated as a mismatch.
        if (HasSignature(path, ZipSig)) return CryptState.Plain;       // ordinary docx/xlsx/pptx
        if (HasSignature(path, Ole2Sig)) return CryptState.Encrypted;   // Agile-encrypted OOXML
        return CryptState.Unknown;
    }

    private static CryptState InspectPdf(string path)
    {
        if (!HasSignature(path, PdfSig)) return CryptState.Unknown;
        return PdfCrypto.IsEncrypted(path) ? CryptState.Encrypted : CryptState.Plain;
    }

    private static CryptState InspectZip(string path)
    {
        if (!HasSignature(path, ZipSig)) return CryptState.Unknown;
        try
        {
            // A damaged archive that makes the encryption check throw becomes Unknown and is left
            // out of the list.
            return ZipCrypto.IsEncrypted(path) ? CryptState.Encrypted : CryptState.Plain;
        }
        catch
        {
            return CryptState.Unknown;
        }
    }
}
