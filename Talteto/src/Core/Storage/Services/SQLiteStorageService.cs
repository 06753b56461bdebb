/*
 * Implements the storage service over one SQLiteDatabase opened at construction. Only key deletes,
 * table clears, single inserts, full reads and the metadata read reach the database, and the other
 * members throw NotImplementedException or return zero. In each member that reaches the database,
 * the table is chosen by the type parameter or the type name, never by collectionName.
 */
using Talteto.Core.Storage.Interfaces;
using Talteto.Core.Storage.Models;
using Talteto.Core.Storage.Services.SQLite;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace Talteto.Core.Storage.Services
{
    public class SQLiteStorageService : IStorageService
    {
        private readonly string _filePath;
        private readonly SQLiteDatabase _liteDatabase;
        private readonly double _currentStorageEngineVersion;

        /// <summary>
        /// Only the file path and version are stored; resetStorage is not used here.
        /// </summary>
        public SQLiteStorageService(string filePath, double currentStorageEngineVersion, bool resetStorage)
        {
            _filePath = filePath;
            _currentStorageEngineVersion = currentStorageEngineVersion;

            try
            {
                _liteDatabase = new SQLiteDatabase(_filePath);
            }
            catch 
            {
                _liteDatabase?.Dispose();
                _liteDatabase = null;

                // A second open is tried once. If it also fails, the error is discarded and the
                // service is left without a database.
                try
                {
                    _liteDatabase = new SQLiteDatabase(_filePath);
                }
                catch { }

            }
        }
        private void CheckIfInitialized()
        {
            if (_liteDatabase == null)
                throw new InvalidOperationException("Call Init() before working with the database.");
        }

        public bool CollectionExists(string name)
        {
            throw new NotImplementedException();
        }

        public int Count<T>(string collectionName) where T : new()
        {
            throw new NotImplementedException();
        }

        public int Count<T>(string collectionName, Expression<Func<T, bool>> predicate) where T : new()
        {
            throw new NotImplementedException();
        }
        /// <summary>
        /// Deletes the row whose primary key equals the Guid and returns 0 rather than an
        /// affected-row count.
        /// </summary>
        public int Delete<T>(Guid primaryKey) where T : class, new()
        {
            _liteDatabase.Delete<T>(primaryKey);
            return 0;
        }

        public int Delete<T>(string collectionName, Expression<Func<T, bool>> predicate) where T : class, new()
        {
            return 0;
        }

        /// <summary>
        /// Closes the connection if one was opened.
        /// </summary>
        public void Dispose()
        {
            _liteDatabase?.Dispose();
        }

        /// <summary>
        /// The name is resolved with Type.GetType, so it must be resolvable from this assembly's
        /// context. Convert.ToBoolean turns the deleted-row count into a flag: 3 rows gives true,
        /// an empty table false.
        /// </summary>
        public bool DropCollection(string name)
        {
            return Convert.ToBoolean(_liteDatabase.DeleteAll(Type.GetType(name)));
        }
        /// <summary>
        /// Clears the table mapped to T and converts the deleted-row count to a flag in the same
        /// way.
        /// </summary>
        public bool DropCollection<T>() where T : class, new()
        {
            return Convert.ToBoolean(_liteDatabase.DeleteAll<T>());
        }

        public bool DropIndex<T>(string collectionName, string field) where T : new()
        {
            throw new NotImplementedException();
        }

        public bool EnsureIndex<T>(string collectionName, string field, bool unique = false) where T : new()
        {
            throw new NotImplementedException();
        }

        public bool Exists<T>(string collectionName, Expression<Func<T, bool>> predicate) where T : new()
        {
            throw new NotImplementedException();
        }

        public IEnumerable<T> Find<T>(string collectionName, Expression<Func<T, bool>> predicate, int skip = 0, int limit = int.MaxValue) where T : new()
        {
            throw new NotImplementedException();
        }

        public IEnumerable<T> FindAll<T>(string collectionName) where T : new()
        {
            throw new NotImplementedException();
        }

        public T FindOne<T>(string collectionName, Expression<Func<T, bool>> predicate) where T : new()
        {
            throw new NotImplementedException();
        }
        /// <summary>
        /// collectionName is passed on, but the table is chosen by T.
        /// </summary>
        public List<T> GetAllItems<T>(string collectionName) where T : class, new()
        {
            return _liteDatabase.GetAllItems<T>(collectionName);
        }
        public IEnumerable<string> GetCollectionNames()
        {
            throw new NotImplementedException();
        }

        public int Insert<T>(string collectionName, IEnumerable<T> docs) where T : new()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Inserts into the table mapped from T and returns the document object itself, not the row
        /// count.
        /// </summary>
        public object Insert<T>(string collectionName, T document) where T : new()
        {
            _liteDatabase.Insert(document);
            return document;
        }

        public object Max<T>(string collectionName) where T : new()
        {
            throw new NotImplementedException();
        }

        public object Max<T>(string collectionName, string field) where T : new()
        {
            throw new NotImplementedException();
        }

        public object Max<T, K>(string collectionName, Expression<Func<T, K>> property) where T : new()
        {
            throw new NotImplementedException();
        }

        public object Min<T>(string collectionName) where T : new()
        {
            throw new NotImplementedException();
        }

        public object Min<T>(string collectionName, string field) where T : new()
        {
            throw new NotImplementedException();
        }

        public object Min<T, K>(string collectionName, Expression<Func<T, K>> property) where T : new()
        {
            throw new NotImplementedException();
        }

        public bool RenameCollection(string oldName, string newName)
        {
            throw new NotImplementedException();
        }

        public void SetAutoId<T>(string collectionName, T document) where T : new()
        {
            throw new NotImplementedException();
        }

        public bool Update<T>(string collectionName, T document) where T : new()
        {
            throw new NotImplementedException();
        }
        /// <summary>
        /// Reads the single metadata row. When the table is empty, defaultValue is inserted and
        /// returned as that same object.
        /// </summary>
        public StorageMetaInformation GetMetaInformation(StorageMetaInformation defaultValue)
        {
            return _liteDatabase.GetMetaInformation(defaultValue);
        }
    }
}
