/*
 * Extends the Lesson repository with name and module lookups, paged and sorted listings that use
 * AdminGetLessonsSortBy, a per-module count, and a name lookup by lesson id.
 */
using Data.Models;
using System.Collections.Generic;
using Data.Repositories.GenericRepository;
using Data.Enums;

namespace Data.Repositories.Interfaces
{
    public interface ILessonRepository : IRepository<Lesson>
    {
        /// <summary>
        /// Returns a list because the same lesson name can appear more than once;
        /// GetByNameAndModuleId narrows the match to a single lesson.
        /// </summary>
        IList<Lesson> GetByName(string lessonName);
        IList<Lesson> GetLessonsByModuleId(int moduleId);
        IEnumerable<Lesson> GetAll(AdminGetLessonsSortBy orderBy, int page, int pageSize = 15);
        Lesson GetByNameAndModuleId(string lessonName, int moduleId);
        IEnumerable<Lesson> GetByModuleId(AdminGetLessonsSortBy orderBy, int moduleId, int page, int pageSize = 15);
        int GetAllCountByModuleId(int moduleId);
        string GetNameByLessonId(int lessonId);

        /// <summary>
        /// Unpaged overload of GetByModuleId that returns a List and has no sort option.
        /// </summary>
        List<Lesson> GetByModuleId(int moduleId);
    }
}
