/*
 * Runs a Word document, a PDF and a ZIP archive through a full lock and unlock with CryptoRouter,
 * using real files in the per-test temporary folder. Each test builds a plain file and locks it
 * with the shared password through the Lock helper, then checks the locked form. It next confirms
 * that a wrong password throws WrongPassword and leaves the bytes unchanged. Finally it unlocks
 * with the right password and checks that the content comes back.
 */
using BatchLock.Models;
using BatchLock.Services;
using ICSharpCode.SharpZipLib.Zip;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;

namespace BatchLock.Tests;

/// <summary>Lock and unlock each kind through CryptoRouter, as the window does.</summary>
public class CryptoTests : TempFolder
{
    /// <summary>
    /// Inspects the file a second time after locking. The item returned reflects the locked file,
    /// and the tests pass that item to Unlock.
    /// </summary>
    private static FileItem Lock(string path, bool zipAes = false)
    {
        CryptoRouter.Lock(FileInspector.Inspect(path)!, Password, zipAes);
        var locked = FileInspector.Inspect(path)!;
        Assert.Equal(CryptState.Encrypted, locked.CryptState);
        return locked;
    }

    [Fact]
    public void Office_LockedUniquelyAndUnlockedToOriginalBytes()
    {
        string path = PathOf("report.docx"), copy = PathOf("copy.docx");
        MakeZip(path);
        File.Copy(path, copy);
        byte[] original = File.ReadAllBytes(path);

        var locked = Lock(path);
        // Identical input bytes locked with the same password must still give different files.
        // This shows the lock does not always produce the same salts or key.
        Lock(copy);
        // These eight bytes are the OLE2 compound-file signature. After locking, the .docx is no
        // longer a ZIP but an encrypted container.
        Assert.Equal([0xD0, 0xCF, 0x11, 0xE0, 0xA1, 0xB1, 0x1A, 0xE1], File.ReadAllBytes(path)[..8]);
        Assert.NotEqual(File.ReadAllBytes(path), File.ReadAllBytes(copy));

        AssertWrongPasswordLeavesFile(locked);
        CryptoRouter.Unlock(locked, Password);
        // Unlocking must restore the exact original bytes, not just an equivalent package.
        Assert.Equal(original, File.ReadAllBytes(path));
    }

    [Fact]
    public void Pdf_LockedNeedsPasswordAndUnlockedOpensWithout()
    {
        string path = PathOf("scan.pdf");
        using (var doc = new PdfDocument())
        {
            doc.AddPage();
            doc.Save(path);
        }

        var locked = Lock(path);
        // Opening a locked PDF with no password makes PdfReader throw instead of returning a
        // document.
        Assert.Throws<PdfReaderException>(() => PdfReader.Open(path, PdfDocumentOpenMode.Import));

        AssertWrongPasswordLeavesFile(locked);
        CryptoRouter.Unlock(locked, Password);
        Assert.Equal(CryptState.Plain, FileInspector.Inspect(path)!.CryptState);
        using var opened = PdfReader.Open(path, PdfDocumentOpenMode.Import);
        Assert.Equal(1, opened.PageCount);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void Zip_EveryFileEncryptedWithChosenMethodAndUnlockedToSameContent(bool aes)
    {
        string path = PathOf("archive.zip");
        MakeZip(path);

        var locked = Lock(path, aes);
        using (var zip = new ZipFile(path))
        {
            foreach (ZipEntry entry in zip)
            {
                if (!entry.IsFile) continue;
                Assert.True(entry.IsCrypted);
                // AESKeySize reads 256 for WinZip AES entries and 0 for traditional ZipCrypto
                // entries. Folder entries are skipped because they hold no data to encrypt.
                Assert.Equal(aes ? 256 : 0, entry.AESKeySize);
            }
        }

        AssertWrongPasswordLeavesFile(locked);
        CryptoRouter.Unlock(locked, Password);
        Assert.Equal(CryptState.Plain, FileInspector.Inspect(path)!.CryptState);
        using var archive = System.IO.Compression.ZipFile.OpenRead(path);
        // Reads the unlocked archive with System.IO.Compression, a reader separate from
        // SharpZipLib. The "folder/" entry must therefore also come back, with empty text.
        Assert.Equal(ZipContent, archive.Entries.ToDictionary(
            e => e.FullName, e => new StreamReader(e.Open()).ReadToEnd()));
    }
}
