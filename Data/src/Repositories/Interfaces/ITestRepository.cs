/*
 * Extends the Test repository with a paged listing sorted by AdminGetTestsSortBy, name and module
 * queries, a detailed single load, and checks on whether a test has questions.
 */
using System.Collections.Generic;
using Data.Models;
using Data.Enums;
using Data.Repositories.GenericRepository;

namespace Data.Repositories.Interfaces
{
    public interface ITestRepository : IRepository<Test>
    {
        IEnumerable<Test> GetAll(AdminGetTestsSortBy orderBy, int page, int pageSize = 15);
        IList<Test> GetAllTestsWithQuestions();
        bool CheckIfTestHasZeroQuestions(int testId);
        IList<Test> GetTestsByName(string name);
        Test GetWithDetails(int testId);
        IList<Test> GetByModuleId(int moduleId);
        /// <summary>
        /// Unlike the other lookups, this one takes a username as well as the lesson id.
        /// </summary>
        Test GetByPreviousLessonId(int lessonId, string username);

        List<Test> GetByLastDoneLessonId(int lastDoneLessonId, string userName);
    }
}
