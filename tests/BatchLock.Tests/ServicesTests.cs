/*
 * Checks the smaller services one at a time. It covers how FileInspector classifies a file from
 * its extension and leading bytes, and that CryptoRouter refuses a legacy Office file. It checks
 * that SafeFile.Replace leaves both the target and the folder as they were when the write throws.
 * It also checks the PasswordGenerator's length and alphabet, and that FileItem relabels itself
 * when the language changes.
 */
using BatchLock.Localization;
using BatchLock.Models;
using BatchLock.Services;

namespace BatchLock.Tests;

public class ServicesTests : TempFolder
{
    [Fact]
    public void Inspect_TellsKindAndStateFromExtensionAndSignature()
    {
        MakeZip(PathOf("plain.docx"));
        // Only the OLE2 signature plus one byte. That is enough for an .xlsx to be reported as
        // encrypted, even though the file holds no real encrypted package.
        File.WriteAllBytes(PathOf("locked.xlsx"), [0xD0, 0xCF, 0x11, 0xE0, 0xA1, 0xB1, 0x1A, 0xE1, 0]);
        File.WriteAllBytes(PathOf("old.doc"), [1, 2, 3]);
        File.WriteAllText(PathOf("notes.txt"), "text");
        // A .docx that is not a ZIP gives null, just like an unknown extension. The three-byte
        // .doc still gives a LegacyOffice item with Unknown state.
        File.WriteAllText(PathOf("fake.docx"), "not a zip");

        var docx = FileInspector.Inspect(PathOf("plain.docx"))!;
        Assert.Equal((FileKind.Word, CryptState.Plain), (docx.Kind, docx.CryptState));
        var xlsx = FileInspector.Inspect(PathOf("locked.xlsx"))!;
        Assert.Equal((FileKind.Excel, CryptState.Encrypted), (xlsx.Kind, xlsx.CryptState));
        var doc = FileInspector.Inspect(PathOf("old.doc"))!;
        Assert.Equal((FileKind.LegacyOffice, CryptState.Unknown), (doc.Kind, doc.CryptState));
        Assert.Null(FileInspector.Inspect(PathOf("notes.txt")));
        Assert.Null(FileInspector.Inspect(PathOf("fake.docx")));
    }

    [Fact]
    public void Lock_RefusesLegacyFormat()
    {
        File.WriteAllBytes(PathOf("old.xls"), [1, 2, 3]);
        var ex = Assert.Throws<CryptoException>(
            () => CryptoRouter.Lock(FileInspector.Inspect(PathOf("old.xls"))!, Password, zipAes: false));
        Assert.Equal(ResultReason.UnsupportedLegacyFormat, ex.Reason);
    }

    [Fact]
    public void SafeFileReplace_KeepsOriginalAndNoTempFileWhenWriteThrows()
    {
        string path = PathOf("keep.bin");
        File.WriteAllBytes(path, [1, 2, 3]);

        Assert.Throws<InvalidOperationException>(() => SafeFile.Replace(path, tmp =>
        {
            File.WriteAllText(tmp, "half written");
            throw new InvalidOperationException();
        }));

        Assert.Equal([1, 2, 3], File.ReadAllBytes(path));
        // The folder must hold only the original file, which shows the half-written temp file was
        // deleted.
        Assert.Equal([path], FilesInFolder());
    }

    [Fact]
    public void PasswordGenerator_GivesSixteenCharactersFromItsAlphabet()
    {
        string password = PasswordGenerator.Create(16);
        Assert.Equal(16, password.Length);
        Assert.All(password, c => Assert.Contains(c, "23456789abcdefghijkmnopqrstuvwxyzABCDEFGHJKLMNPQRSTUVWXYZ"));
    }

    [Fact]
    public void LanguageSwitch_RelabelsExistingItem()
    {
        var item = new FileItem(PathOf("a.pdf"), FileKind.Pdf, CryptState.Plain);
        item.SetResult(ItemStatus.Error, ResultReason.Unexpected, "disk full");
        var changed = new List<string?>();
        item.PropertyChanged += (_, e) => changed.Add(e.PropertyName);

        // Strings.Instance is shared across tests, so the test sets English explicitly instead of
        // relying on the machine's UI culture. The detail text itself is never translated.
        Strings.Instance.Language = AppLanguage.English;
        item.RefreshLocalizedLabels();
        Assert.Equal(("Error", "Unexpected error: disk full"), (item.StatusLabel, item.ResultLabel));

        Strings.Instance.Language = AppLanguage.Japanese;
        item.RefreshLocalizedLabels();
        Assert.Equal(("エラー", "予期しないエラー: disk full"), (item.StatusLabel, item.ResultLabel));
        // The handler was attached after SetResult ran. This check therefore passes only if
        // RefreshLocalizedLabels raises the notification itself.
        Assert.Contains(nameof(FileItem.ResultLabel), changed);
    }
}
