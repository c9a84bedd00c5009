/*
 * Extends the SolvedTest repository with queries by user, user login, group and user-module pair.
 * It separates solved from unsolved records and gives a yes-or-no check of whether a user solved a
 * test.
 */
using System.Collections.Generic;
using Data.Models;
using Data.Repositories.GenericRepository;

namespace Data.Repositories.Interfaces
{
    public interface ISolvedTestRepository : IRepository<SolvedTest>
    {
        bool CheckIfUserSolvedTest(int userId, int testId);
        IList<SolvedTest> GetByUserId(int userId);
        IList<SolvedTest> GetUnsolvedByUserId(int userId);
        /// <summary>
        /// Returns a single unsolved record for a user and test pair, where GetUnsolvedByUserId
        /// returns all of that user's unsolved tests.
        /// </summary>
        SolvedTest GetUnsolvedByUserIdTestId(int userId, int testId);
        IList<SolvedTest> GetByUserLogin(string userLogin);
        IList<SolvedTest> GetByGroupId(int groupId);
        IList<SolvedTest> GetSolvedByUserId(int userId);
        List<SolvedTest> GetByUserIdModuleId(int userId, int moduleId);

    }
}
