/*
 * Marks a class with Preserve whose static constructor references Akavache's SQLite blob cache
 * type.
 */
namespace IxsaZo.iOS.DI
{
	[Preserve]
	public static class LinkerPreserve
	{
		static LinkerPreserve ()
		{
			throw new System.Exception (typeof (Akavache.Sqlite3.SQLitePersistentBlobCache).FullName);
		}
	}

	public class PreserveAttribute : System.Attribute
	{
	}
}
