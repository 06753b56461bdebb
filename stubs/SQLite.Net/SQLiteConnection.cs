// Stand-in for SQLite.Net (SQLite.Net-PCL, an older SQLite ORM; not served by any registry): a thin
// facade over the served sqlite-net-pcl (namespace SQLite). It keeps sqlite-net-pcl out of its public
// signatures, so projects that use the facade need no reference to that package.
using System;
using System.Collections.Generic;

namespace SQLite.Net
{
    // Inside namespace SQLite.Net a plain name would find sqlite-net-pcl's types of namespace SQLite
    // first, so these usings stand inside the namespace.
    using SQLite.Net.Interop;
    using SQLite.Net.Platform.Win32;

    public class SQLiteConnection : IDisposable
    {
        readonly global::SQLite.SQLiteConnection _connection;

        /// <summary>
        /// Opens (or creates) the database file at databasePath. With storeDateTimeAsTicks,
        /// DateTime values are stored as ticks.
        /// </summary>
        public SQLiteConnection(SQLitePlatformWin32 sqlitePlatform, string databasePath, bool storeDateTimeAsTicks = false)
        {
            if (sqlitePlatform == null) throw new ArgumentNullException(nameof(sqlitePlatform));
            _connection = new global::SQLite.SQLiteConnection(databasePath, storeDateTimeAsTicks);
        }

        public void CreateTable<T>(CreateFlags createFlags = CreateFlags.None)
        {
            _connection.CreateTable<T>((global::SQLite.CreateFlags)(int)createFlags);
        }

        public IEnumerable<T> Table<T>() where T : new()
        {
            return _connection.Table<T>();
        }

        public int Insert(object obj)
        {
            return _connection.Insert(obj);
        }

        public int Delete<T>(object primaryKey)
        {
            return _connection.Delete<T>(primaryKey);
        }

        public int DeleteAll<T>()
        {
            return _connection.DeleteAll<T>();
        }

        public int DeleteAll(Type type)
        {
            if (type == null) throw new ArgumentNullException(nameof(type));
            return _connection.DeleteAll(_connection.GetMapping(type));
        }

        public void Dispose()
        {
            _connection.Dispose();
        }
    }
}

namespace SQLite.Net.Interop
{
    /// <summary>
    /// Same meanings and values as sqlite-net-pcl's CreateFlags, to which they are handed on.
    /// </summary>
    [Flags]
    public enum CreateFlags
    {
        None = 0x000,
        /// <summary>A property named Id becomes the primary key.</summary>
        ImplicitPK = 0x001,
        /// <summary>Properties whose names end in Id get an index.</summary>
        ImplicitIndex = 0x002,
    }
}

namespace SQLite.Net.Platform.Win32
{
    /// <summary>
    /// Chooses the native SQLite library: the system's sqlite3 (SQLitePCLRaw.provider.sqlite3; on
    /// Linux Mono maps it to libsqlite3.so.0). It is set and frozen before the first connection, so
    /// sqlite-net-pcl does not switch to its bundled e_sqlite3, which this build does not ship.
    /// </summary>
    public class SQLitePlatformWin32
    {
        static readonly object _lock = new object();
        static bool _providerSet;

        public SQLitePlatformWin32()
        {
            lock (_lock)
            {
                if (_providerSet) return;
                SQLitePCL.raw.SetProvider(new SQLitePCL.SQLite3Provider_sqlite3());
                SQLitePCL.raw.FreezeProvider();
                _providerSet = true;
            }
        }
    }
}
