// Stand-in for the NPOI members that OfficeCrypto calls (the NPOI served here cannot encrypt):
// ECMA-376 agile encryption as [MS-OFFCRYPTO] 2.3.4.10-2.3.4.15 describes it.
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using NPOI.POIFS.FileSystem;

namespace NPOI.POIFS.Crypt;

public enum EncryptionMode { Agile }

public enum CipherAlgorithm { aes256 }

public enum HashAlgorithm { sha512 }

public enum ChainingMode { cbc }

public class EncryptionInfo
{
    internal const int SegmentSize = 4096;
    internal static readonly byte[] VerifierInputBlock = [0xfe, 0xa7, 0xd2, 0x76, 0x3b, 0x4b, 0x9e, 0x79];
    internal static readonly byte[] VerifierHashBlock = [0xd7, 0xaa, 0x0f, 0x6d, 0x30, 0x61, 0x34, 0x4e];
    internal static readonly byte[] KeyValueBlock = [0x14, 0x6e, 0x0b, 0xe7, 0xab, 0xac, 0xd0, 0xd6];
    internal static readonly byte[] HmacKeyBlock = [0x5f, 0xb2, 0xad, 0x01, 0x0c, 0xb9, 0xe1, 0xf6];
    internal static readonly byte[] HmacValueBlock = [0xa0, 0x67, 0x7f, 0x02, 0xb2, 0x2c, 0x84, 0x33];
    internal static readonly XNamespace Ns = "http://schemas.microsoft.com/office/2006/encryption";
    internal static readonly XNamespace PasswordNs = "http://schemas.microsoft.com/office/2006/keyEncryptor/password";

    /// <summary>Sizes of -1 take the defaults: a 256-bit key and a 16-byte block.</summary>
    public EncryptionInfo(EncryptionMode mode, CipherAlgorithm cipherAlgorithm, HashAlgorithm hashAlgorithm,
        int keyBits, int blockSize, ChainingMode chainingMode)
    {
        // This stub ignores the mode, cipher, hash and chaining arguments and keeps its own
        // defaults: SHA-512, 16-byte salts and 100000 spins. NPOI's EncryptionInfo instead passes
        // all of these arguments to the builder for the chosen mode.
        KeyBits = keyBits == -1 ? 256 : keyBits;
        BlockSize = blockSize == -1 ? 16 : blockSize;
        Encryptor = new Encryptor(this);
    }

    /// <summary>Reads the EncryptionInfo stream: version 4.4, then the XML descriptor.</summary>
    public EncryptionInfo(POIFSFileSystem fs)
    {
        using var stream = fs.Root.Storage.OpenStream("EncryptionInfo");
        var bytes = new byte[stream.Length];
        stream.ReadExactly(bytes);
        // In this stub any version other than 4.4 throws. NPOI's EncryptionInfo also reads the
        // standard, RC4 and CryptoAPI layouts.
        if (BitConverter.ToInt32(bytes, 0) != 0x00040004)
            throw new NotSupportedException("Only agile encryption (version 4.4) is supported.");

        var root = XDocument.Load(new MemoryStream(bytes, 8, bytes.Length - 8)).Root!;
        var keyData = root.Element(Ns + "keyData")!;
        var key = root.Descendants(PasswordNs + "encryptedKey").Single();
        KeyBits = (int)keyData.Attribute("keyBits")!;
        BlockSize = (int)keyData.Attribute("blockSize")!;
        SaltSize = (int)keyData.Attribute("saltSize")!;
        Hash = new HashAlgorithmName((string)keyData.Attribute("hashAlgorithm")!);
        KeySalt = Base64(keyData, "saltValue");
        SpinCount = (int)key.Attribute("spinCount")!;
        PasswordSalt = Base64(key, "saltValue");
        EncryptedVerifierInput = Base64(key, "encryptedVerifierHashInput");
        EncryptedVerifierHash = Base64(key, "encryptedVerifierHashValue");
        EncryptedKey = Base64(key, "encryptedKeyValue");
        Encryptor = new Encryptor(this);
    }

    public Encryptor Encryptor { get; }

    internal int KeyBits { get; }
    internal int BlockSize { get; }
    internal int SaltSize { get; } = 16;
    internal int SpinCount { get; } = 100000;
    internal HashAlgorithmName Hash { get; } = HashAlgorithmName.SHA512;
    internal int HashSize => H().Length;
    internal byte[] KeySalt { get; set; } = [];
    internal byte[] PasswordSalt { get; set; } = [];
    internal byte[] EncryptedVerifierInput { get; set; } = [];
    internal byte[] EncryptedVerifierHash { get; set; } = [];
    internal byte[] EncryptedKey { get; set; } = [];

