/*
 * Queries lessons through the shared context by name, by module or by both, and lists them in
 * pages sorted by name. Ordering, filtering and paging stay on an IQueryable, so each listing runs
 * as one database query.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using Data.Models;
using Data.Repositories.Interfaces;
using Data.Repositories.GenericRepository;
using Data.Enums;

namespace Data.Repositories
{
    public class LessonRepository : GenericRepository<Lesson>, ILessonRepository
    {
        public LessonRepository(DbContext context) : base(context)
        {

        }

        /// <summary>
        /// Returns every lesson with this exact name; the list is empty when none match.
        /// </summary>
        public IList<Lesson> GetByName(string lessonName)
        {
            var lessons = Context.Set<Lesson>().Where(x => x.Name == lessonName).ToList();

            return lessons;
        }

        public IList<Lesson> GetLessonsByModuleId(int moduleId)
        {
            var result = Context.Set<Lesson>().Where(x => x.Module.Id == moduleId).ToList();
            return result;
        }

        public IEnumerable<Lesson> GetAll(AdminGetLessonsSortBy orderBy, int page, int pageSize = 15)
        {
            var result = Context.Set<Lesson>().AsQueryable();

            // SortByNameAsc is the only ascending case, and SortByNameDesc and any other enum
            // value sort descending by name.
            switch (orderBy)
            {
                case AdminGetLessonsSortBy.SortByNameAsc:
                    result = result.OrderBy(t => t.Name);
                    break;
                case AdminGetLessonsSortBy.SortByNameDesc:
                    result = result.OrderByDescending(t => t.Name);
                    break;
                default:
                    result = result.OrderByDescending(t => t.Name);
                    break;
            }

            // Page is 1-based: page 2 with the default pageSize of 15 skips 15 lessons and takes
            // up to 15.
            return result.Skip((page - 1) * pageSize).Take(pageSize).ToList();
        }

        public IEnumerable<Lesson> GetByModuleId(AdminGetLessonsSortBy orderBy, int moduleId, int page, int pageSize = 15)
        {
            var result = Context.Set<Lesson>().AsQueryable();

            switch (orderBy)
            {
                case AdminGetLessonsSortBy.SortByNameAsc:
                    result = result.OrderBy(t => t.Name);
                    break;
                case AdminGetLessonsSortBy.SortByNameDesc:
                    result = result.OrderByDescending(t => t.Name);
                    break;
                default:
                    result = result.OrderByDescending(t => t.Name);
                    break;
            }

            // The module filter is added after ordering and still yields one sorted query. Paging
            // then covers only that module's lessons, the same set GetAllCountByModuleId counts.
            return result.Where(l => l.Module.Id == moduleId).Skip((page - 1) * pageSize).Take(pageSize).ToList();
        }

        public Lesson GetByNameAndModuleId(string lessonName, int moduleId)
        {
            // Returns null when the module has no lesson of that name and throws if it has two, so
            // a name is expected to be unique within a module.
            var result = Context.Set<Lesson>().Where(x => x.Module.Id == moduleId && x.Name == lessonName).SingleOrDefault();
            return result;
        }

        public int GetAllCountByModuleId(int moduleId)
        {
            return Context.Set<Lesson>().Where(l => l.Module.Id == moduleId).Count();
        }

        public string GetNameByLessonId(int lessonId)
        {
            // Single throws when no lesson has this Id instead of returning null.
            var result = Context.Set<Lesson>().Where(l => l.Id == lessonId).Single();
            return result.Name;
        }

        public List<Lesson> GetByModuleId(int moduleId)
        {
            // Unpaged and unsorted counterpart of the paged overload.
            return Context.Set<Lesson>().Where(x => x.Module.Id == moduleId).ToList();
        }
    }
}
