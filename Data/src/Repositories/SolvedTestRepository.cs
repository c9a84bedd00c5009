/*
 * Queries test attempts through the shared context by user, login, group, test and module. An
 * attempt counts as finished once both EndDate and Result are set and as open while EndDate is
 * null. The solved and unsolved methods split attempts on those two fields.
 */
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using Data.Models;
using Data.Repositories.Interfaces;
using Data.Repositories.GenericRepository;

namespace Data.Repositories
{
    public class SolvedTestRepository : GenericRepository<SolvedTest>, ISolvedTestRepository
    {
        public SolvedTestRepository(DbContext context) : base(context)
        {

        }

        public bool CheckIfUserSolvedTest(int userId, int testId)
        {
            // True only for a finished attempt; an attempt with an EndDate but no Result does not
            // count.
            var results = Context.Set<SolvedTest>().Where(x => x.User.Id == userId && x.Test.Id == testId && x.EndDate != null && x.Result != null).ToList();
            return results.Any();
        }

        public IList<SolvedTest> GetByUserId(int userId)
        {
            var solvedTests = Context.Set<SolvedTest>().Where(x => x.User.Id == userId);
            return solvedTests.ToList();
        }

        public SolvedTest GetUnsolvedByUserIdTestId(int userId, int testId)
        {
            // Expects at most one open attempt per user and test: SingleOrDefault returns null
            // when none exists and throws when two do.
            var solvedTest = Context.Set<SolvedTest>().Where(t => t.User.Id == userId && t.Test.Id == testId && t.EndDate == null).SingleOrDefault();
            return solvedTest;
        }

        public IList<SolvedTest> GetByUserLogin(string userLogin)
        {
            var results = Context.Set<SolvedTest>().Where(x => x.User.Login == userLogin);
            return results.ToList();
        }

        public IList<SolvedTest> GetByGroupId(int groupId)
        {
            var results = Context.Set<SolvedTest>().Where(x => x.User.Group.Id == groupId);
            return results.ToList();
        }

        public IList<SolvedTest> GetSolvedByUserId(int userId)
        {
            var result = Context.Set<SolvedTest>().Where(x => x.User.Id == userId && x.EndDate != null && x.Result != null).ToList();
            return result;
        }

        public IList<SolvedTest> GetUnsolvedByUserId(int userId)
        {
            // Returns open attempts only; Result is not checked here.
            var result = Context.Set<SolvedTest>().Where(t => t.User.Id == userId && t.EndDate == null).ToList();
            return result;
        }

        public List<SolvedTest> GetByUserIdModuleId(int userId, int moduleId)
        {
            // Matches attempts whose test lies in the given module; & on two bools gives the same
            // result as &&.
            var results = Context.Set<SolvedTest>().Where(x => x.User.Id == userId & x.Test.Module.Id == moduleId).ToList();
            return results;
        }
    }
}
