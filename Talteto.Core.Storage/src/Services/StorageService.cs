/*
 * Implements the storage contract over one LiteDB database file, which is opened in the
 * constructor. Each data method runs the null guard on the shared database handle first. It then
 * fetches the named collection for that call, hands the arguments to the matching LiteDB
 * collection method and returns the result unchanged. GetAllItems differs only in copying its
 * results into a list. The handle stays open for the object's lifetime and is released by Dispose,
 * so each instance should be disposed when callers are done with the file.
 */
using LiteDB;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Talteto.Core.Storage.Services
{
    public class StorageService : IStorageService
    {
        private string _filePath;
        /// <summary>
        /// This handle is shared by every operation. It is assigned in the constructor and released
        /// in Dispose(bool).
        /// </summary>
        LiteDatabase _liteDatabase;

        public StorageService(string filePath)
        {
            _filePath = filePath;

            _liteDatabase = new LiteDatabase(_filePath);
        }

        /// <summary>
        /// Throws InvalidOperationException when the handle is null. Every data method calls this
        /// before touching a collection.
        /// </summary>
        private void CheckIfInitialized()
        {
            if (_liteDatabase == null)
            {
                throw new InvalidOperationException("Call Init() before working with the database.");
            }
        }

        public List<T> GetAllItems<T>(string collectionName) where T : new()
        {
            var data = new List<T>();
            CheckIfInitialized();
            var collection = _liteDatabase.GetCollection<T>(collectionName);
            // When the collection holds no documents, FindAll is skipped and the empty list
            // created above is returned, so callers get an empty list rather than null.
            if (collection != null && collection.Count() > 0)
            {
                // ToList loads every document of the collection into memory at once.
                data = collection.FindAll().ToList();
            }

            return data;
        }

        public int Count<T>(string collectionName) where T : new()
        {
            CheckIfInitialized();
            // Counts the whole collection. The overload below counts only documents that match a
            // predicate.
            return _liteDatabase.GetCollection<T>(collectionName).Count();
        }

        public int Count<T>(string collectionName, Expression<Func<T, bool>> predicate) where T : new()
        {
            CheckIfInitialized();
            // LiteDB translates the expression tree into its own query, so the predicate must use
            // members LiteDB can map.
            return _liteDatabase.GetCollection<T>(collectionName).Count(predicate);
        }

        public int Delete<T>(string collectionName, Expression<Func<T, bool>> predicate) where T : new()
        {
            CheckIfInitialized();
            // Returns how many documents the predicate removed, which is zero when nothing
            // matched.
            return _liteDatabase.GetCollection<T>(collectionName).Delete(predicate);
        }

        public bool DropIndex<T>(string collectionName, string field) where T : new()
        {
            CheckIfInitialized();
            return _liteDatabase.GetCollection<T>(collectionName).DropIndex(field);
        }

        public bool EnsureIndex<T>(string collectionName, string field, bool unique = false) where T : new()
        {
            CheckIfInitialized();
            // When unique is true, LiteDB rejects later inserts that repeat a value already stored
            // in this field.
            return _liteDatabase.GetCollection<T>(collectionName).EnsureIndex(field, unique);
        }

        public bool Exists<T>(string collectionName, Expression<Func<T, bool>> predicate) where T : new()
        {
            CheckIfInitialized();
            return _liteDatabase.GetCollection<T>(collectionName).Exists(predicate);
        }

        public IEnumerable<T> Find<T>(string collectionName, Expression<Func<T, bool>> predicate, int skip = 0, int limit = int.MaxValue) where T : new()
        {
            CheckIfInitialized();
            // Skip and limit go straight to LiteDB. For example, skip 20 with limit 10 returns at
            // most the 21st through 30th matches.
            return _liteDatabase.GetCollection<T>(collectionName).Find(predicate, skip, limit);
        }

        public IEnumerable<T> FindAll<T>(string collectionName) where T : new()
        {
            CheckIfInitialized();
            return _liteDatabase.GetCollection<T>(collectionName).FindAll();
        }

        public T FindOne<T>(string collectionName, Expression<Func<T, bool>> predicate) where T : new()
        {
            CheckIfInitialized();
            return _liteDatabase.GetCollection<T>(collectionName).FindOne(predicate);
        }

        public object Insert<T>(string collectionName, T document) where T : new()
        {
            CheckIfInitialized();
            // Returns the id that LiteDB stored the document under, boxed as object.
            return _liteDatabase.GetCollection<T>(collectionName).Insert(document);
        }

        public int Insert<T>(string collectionName, IEnumerable<T> docs) where T : new()
        {
            CheckIfInitialized();
            // Returns the number of documents inserted from the sequence.
            return _liteDatabase.GetCollection<T>(collectionName).Insert(docs);
        }

        public object Max<T>(string collectionName) where T : new()
        {
            CheckIfInitialized();
            // With no field given, LiteDB takes the maximum over the document id field (_id).
            return _liteDatabase.GetCollection<T>(collectionName).Max();
        }

        public object Max<T>(string collectionName, string field) where T : new()
        {
            CheckIfInitialized();
            return _liteDatabase.GetCollection<T>(collectionName).Max(field);
        }

        public object Max<T, K>(string collectionName, Expression<Func<T, K>> property) where T : new()
        {
            CheckIfInitialized();
            // The expression picks the field to compare. LiteDB resolves it to a document field,
            // so K is only used to type the selector.
            return _liteDatabase.GetCollection<T>(collectionName).Max(property);
        }

        public object Min<T>(string collectionName) where T : new()
        {
            CheckIfInitialized();
            // Like the parameterless Max, this takes the minimum over the document id field (_id).
            return _liteDatabase.GetCollection<T>(collectionName).Min();
        }

        public object Min<T>(string collectionName, string field) where T : new()
        {
            CheckIfInitialized();
            return _liteDatabase.GetCollection<T>(collectionName).Min(field);
        }

        public object Min<T, K>(string collectionName, Expression<Func<T, K>> property) where T : new()
        {
            CheckIfInitialized();
            return _liteDatabase.GetCollection<T>(collectionName).Min(property);
        }

        public void SetAutoId<T>(string collectionName, T document) where T : new()
        {
            CheckIfInitialized();
        }

        public bool Update<T>(string collectionName, T document) where T : new()
        {
            CheckIfInitialized();
            // Returns false when no stored document has the same id as the given document, and in
            // that case nothing is written.
            return _liteDatabase.GetCollection<T>(collectionName).Update(document);
        }

        #region IDisposable Support

        private bool disposedValue = false;

        protected virtual void Dispose(bool disposing)
        {
            // This flag makes repeated Dispose calls harmless, because the database is released at
            // most once.
            if (!disposedValue)
            {
                // Only the public Dispose passes true, and only that path releases the database
                // handle.
                if (disposing)
                {
                    // Dispose of managed state (managed objects).
                    if (_liteDatabase != null)
                        _liteDatabase.Dispose();
                }

                disposedValue = true;
            }
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
        }

        #endregion
    }
}
