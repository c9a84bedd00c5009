/*
 * Queries Tests on top of the generic repository: a paged sorted listing, eager loading of
 * questions, lookups by name, module and lesson, and which tests a user has reached in a module.
 * Lesson progress comes from UserModule.LastReadLessonId, compared with each test's
 * PreviousLessonId.
 */
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using Data.Enums;
using Data.Models;
using Data.Repositories.GenericRepository;
using Data.Repositories.Interfaces;

namespace Data.Repositories
{
    public class TestRepository : GenericRepository<Test>, ITestRepository
    {
        public TestRepository(DbContext context) : base(context) { }

        public IEnumerable<Test> GetAll(AdminGetTestsSortBy orderBy, int page, int pageSize = 15)
        {
            var testsQuery = Context.Set<Test>()
                .AsQueryable();

            // Any value other than the two name sorts falls back to name descending, the same as
            // SortByNameDesc.
            switch (orderBy)
            {
                case AdminGetTestsSortBy.SortByNameAsc:
                    testsQuery = testsQuery
                        .OrderBy(t => t.Name);
                    break;
                case AdminGetTestsSortBy.SortByNameDesc:
                    testsQuery = testsQuery
                        .OrderByDescending(t => t.Name);
                    break;
                default:
                    testsQuery = testsQuery
                        .OrderByDescending(t => t.Name);
                    break;
            }

            // Page is 1-based: page 3 with pageSize 15 skips 30 tests and takes the next 15; the
            // switch always applies an order, which Entity Framework requires before Skip.
            return testsQuery
                .Skip((page - 1) * pageSize)
                .Take(pageSize)
                .ToList();
        }

        public IList<Test> GetAllTestsWithQuestions()
        {
            return Context.Set<Test>()
                .Include(q => q.Questions)
                .ToList();
        }

        public bool CheckIfTestHasZeroQuestions(int testId)
        {
            // True when no Question row points at this test; Any stops at the first match instead
            // of counting.
            return !Context.Set<Question>()
                .Any(q => q.Test.Id == testId);
        }

        public IList<Test> GetTestsByName(string name)
        {
            return Context.Set<Test>()
                .Where(x => x.Name == name)
                .ToList();
        }

        /// <summary>
        /// Only the questions are included: a second collection makes the provider's UNION query
        /// return SolvedTest.Result in a type its byte reader cannot read.
        /// </summary>
        public Test GetWithDetails(int testId)
        {
            return Context.Set<Test>()
                .Where(x => x.Id == testId)
                .Include(x => x.Questions)
                .FirstOrDefault();
        }

        public IList<Test> GetByModuleId(int moduleId)
        {
            return Context.Set<Test>()
                .Where(x => x.Module.Id == moduleId)
                .ToList();
        }

        public Test GetByPreviousLessonId(int lessonId, string username)
        {
            // SingleOrDefault expects at most one test per previous lesson id and throws if it
            // finds more.
            var test = Context.Set<Test>()
                            .SingleOrDefault(t => t.PreviousLessonId == lessonId);

            var user = Context.Set<User>()
               .SingleOrDefault(s => s.Login == username);

            var userModule = Context.Set<UserModule>()
                          .SingleOrDefault(u => u.LastReadLessonId == lessonId && u.User.Id == user.Id);

            // The test is returned only when this user's module progress records lessonId as the
            // last read lesson; otherwise the result is null.
            if (userModule != null)
            {
                return test;
            }

            return null;
        }

        public List<Test> GetByLastDoneLessonId(int lastDoneLessonId, string userName)
        {
            // Zero means no lesson has been done, so an empty list is returned without querying.
            if (lastDoneLessonId == 0)
            {
                return new List<Test>();
            }

            var module = Context.Set<Module>()
                            .SingleOrDefault(x => x.Lessons.Any(y => y.Id == lastDoneLessonId));

            // Returns tests in that lesson's module whose PreviousLessonId is at or below the last
            // done lesson id, compared as numbers; for example, a last done id of 12 returns tests
            // with 5 and 12 but not 14.
            return Context.Set<Test>()
                            .Where(x => x.Module.Id == module.Id && x.PreviousLessonId <= lastDoneLessonId).ToList();
        }
    }
}
