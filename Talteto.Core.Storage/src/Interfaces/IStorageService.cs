/*
 * Declares the document-store contract the storage layer works through: generic reads, writes,
 * deletes, counts, indexes and min/max over named collections, with filters given as LINQ
 * expression trees rather than compiled delegates. Because it extends IDisposable, each instance
 * holds a resource that its owner must release.
 */
using Talteto.Core.Commons.Models;
using Talteto.Core.Storage.Models;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace Talteto.Core.Storage.Interfaces
{
    public interface IStorageService : IDisposable
    {
        int Count<T>(string collectionName) where T : new();

        int Count<T>(string collectionName, Expression<Func<T, bool>> predicate) where T : new();

        /// <summary>
        /// Unlike the other deletes, this one takes no collection name; the target is chosen by the
        /// type argument and the key alone.
        /// </summary>
        int Delete<T>(Guid primaryKey) where T : class, new();

        int Delete<T>(string collectionName, Expression<Func<T, bool>> predicate) where T : class, new();

        bool DropIndex<T>(string collectionName, string field) where T : new();

        bool EnsureIndex<T>(string collectionName, string field, bool unique = false) where T : new();

        bool Exists<T>(string collectionName, Expression<Func<T, bool>> predicate) where T : new();

        /// <summary>
        /// Defaults of skip 0 and limit int.MaxValue let callers leave out paging.
        /// </summary>
        IEnumerable<T> Find<T>(string collectionName, Expression<Func<T, bool>> predicate, int skip = 0, int limit = int.MaxValue) where T : new();

        IEnumerable<T> FindAll<T>(string collectionName) where T : new();

        T FindOne<T>(string collectionName, Expression<Func<T, bool>> predicate) where T : new();

        object Insert<T>(string collectionName, T document) where T : new();

        int Insert<T>(string collectionName, IEnumerable<T> docs) where T : new();

        object Max<T>(string collectionName) where T : new();

        object Max<T>(string collectionName, string field) where T : new();

        object Max<T, K>(string collectionName, Expression<Func<T, K>> property) where T : new();

        object Min<T>(string collectionName) where T : new();

        /// <summary>
        /// Callers using this string-field overload get a compile warning; the expression overload
        /// below names the field in a type-checked way.
        /// </summary>
        [Obsolete("Use MinId or Min<T, K>() expression instead")]
        object Min<T>(string collectionName, string field) where T : new();

        object Min<T, K>(string collectionName, Expression<Func<T, K>> property) where T : new();

        void SetAutoId<T>(string collectionName, T document) where T : new();

        bool Update<T>(string collectionName, T document) where T : new();

        List<T> GetAllItems<T>(string collectionName) where T : class, new();

        bool RenameCollection(string oldName, string newName);

        bool CollectionExists(string name);

        IEnumerable<string> GetCollectionNames();

        bool DropCollection(string name);

        bool DropCollection<T>() where T : class, new();

        /// <summary>
        /// A default must be supplied; the SQLite implementation stores it and returns it when no
        /// row exists yet.
        /// </summary>
        StorageMetaInformation GetMetaInformation(StorageMetaInformation defaultValue);
    }
}
