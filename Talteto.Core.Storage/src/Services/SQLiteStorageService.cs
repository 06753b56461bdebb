/*
 * Implements the storage contract on one SQLiteDatabase connection, which the constructor opens at
 * the given path and Dispose releases. Insert, key-based Delete, both DropCollection overloads,
 * GetAllItems and GetMetaInformation pass their work straight to that connection, with the table
 * chosen by the type argument or the document's type. Opening is tried twice, and if both attempts
 * throw, construction still succeeds and leaves the connection null.
 */
using Talteto.Core.Commons.Models;
using Talteto.Core.Storage.Interfaces;
using Talteto.Core.Storage.Models;
using Talteto.Core.Storage.Services.SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Talteto.Core.Storage.Services
{
    public class SQLiteStorageService : Interfaces.IStorageService, IDisposable
    {
        #region Private Members

        /// <summary>
        /// Every open attempt uses this path, so the retry reopens the same file.
        /// </summary>
        string _filePath;

        bool disposedValue = false;

        SQLiteDatabase _liteDatabase;

        double _currentStorageEngineVersion;

        #endregion

        #region Constructors
        public SQLiteStorageService(string filePath, double currentStorageEngineVersion, bool resetStorage)
        {
            _filePath = filePath;
            _currentStorageEngineVersion = currentStorageEngineVersion;
            // If opening throws, the catch below discards any connection and makes one more
            // attempt at the same path.
            try
            {
                _liteDatabase = new SQLiteDatabase(_filePath);
            }
            catch (Exception)
            {
                // When the SQLiteDatabase constructor throws, the assignment above never takes
                // place, so on this path the field still holds its earlier null and the guard
                // skips Dispose.
                if (_liteDatabase != null)
                {
                    _liteDatabase.Dispose();
                }
                _liteDatabase = null;

                // An exception here is swallowed: _liteDatabase stays null, the constructor
                // returns normally, and the factory caches this service as usual.
                try
                {
                    _liteDatabase = new SQLiteDatabase(_filePath);
                }
                catch (Exception)
                {
                }
            }
        }

        #endregion

        #region Private Methods

        private void CheckIfInitialized()
        {
            if (_liteDatabase == null)
            {
                throw new InvalidOperationException("Call Init() before working with the database.");
            }
        }

        #endregion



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
        /// Removes the row whose primary key equals the Guid from T's mapped table; the return
        /// value is 0 in every case, whether or not a row matched.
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
        /// The null-conditional call also covers a service whose open failed; the factory calls
        /// this when it resets a path, before dropping the instance.
        /// </summary>
        public void Dispose()
        {
            _liteDatabase?.Dispose();
        }

        public bool DropCollection(string name)
        {
            // The name is a type name that Type.GetType can resolve or the name of a table this
            // database maps, for example "Song"; an unknown name gives false. Any nonzero count of
            // deleted rows gives true.
            var type = Type.GetType(name) ?? _liteDatabase.TableMappings.FirstOrDefault(m => m.TableName == name)?.MappedType;
            return type != null && Convert.ToBoolean(_liteDatabase.DeleteAll(type));
        }

        /// <summary>
        /// Follows the same count-to-bool rule as the name-based overload, with the table taken
        /// from T: 5 deleted rows give true, and an already empty table gives false. The rows are
        /// deleted but the table stays, so later inserts still work.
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
        /// Returns every row of T's table as a new in-memory list.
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
        /// The table follows the runtime type of document, and the caller gets back that same
        /// object rather than a row count.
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
        /// The first call on a fresh database stores defaultValue and returns it; later calls
        /// return the stored row and ignore the argument, so a stored MajorVersion of 1 comes back
        /// even when defaultValue carries 2.
        /// </summary>
        public StorageMetaInformation GetMetaInformation(StorageMetaInformation defaultValue)
        {
            return _liteDatabase.GetMetaInformation(defaultValue);
        }
    }
}
