/*
 * Opens a SQLite connection through the Win32 platform and ensures the Song and
 * StorageMetaInformation tables exist. It reads the first metadata row, inserting a default when
 * the table is empty, and reads whole tables.
 */
using SQLite.Net;
using SQLite.Net.Platform.Win32;
using Talteto.Core.Commons.Models;
using Talteto.Core.Storage.Models;
using System.Collections.Generic;
using System.Linq;

namespace Talteto.Core.Storage.Services.SQLite
{
    public class SQLiteDatabase : SQLiteConnection
    {
        public SQLiteDatabase(string path) : base(new SQLitePlatformWin32(), path, true)
        {
            // ImplicitPK makes a property named Id the primary key, and ImplicitIndex indexes
            // properties whose names end in Id.
            CreateTable<Song>(global::SQLite.Net.Interop.CreateFlags.ImplicitPK | global::SQLite.Net.Interop.CreateFlags.ImplicitIndex);
            CreateTable<StorageMetaInformation>();
        }

        internal StorageMetaInformation GetMetaInformation(StorageMetaInformation defaultValue)
        {
            var item = Table<StorageMetaInformation>().FirstOrDefault();
            if (item == null)
            {
                Insert(defaultValue);
                item = defaultValue;
            }
            return item;
        }
        /// <summary>
        /// collectionName is ignored; the table comes from T alone.
        /// </summary>
        internal List<T> GetAllItems<T>(string collectionName) where T : class, new()
        {
            return Table<T>().ToList();
        }
    }
}
