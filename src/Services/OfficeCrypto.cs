using NPOI.POIFS.Crypt;
using NPOI.POIFS.FileSystem;

namespace BatchLock.Services;

/// <summary>
/// Encrypts / decrypts OOXML files (.docx/.xlsx/.pptx) by password, producing the same
/// OLE2-container format that Word / Excel / PowerPoint use for password-protected files.
/// Thanks to AES + a unique per-call salt the output bytes differ on every encryption,
/// so repeated encryption never produces identical files.
/// </summary>
public static class OfficeCrypto
{
    static OfficeCrypto()
    {
        // Loads the OOXML assembly so NPOI can find the agile encryption types it looks up by
        // name.
        System.Reflection.Assembly.Load("NPOI.OOXML");
    }

    public static void Encrypt(string path, string password)
    {
        // Writes to a temp file handed in by SafeFile.Replace; the source path is only read inside
        // the callback.
        SafeFile.Replace(path, tmp =>
        {
            var fs = new POIFSFileSystem();

            // EncryptionMode.Agile = OOXML password encryption; sizes -1 = library default.
            var info = new EncryptionInfo(EncryptionMode.Agile, CipherAlgorithm.aes256,
                HashAlgorithm.sha512, -1, -1, ChainingMode.cbc);
            var encryptor = info.Encryptor;
            // Must run before GetDataStream, which needs the password and key in place.
            encryptor.ConfirmPassword(password);   // installs the password + a fresh random salt/key

            using (var src = File.OpenRead(path))
            using (var dst = encryptor.GetDataStream(fs.Root))
                src.CopyTo(dst);

            // The container is written only after the data stream is closed, so the encrypted
            // package is complete.
            using var outFs = File.Create(tmp);
            fs.WriteFileSystem(outFs);
        });
    }

    public static void Decrypt(string path, string password)
    {
        SafeFile.Replace(path, tmp =>
        {
            using var inFs = File.OpenRead(path);
            var fs = new POIFSFileSystem(inFs);
            var info = new EncryptionInfo(fs);
            var decryptor = Decryptor.GetInstance(info);

            // Checked before any output is written, so a wrong password leaves the temp file
            // empty.
            if (!decryptor.VerifyPassword(password))
                throw new CryptoException(Models.ResultReason.WrongPassword);

            using var dataStream = decryptor.GetDataStream(fs);
            using var outFs = File.Create(tmp);
            var buffer = new byte[81920];
            int read;
            while ((read = dataStream.Read(buffer, 0, buffer.Length)) > 0)
                outFs.Write(buffer, 0, read);
        });
    }
}
