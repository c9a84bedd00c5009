/*
 * Declares student operations: filtering by last-name letter or by non-archived state, archiving
 * and deleting, and reading a student's solved tests, solved questions and results formatted as
 * strings.
 */
using Data.Models;
using System.Collections.Generic;

namespace Core.Services.Interfaces
{
    public interface IStudentService : IService
    {
        IList<User> GetStudentsByLastNameLetter(string letter);
        IList<User> GetStudentsNotArchived();
        SolvedTest GetSolvedTestById(int solvedTestId);
        IList<SolvedQuestion> GetSolvedQuestionsBySolvedTestId(int solvedTestId);
        User GetUserById(int userId);
        void Archive(int userId);
        User GetUserByLogin(string login);
        IList<Test> GetAllTestsWithQuestions();
        IList<SolvedTest> GetSolvedTestsByUserId(int userId);
        string GetPercentageTestResult(SolvedTest solvedTest);
        /// <summary>
        /// Unlike the per-test methods, this one takes raw point totals as floats rather than a
        /// SolvedTest.
        /// </summary>
        string GetPercentageTotalResult(float allScoredPoints, float allPossiblePointsToGet);
        string GetPointsEarned(SolvedTest solvedTest);
        string Delete(int studentId);
    }
}