    private static byte[] Base64(XElement element, string name) =>
        Convert.FromBase64String((string)element.Attribute(name)!);

    internal byte[] H(params byte[][] parts) => CryptographicOperations.HashData(Hash, parts.SelectMany(p => p).ToArray());

    /// <summary>Cuts to size, or pads with 0x36 (2.3.4.11).</summary>
    internal static byte[] Fit(byte[] bytes, int size)
    {
        var result = Enumerable.Repeat((byte)0x36, size).ToArray();
        Array.Copy(bytes, result, Math.Min(bytes.Length, size));
        return result;
    }

    /// <summary>AES-CBC; what is encrypted is padded with zeros to the block size.</summary>
    internal static byte[] Cipher(byte[] key, byte[] iv, byte[] data, bool encrypt)
    {
        using var aes = Aes.Create();
        aes.Key = key;
        return encrypt ? aes.EncryptCbc(data, iv, PaddingMode.Zeros) : aes.DecryptCbc(data, iv, PaddingMode.None);
    }

    /// <summary>
    /// Hashes the salted password SpinCount times once (2.3.4.11), then gives the key for each
    /// block key.
    /// </summary>
    internal Func<byte[], byte[]> PasswordKeys(string password)
    {
        byte[] h = H(PasswordSalt, Encoding.Unicode.GetBytes(password));
        for (int i = 0; i < SpinCount; i++) h = H(BitConverter.GetBytes(i), h);
        return blockKey => Fit(H(h, blockKey), KeyBits / 8);
    }

    /// <summary>The IV of the data integrity values and of each package segment (2.3.4.12, 2.3.4.15).</summary>
    internal byte[] KeyDataIv(byte[] blockKey) => Fit(H(KeySalt, blockKey), BlockSize);

    /// <summary>The package in 4096-byte segments, each with the IV of its index (2.3.4.15).</summary>
    internal byte[] CryptSegments(byte[] key, byte[] data, bool encrypt)
    {
        var result = new MemoryStream();
        for (int offset = 0, index = 0; offset < data.Length; offset += SegmentSize, index++)
        {
            byte[] segment = data[offset..Math.Min(offset + SegmentSize, data.Length)];
            result.Write(Cipher(key, KeyDataIv(BitConverter.GetBytes(index)), segment, encrypt));
        }
        return result.ToArray();
    }

    internal XAttribute[] Attributes(byte[] salt) =>
    [
        new("saltSize", SaltSize), new("blockSize", BlockSize), new("keyBits", KeyBits), new("hashSize", HashSize),
        new("cipherAlgorithm", "AES"), new("cipherChaining", "ChainingModeCBC"),
        new("hashAlgorithm", Hash.Name!), new("saltValue", Convert.ToBase64String(salt)),
    ];
}

public class Encryptor
{
    private readonly EncryptionInfo _info;
    private byte[] _key = [];

    internal Encryptor(EncryptionInfo info) => _info = info;

    /// <summary>Takes the password with new random salts and a new random package key.</summary>
    public void ConfirmPassword(string password)
    {
        var info = _info;
        info.KeySalt = RandomNumberGenerator.GetBytes(info.SaltSize);
        info.PasswordSalt = RandomNumberGenerator.GetBytes(info.SaltSize);
        _key = RandomNumberGenerator.GetBytes(info.KeyBits / 8);
        byte[] verifier = RandomNumberGenerator.GetBytes(info.SaltSize);
        var keyFor = info.PasswordKeys(password);
        info.EncryptedVerifierInput =
            EncryptionInfo.Cipher(keyFor(EncryptionInfo.VerifierInputBlock), info.PasswordSalt, verifier, true);
        info.EncryptedVerifierHash =
            EncryptionInfo.Cipher(keyFor(EncryptionInfo.VerifierHashBlock), info.PasswordSalt, info.H(verifier), true);
        info.EncryptedKey = EncryptionInfo.Cipher(keyFor(EncryptionInfo.KeyValueBlock), info.PasswordSalt, _key, true);
    }

    /// <summary>
    /// The plain package is written to the returned stream; disposing it writes the EncryptedPackage
    /// and EncryptionInfo streams into <paramref name="dir"/>.
    /// </summary>
    public Stream GetDataStream(DirectoryNode dir) => new PackageStream(package => Write(dir, package));

