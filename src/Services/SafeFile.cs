namespace BatchLock.Services;

public static class SafeFile
{
    /// <summary>
    /// Hands <paramref name="write"/> a temp file beside <paramref name="path"/> and replaces the
    /// path with it only when the callback returns; when it throws, the temp file is deleted and
    /// the path stays as it was.
    /// </summary>
    public static void Replace(string path, Action<string> write)
    {
        string tmp = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(path))!, Path.GetRandomFileName());
        try
        {
            write(tmp);
            File.Move(tmp, path, overwrite: true);
        }
        catch
        {
            File.Delete(tmp);
            throw;
        }
    }
}
