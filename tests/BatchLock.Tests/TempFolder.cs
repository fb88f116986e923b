using System.IO.Compression;
using BatchLock.Models;
using BatchLock.Services;

namespace BatchLock.Tests;

/// <summary>A fresh folder for each test, with the files the tests make in it.</summary>
public abstract class TempFolder : IDisposable
{
    protected const string Password = "correct horse";

    private readonly string _dir = Directory.CreateTempSubdirectory("batchlock-").FullName;

    protected string PathOf(string name) => Path.Combine(_dir, name);

    protected string[] FilesInFolder() => Directory.GetFiles(_dir);

    /// <summary>Two files and a folder; also stands in for a .docx, which is a ZIP.</summary>
    protected static readonly Dictionary<string, string> ZipContent = new()
    {
        ["a.txt"] = "alpha",
        ["folder/"] = "",
        ["folder/b.txt"] = "beta",
    };

    protected static void MakeZip(string path)
    {
        using var zip = ZipFile.Open(path, ZipArchiveMode.Create);
        foreach (var (name, text) in ZipContent)
        {
            using var writer = new StreamWriter(zip.CreateEntry(name).Open());
            writer.Write(text);
        }
    }

    protected static void AssertWrongPasswordLeavesFile(FileItem item)
    {
        byte[] before = File.ReadAllBytes(item.FullPath);
        var ex = Assert.Throws<CryptoException>(() => CryptoRouter.Unlock(item, "wrong password"));
        Assert.Equal(ResultReason.WrongPassword, ex.Reason);
        Assert.Equal(before, File.ReadAllBytes(item.FullPath));
    }

    public void Dispose() => Directory.Delete(_dir, recursive: true);
}
