// Stand-in of Android's android.database.SQLException and android.database.sqlite.SQLiteException.
namespace Android.Database
{
	public partial class SQLException : Java.Lang.RuntimeException
	{
		public SQLException() { }

		public SQLException(string message) : base(message) { }
	}
}

namespace Android.Database.Sqlite
{
	public partial class SQLiteException : Android.Database.SQLException
	{
		public SQLiteException() { }

		public SQLiteException(string message) : base(message) { }
	}
}
