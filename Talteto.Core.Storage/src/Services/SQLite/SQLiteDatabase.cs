/*
 * Opens a SQLite database file through the Win32 platform layer and creates the Song and
 * meta-information tables on construction if they are missing. Two helpers read through that
 * connection: one seeds and returns the meta row, and the other loads a whole table.
 */
using Talteto.Core.Commons.Models;
using Talteto.Core.Storage.Models;
using Talteto.Core.Storage.Services.SQLite.Models;
using SQLite.Net;
using SQLite.Net.Interop;
using SQLite.Net.Platform.Win32;
using System.Collections.Generic;
using System.Linq;

namespace Talteto.Core.Storage.Services.SQLite
{
    public class SQLiteDatabase : SQLiteConnection
    {
        #region Constructors
        public SQLiteDatabase(string path) : base(new SQLitePlatformWin32(), path)
        {
            // AllImplicit lets the library infer keys and indexes from naming conventions; the
            // meta table uses None, so only its attributes apply.
            CreateTable<Song>(CreateFlags.AllImplicit);
            CreateTable<StorageMetaInformation>(CreateFlags.None);
        }
        #endregion

        internal StorageMetaInformation GetMetaInformation(StorageMetaInformation defaultValue)
        {
            // Inserts the given default only when the table holds no row at all; otherwise the
            // stored row is returned.
            var item = Table<StorageMetaInformation>().FirstOrDefault();
            if (item == null)
            {
                Insert(defaultValue, typeof(StorageMetaInformation));
                item = defaultValue;
            }

            return item;
        }

        internal List<T> GetAllItems<T>(string collectionName) where T : class, new()
        {
            return Table<T>().ToList();
        }
    }
}
