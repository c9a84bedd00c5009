/*
 * Declares the generic data-access contract that every repository interface here extends: lookup
 * by integer key, full listing and count, predicate search, ordered listing, and adding or
 * removing single entities or ranges. It declares no save method, while IUnitOfWork offers Commit
 * and CommitAsync.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;


namespace Data.Repositories.GenericRepository
{
    public interface IRepository<TEntity> where TEntity : class
    {
        TEntity Get(int id);
        IEnumerable<TEntity> GetAll();
        int GetAllCount();
        IEnumerable<TEntity> Find(Expression<Func<TEntity, bool>> predicate);

        IEnumerable<TEntity> GetOrdered<TKey>(Expression<Func<TEntity, TKey>> predicate,
            bool descending = false);

        /// <summary>
        /// Orders by the first key and then by the second, each with its own direction; because
        /// both selectors share TKey, they must return the same key type.
        /// </summary>
        IEnumerable<TEntity> GetOrdered<TKey>(Expression<Func<TEntity, TKey>> predicate,
            Expression<Func<TEntity, TKey>> thenBy, bool firstDescending = false,
            bool secondDescending = false);

        void Add(TEntity entity);
        void AddRange(IEnumerable<TEntity> entities);

        void Remove(TEntity entity);
        void RemoveRange(IEnumerable<TEntity> entities);
    }
}