    private void Write(DirectoryNode dir, byte[] package)
    {
        var info = _info;
        byte[] data = [.. BitConverter.GetBytes((long)package.Length), .. info.CryptSegments(_key, package, true)];

        // Data integrity (2.3.4.14): an HMAC over the whole EncryptedPackage stream.
        byte[] hmacKey = RandomNumberGenerator.GetBytes(info.HashSize);
        byte[] hmacValue = CryptographicOperations.HmacData(info.Hash, hmacKey, data);
        string Seal(byte[] blockKey, byte[] value) =>
            Convert.ToBase64String(EncryptionInfo.Cipher(_key, info.KeyDataIv(blockKey), value, true));

        var xml = new XElement(EncryptionInfo.Ns + "encryption",
            new XAttribute(XNamespace.Xmlns + "p", EncryptionInfo.PasswordNs),
            new XElement(EncryptionInfo.Ns + "keyData", info.Attributes(info.KeySalt)),
            new XElement(EncryptionInfo.Ns + "dataIntegrity",
                new XAttribute("encryptedHmacKey", Seal(EncryptionInfo.HmacKeyBlock, hmacKey)),
                new XAttribute("encryptedHmacValue", Seal(EncryptionInfo.HmacValueBlock, hmacValue))),
            new XElement(EncryptionInfo.Ns + "keyEncryptors",
                new XElement(EncryptionInfo.Ns + "keyEncryptor",
                    new XAttribute("uri", EncryptionInfo.PasswordNs.NamespaceName),
                    new XElement(EncryptionInfo.PasswordNs + "encryptedKey",
                        new XAttribute("spinCount", info.SpinCount),
                        info.Attributes(info.PasswordSalt),
                        new XAttribute("encryptedVerifierHashInput", Convert.ToBase64String(info.EncryptedVerifierInput)),
                        new XAttribute("encryptedVerifierHashValue", Convert.ToBase64String(info.EncryptedVerifierHash)),
                        new XAttribute("encryptedKeyValue", Convert.ToBase64String(info.EncryptedKey))))));

        // Version 4.4, reserved flags 0x40, then the XML descriptor.
        using (var stream = dir.Storage.CreateStream("EncryptionInfo"))
        {
            stream.Write([4, 0, 4, 0, 0x40, 0, 0, 0]);
            stream.Write(Encoding.UTF8.GetBytes(
                "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>\r\n" + xml.ToString(SaveOptions.DisableFormatting)));
        }
        using (var stream = dir.Storage.CreateStream("EncryptedPackage"))
            stream.Write(data);
    }

    private sealed class PackageStream(Action<byte[]> onClose) : MemoryStream
    {
        private bool _closed;

        protected override void Dispose(bool disposing)
        {
            if (disposing && !_closed)
            {
                _closed = true;
                onClose(ToArray());
            }
            base.Dispose(disposing);
        }
    }
}

public class Decryptor
{
    private readonly EncryptionInfo _info;
    private byte[] _key = [];

    private Decryptor(EncryptionInfo info) => _info = info;

    public static Decryptor GetInstance(EncryptionInfo info) => new(info);

    /// <summary>False for a wrong password; a right one also unwraps the package key.</summary>
    public bool VerifyPassword(string password)
    {
        var info = _info;
        var keyFor = info.PasswordKeys(password);
        byte[] verifier = EncryptionInfo.Cipher(keyFor(EncryptionInfo.VerifierInputBlock), info.PasswordSalt,
            info.EncryptedVerifierInput, false)[..info.SaltSize];
        byte[] verifierHash = EncryptionInfo.Cipher(keyFor(EncryptionInfo.VerifierHashBlock), info.PasswordSalt,
            info.EncryptedVerifierHash, false)[..info.HashSize];
        if (!verifierHash.SequenceEqual(info.H(verifier))) return false;

        _key = EncryptionInfo.Cipher(keyFor(EncryptionInfo.KeyValueBlock), info.PasswordSalt,
            info.EncryptedKey, false)[..(info.KeyBits / 8)];
        return true;
    }

    /// <summary>The plain package, after VerifyPassword has returned true.</summary>
    public Stream GetDataStream(POIFSFileSystem fs)
    {
        using var stream = fs.Root.Storage.OpenStream("EncryptedPackage");
        var data = new byte[stream.Length];
        stream.ReadExactly(data);
        // In this stub the whole package is decrypted up front. NPOI's Decryptor instead returns a
        // stream that decrypts segment by segment as it is read.
        return new MemoryStream(_info.CryptSegments(_key, data[8..], false), 0, (int)BitConverter.ToInt64(data, 0));
    }
}
