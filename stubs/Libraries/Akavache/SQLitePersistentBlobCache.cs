// Stand-in for Akavache.Sqlite3's SQLitePersistentBlobCache: named only by the app's linker hints
// (typeof); the app's store is the BlobCache replacement beside this file.
namespace Akavache.Sqlite3
{
    public class SQLitePersistentBlobCache
    {
    }
}
