/*
 * Declares test operations: finding the test that follows a lesson for a user, checking whether a
 * test may be solved, randomizing its questions when needed, creating, saving and resetting
 * solved-test records, and listing, editing, saving and deleting tests.
 */
using Core.Services.Utilities;
using Core.ViewModels.Test.GetAll;
using Core.ViewModels.Test.Solve;
using Data.Enums;
using Data.Models;
using System.Collections.Generic;

namespace Core.Services.Interfaces
{
    public interface ITestService : IService
    {
        Test GetByPreviousLessonId(int lessonId, string userName);
        SolvedTest SaveSolvedTest(TestSolveViewModel testSolveViewModel);
        IList<Lesson> GetAllLessonsForModule(int moduleId);
        IList<Test> GetAllTests();
        IList<Test> GetTestsByModuleId(int moduleId);
        Test GetById(int testId);
        /// <summary>
        /// This overload of the parameterless GetAllTests pages and orders via AdminGetTestsSortBy
        /// and returns view models instead of entities.
        /// </summary>
        IList<TestGetAllTestsViewModel> GetAllTests(TestGetAllTestsWithPaginationViewModel model, AdminGetTestsSortBy orderBy);
        int GetAllTestsCount();
        User GetUserByName(string userName);
        string CheckIfUserCanSolveTest(int testId);
        Test RandomizeQuestionsIfNeeded(int testId);
        /// <summary>
        /// EditTest and Delete report their outcome as a plain string, while SaveTest wraps it in
        /// ServiceResponse&lt;string&gt;.
        /// </summary>
        string EditTest(Test test);
        bool ResetSolvedTest(int solvedTestId);
        User GetUserBySolvedTest(int solvedTestId);
        void CreateSolvedTestRecord(int testId, string login);
        IList<SolvedTest> GetSolvedTestsByUserId(int userId);
        ServiceResponse<string> SaveTest(Test test);
        Group GetGroupById(int groupId);
        Group GetGroupByUserId(int userId);
        string Delete(int testId);
        SolvedTest GetSolvedTest(int testId);
        IList<SolvedQuestion> GetSolvedQuestionsBySolvedTestId(int testId);
    }
}
