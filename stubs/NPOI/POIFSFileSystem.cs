// Stand-in for the NPOI members that OfficeCrypto calls (the NPOI served here cannot encrypt):
// an OLE2 compound file, kept in memory through OpenMcdf.
using OpenMcdf;

namespace NPOI.POIFS.FileSystem;

public class POIFSFileSystem
{
    private readonly RootStorage _storage;

    public POIFSFileSystem() : this(RootStorage.CreateInMemory()) { }

    public POIFSFileSystem(Stream stream) : this(RootStorage.Open(stream, StorageModeFlags.LeaveOpen)) { }

    private POIFSFileSystem(RootStorage storage)
    {
        _storage = storage;
        Root = new DirectoryNode(storage);
    }

    public DirectoryNode Root { get; }

    public void WriteFileSystem(Stream stream)
    {
        _storage.Flush();
        _storage.BaseStream.Position = 0;
        _storage.BaseStream.CopyTo(stream);
    }
}

public class DirectoryNode
{
    internal DirectoryNode(Storage storage) => Storage = storage;

    internal Storage Storage { get; }
}
