/*
 * Generic Entity Framework repository that runs lookups, adds, removals, ordering and counts
 * against the DbSet of one entity type in a shared DbContext. Add and Remove only change what the
 * context tracks, and nothing here calls SaveChanges, so changes reach the database only when the
 * context's owner saves. Most reads materialize with ToList, while Find returns a deferred query.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;

namespace Data.Repositories.GenericRepository
{
    public class GenericRepository<TEntity> : IRepository<TEntity> where TEntity : class
    {
        /// <summary>
        /// Shared with subclasses, which build their own queries on it.
        /// </summary>
        protected readonly DbContext Context;

        public GenericRepository(DbContext context)
        {
            Context = context;
        }

        public TEntity Get(int id)
        {
            // DbSet.Find checks entities the context already tracks before querying, and returns
            // null when the key is absent.
            return Context.Set<TEntity>().Find(id);
        }

        public IEnumerable<TEntity> GetAll()
        {
            return Context.Set<TEntity>().ToList();
        }

        public IEnumerable<TEntity> Find(Expression<Func<TEntity, bool>> predicate)
        {
            // Returned unmaterialized: the query runs when it is enumerated, so the context must
            // still be alive then.
            return Context.Set<TEntity>().Where(predicate);
        }

        public void Add(TEntity entity)
        {
            Context.Set<TEntity>().Add(entity);
        }

        public void AddRange(IEnumerable<TEntity> entities)
        {
            Context.Set<TEntity>().AddRange(entities);
        }
        public void Remove(TEntity entity)
        {
            Context.Set<TEntity>().Remove(entity);
        }
        public void RemoveRange(IEnumerable<TEntity> entities)
        {
            Context.Set<TEntity>().RemoveRange(entities);
        }

        public IEnumerable<TEntity> GetOrdered<TKey>(Expression<Func<TEntity, TKey>> predicate, bool descending = false)
        {
            if (descending == false)
            {
                return Context.Set<TEntity>().OrderBy(predicate).ToList();
            }
            return Context.Set<TEntity>().OrderByDescending(predicate).ToList();
        }
        /// <summary>
        /// Both key selectors must share the same TKey type.
        /// </summary>
        public IEnumerable<TEntity> GetOrdered<TKey>(Expression<Func<TEntity, TKey>> predicate,
            Expression<Func<TEntity, TKey>> thenBy, bool firstDescending = false, bool secondDescending = false)
        {
            // The four branches cover each pair of directions; for example, firstDescending true
            // and secondDescending false sorts by predicate descending and breaks ties by thenBy
            // ascending.
            if (firstDescending == true && secondDescending == true)
            {
                return Context.Set<TEntity>().OrderByDescending(predicate).ThenByDescending(thenBy).ToList();
            }
            else if (firstDescending == true && secondDescending == false)
            {
                return Context.Set<TEntity>().OrderByDescending(predicate).ThenBy(thenBy).ToList();
            }
            else if (firstDescending == false && secondDescending == true)
            {
                return Context.Set<TEntity>().OrderBy(predicate).ThenByDescending(thenBy).ToList();
            }
            else
            {
                return Context.Set<TEntity>().OrderBy(predicate).ThenBy(thenBy).ToList();
            }

        }


        public int GetAllCount()
        {
            return Context.Set<TEntity>().Count();
        }
    }
}
