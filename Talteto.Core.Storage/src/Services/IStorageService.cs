/*
 * Declares the storage contract over named document collections. Each operation takes a collection
 * name and a document type that has a parameterless constructor. Callers dispose the service to
 * release the store behind it.
 */
using LiteDB;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace Talteto.Core.Storage.Services
{
    public interface IStorageService : IDisposable
    {
        int Count<T>(string collectionName) where T : new();
        int Count<T>(string collectionName, Expression<Func<T, bool>> predicate) where T : new();
        int Delete<T>(string collectionName, Expression<Func<T, bool>> predicate) where T : new();
        bool DropIndex<T>(string collectionName, string field) where T : new();
        bool EnsureIndex<T>(string collectionName, string field, bool unique = false) where T : new();
        bool Exists<T>(string collectionName, Expression<Func<T, bool>> predicate) where T : new();
        /// <summary>
        /// With the default skip of 0 and limit of int.MaxValue, every matching document is
        /// returned. A skip of 10 with a limit of 5 yields at most the 11th through 15th matches.
        /// </summary>
        IEnumerable<T> Find<T>(string collectionName, Expression<Func<T, bool>> predicate, int skip = 0, int limit = int.MaxValue) where T : new();
        IEnumerable<T> FindAll<T>(string collectionName) where T : new();
        T FindOne<T>(string collectionName, Expression<Func<T, bool>> predicate) where T : new();
        object Insert<T>(string collectionName, T document) where T : new();
        /// <summary>
        /// This batch form returns an int count instead of the single-document overload's id
        /// object.
        /// </summary>
        int Insert<T>(string collectionName, IEnumerable<T> docs) where T : new();
        object Max<T>(string collectionName) where T : new();
        object Max<T>(string collectionName, string field) where T : new();
        object Max<T, K>(string collectionName, Expression<Func<T, K>> property) where T : new();
        object Min<T>(string collectionName) where T : new();
        object Min<T>(string collectionName, string field) where T : new();
        object Min<T, K>(string collectionName, Expression<Func<T, K>> property) where T : new();
        void SetAutoId<T>(string collectionName, T document) where T : new();
        bool Update<T>(string collectionName, T document) where T : new();
        /// <summary>
        /// Unlike FindAll, this returns a concrete List that callers can index and count directly.
        /// </summary>
        List<T> GetAllItems<T>(string collectionName) where T : new();
    }
}
