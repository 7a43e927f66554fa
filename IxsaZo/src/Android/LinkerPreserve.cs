/*
 * Holds a static class whose static constructor names SQLitePersistentBlobCache by type and throws
 * if it ever runs.
 */
using System;
using Akavache.Sqlite3;

namespace IxsaZo.Android
{
    public class PreserveAttribute : Attribute { }

    [Preserve]
    public static class LinkerPreserve
    {
        static LinkerPreserve()
        {
            throw new
                Exception(typeof(SQLitePersistentBlobCache).FullName);
        }
    }
}
