/*
 * Contract for a disposable document store organised into named collections. Generic calls count,
 * find, insert, update, delete and index documents of a type that has a parameterless constructor,
 * and filter them with LINQ expression predicates. Other calls rename, check, list and drop
 * collections and read meta information given a default value.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using Talteto.Core.Storage.Models;

namespace Talteto.Core.Storage.Interfaces
{
    public interface IStorageService : IDisposable
    {
        int Count<T>(string collectionName) where T : new();
        int Count<T>(string collectionName, Expression<Func<T, bool>> predicate) where T : new();
        /// <summary>
        /// Unlike the predicate overload below, deleting by key takes no collection name, and both
        /// require a reference type.
        /// </summary>
        int Delete<T>(Guid primaryKey) where T : class, new();
        int Delete<T>(string collectionName, Expression<Func<T, bool>> predicate) where T : class, new();
        bool DropIndex<T>(string collectionName, string field) where T : new();
        bool EnsureIndex<T>(string collectionName, string field, bool unique = false) where T : new();
        bool Exists<T>(string collectionName, Expression<Func<T, bool>> predicate) where T : new();
        /// <summary>
        /// The defaults of 0 and int.MaxValue mean that a caller who omits them asks for no
        /// skipping and no practical limit.
        /// </summary>
        IEnumerable<T> Find<T>(string collectionName, Expression<Func<T, bool>> predicate, int skip = 0, int limit = int.MaxValue) where T : new();
        IEnumerable<T> FindAll<T>(string collectionName) where T : new();
        T FindOne<T>(string collectionName, Expression<Func<T, bool>> predicate) where T : new();
        /// <summary>
        /// The single insert returns an object, while the batch overload returns an int.
        /// </summary>
        object Insert<T>(string collectionName, T document) where T : new();
        int Insert<T>(string collectionName, IEnumerable<T> docs) where T : new();
        /// <summary>
        /// Max and Min each have three overloads: whole collection, a named field, or a property
        /// picked by expression. All of them return untyped objects.
        /// </summary>
        object Max<T>(string collectionName) where T : new();
        object Max<T>(string collectionName, string field) where T : new();
        object Max<T, K>(string collectionName, Expression<Func<T, K>> property) where T : new();
        object Min<T>(string collectionName) where T : new();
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
        StorageMetaInformation GetMetaInformation(StorageMetaInformation defaultValue);
    }
}
