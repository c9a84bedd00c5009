/*
 * Runs the test workflow on top of the per-request unit of work. It checks whether the logged-in
 * user may start a test, records the start, draws a random subset of questions and scores a
 * submitted attempt. It also covers the admin operations for adding, editing, listing and deleting
 * tests. CreateSolvedTestRecord creates a SolvedTest row with only a StartDate, and SaveSolvedTest
 * later completes it with Result, EndDate and MaxPoints. CheckIfUserCanSolveTest reads that
 * StartDate to enforce a 12-hour window. Both dates are stored as Central European wall-clock
 * DateTime values without an offset.
 */
using AutoMapper;
using Core.Infrastructure;
using Core.Services.Interfaces;
using Core.Services.Utilities;
using Core.ViewModels.Test.GetAll;
using Core.ViewModels.Test.Solve;
using Data.Enums;
using Data.Models;
using Data.UnitOfWork;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace Core.Services
{
    public class TestService : Service, ITestService
    {
        #region Views

        /// <summary>
        /// Shared by every method here; most methods stage their changes on it and persist them
        /// with Commit.
        /// </summary>
        private readonly IUnitOfWork _unitOfWork;
        private readonly IMapper _mapper;

        public TestService(IUnitOfWork unitOfWork, IMapper mapper)
        {
            _unitOfWork = unitOfWork;

            _mapper = mapper;
        }

        public IList<Test> GetAllTests()
        {
            return _unitOfWork.TestRepository.GetAll().ToList();
        }


        public Test GetById(int testId)
        {
            return _unitOfWork.TestRepository.Get(testId);
        }

        public User GetUserByName(string userName)
        {
            return _unitOfWork.UserRepository.GetByLogin(userName);
        }

        /// <summary>
        /// Returns an empty string when the current user may open the test, otherwise a message for
        /// display. The checks run in order: the test exists, the user exists, and the test is not
        /// already solved. Next, no other test may be left unfinished, and the test must have
        /// questions. Last, a resumed attempt of this same test must be younger than 12 hours.
        /// </summary>
        public string CheckIfUserCanSolveTest(int testId)
        {
            // znajduję test do którego user chce mieć dostęp, jeżeli nie ma zwracam info, że brak danych
            var test = _unitOfWork.TestRepository.Get(testId);
            if (test == null) return "Nie znaleziono testu.";

            // znajduję aktualnie zalogowanego użytkownika, jeżeli nie ma to zwracam info, że błędny login
            var user = _unitOfWork.UserRepository.GetByLogin(HttpContext.Current.User.Identity.Name);
            if (user == null) return "Nie znaleziono użytkownika o takich danych.";

            // sprawdzam czy test jest już rozwiązany, jak tak to zwracam info, że nie można go rozwiązać ponownie
            bool userSolvedTest = _unitOfWork.SolvedTestRepository.CheckIfUserSolvedTest(user.Id, testId);
            if (userSolvedTest) return "Nie możesz rozwiązać tego testu ponownie.";

            // znajduję w bazie wszystkie nierozwiązane testy, do tego użytkownika
            var unsolvedTests = _unitOfWork.SolvedTestRepository.GetUnsolvedByUserId(user.Id);
            // czy nierozwiązane testy istnieją
            bool existUnsolved = unsolvedTests.Count != 0;
            //czy nierozwiązany test zawiera test na którego się włączyłem
            bool containsSameTest = unsolvedTests.Any(x => x.Test.Id == test.Id);
            //pobieranie nierozwiązanego testu
            var unsolvedTest = unsolvedTests.SingleOrDefault();

            // SingleOrDefault above throws if the user has more than one unfinished record, so at
            // most one is expected. This branch blocks starting a new test while a different one
            // is open, and names the open test.
            if (existUnsolved && !containsSameTest)
            {
                if (unsolvedTest == null) return "Przed rozpoczęciem kolejnego testu zakończ poprzednio rozpoczęty.";
                var solvedTestSingle = _unitOfWork.SolvedTestRepository.Get(unsolvedTest.Id);
                var message = "Przed rozpoczęciem kolejnego testu zakończ poprzednio rozpoczęty.";

                var solvedTestName = solvedTestSingle.Test.Name;
                message = $"{message} Nazwa nieukończonego testu: {solvedTestName}";

                return message;
            }
            else
            {
                if (_unitOfWork.TestRepository.CheckIfTestHasZeroQuestions(test.Id))
                {
                    return "Test nie ma pytań. Skontaktuj się z Administratorem. Nazwa testu: " + test.Name;
                }

                // Only a resumed attempt of this same test is timed. A test opened with no
                // unfinished record passes straight through.
                if (unsolvedTest != null && unsolvedTest.Test.Id == testId)
                {
                    // Example: StartDate 08:00 expires once the clock reads later than 20:00 the
                    // same day. StartDate is Central European wall-clock time, and so is the clock.
                    var expiryDate = unsolvedTest.StartDate.AddHours(12);
                    var isTimeElapsed = expiryDate < TimeZoneInfo.ConvertTime(DateTimeOffset.Now, TimeZoneInfo.FindSystemTimeZoneById("Central European Standard Time")).DateTime;
                    if (isTimeElapsed)
                    {
                        //Tworzenie zdobytych punktów
                        var solvedTestViewModel = new TestSolveViewModel()
                        {
                            Id = test.Id
                        };
                        // The view model carries only Id, so Question is null. SaveSolvedTest's
                        // scoring then hits a NullReferenceException that sets points to 0, and no
                        // solved questions are added. The open record is closed with Result 0 and
                        // an EndDate.
                        SaveSolvedTest(solvedTestViewModel);

                        return "Upłynęło 12 godzin od pierwszego nieukończonego włączenia egzaminu. Nie możesz go rozwiązać. System ustawił zdobyte punkty na 0.";
                    }
                }

                return String.Empty;
            }
        }

        public IList<Lesson> GetAllLessonsForModule(int moduleId)
        {
            return _unitOfWork.ModuleRepository.Get(moduleId).Lessons.ToList();
        }

        /// <summary>
        /// Shuffles all of the test's questions and keeps the first NumberOfQuestionsInTest. A test
        /// with 12 questions returns all 12 in random order; one with 50 returns 30 of them.
        /// ShuffleList consumes only the ToList copy, so the entity's own collection is left
        /// intact.
        /// </summary>
        public Test RandomizeQuestionsIfNeeded(int testId)
        {
            var test = _unitOfWork.TestRepository.Get(testId);
            var shuffledQuestions = ShuffleList(test.Questions.ToList()).Take(Constants.NumberOfQuestionsInTest).ToList();
            // An untracked copy carries the drawn questions: put on the tracked test, the dropped
            // ones would be unlinked from it at the request's next commit, which fails.
            return new Test { Id = test.Id, Name = test.Name, Type = test.Type, PreviousLessonId = test.PreviousLessonId, Module = test.Module, Questions = shuffledQuestions };
        }

        /// <summary>
        /// Replaces a test's fields and questions in three stages, each committed. First the scalar
        /// fields, then the deletion of every existing question, then the new questions with one
        /// commit each. Returns an empty string on success, or a message containing the inner
        /// exception. A failure in a later stage leaves the earlier commits in place; for example,
        /// the old questions are already gone.
        /// </summary>
        public string EditTest(Test test)
        {
            var originalTest = _unitOfWork.TestRepository.Get(test.Id);

            originalTest.Name = test.Name;
            originalTest.Type = test.Type;
            originalTest.Module = test.Module;
            originalTest.PreviousLessonId = test.PreviousLessonId;
            _unitOfWork.Commit();

            var currentQuestions = _unitOfWork.TestRepository.Get(test.Id).Questions.ToList();
            var newQuestions = test.Questions;

            _unitOfWork.QuestionRepository.RemoveRange(currentQuestions);

            try
            {
                _unitOfWork.Commit();
            }
            catch (Exception ex)
            {
                return $"Błąd zapisu do bazy! {ex.InnerException}";
            }

            try
            {
                foreach (var question in newQuestions)
                {
                    // Each incoming question is attached to the tracked test loaded above, not to
                    // the test object passed in.
                    question.Test = originalTest;
                    _unitOfWork.QuestionRepository.Add(question);
                    _unitOfWork.Commit();
                }
                _unitOfWork.Commit();
            }
            catch (Exception ex)
            {
                return $"Błąd zapisu do bazy! {ex.InnerException}";
            }

            return String.Empty;
        }

        /// <summary>
        /// Deletes the attempt's solved questions and the attempt record itself. Returns false when
        /// the commit succeeds and true when any step throws.
        /// </summary>
        public bool ResetSolvedTest(int solvedTestId)
        {
            try
            {
                var solvedTest = _unitOfWork.SolvedTestRepository.Get(solvedTestId);
                var solvedQuestions = _unitOfWork.SolvedQuestionRepository.GetBySolvedTestId(solvedTestId);

                if (solvedQuestions != null)
                    _unitOfWork.SolvedQuestionRepository.RemoveRange(solvedQuestions);

                _unitOfWork.SolvedTestRepository.Remove(solvedTest);
                _unitOfWork.Commit();
            }
            catch (Exception)
            {
                return true;
            }
            return false;
        }

        public User GetUserBySolvedTest(int solvedTestId)
        {
            return _unitOfWork.SolvedTestRepository.Get(solvedTestId).User;
        }

        /// <summary>
        /// Adds a start record only when GetByUserId returns no record for this test. Reopening a
        /// test therefore keeps the original StartDate, which the 12-hour check measures from.
        /// </summary>
        public void CreateSolvedTestRecord(int testId, string login)
        {
            var user = _unitOfWork.UserRepository.GetByLogin(login);
            var test = _unitOfWork.TestRepository.Get(testId);

            var solvedTests = _unitOfWork.SolvedTestRepository.GetByUserId(user.Id);

            bool solvedTestExists = solvedTests.Any(x => x.Test.Id == testId);

            if (!solvedTestExists)
            {
                // Znajdź SystemTimeZone w bazach Windows
                TimeZoneInfo windowsTimeZone = TimeZoneInfo.FindSystemTimeZoneById("Central European Standard Time");

                // Przekonwertuj na czas czytelny dla Windowsa
                DateTimeOffset now = DateTimeOffset.Now;
                DateTime currentDate = TimeZoneInfo.ConvertTime(now, windowsTimeZone).DateTime;
                var solvedTest = new SolvedTest()
                {
                    User = user,
                    Test = test,
                    StartDate = currentDate
                };
                _unitOfWork.SolvedTestRepository.Add(solvedTest);
                _unitOfWork.Commit();
            }
        }

        /// <summary>
        /// An unknown user id yields an empty list rather than null.
        /// </summary>
        public IList<SolvedTest> GetSolvedTestsByUserId(int userId)
        {
            var user = _unitOfWork.UserRepository.Get(userId);
            if (user != null)
            {
                return _unitOfWork.SolvedTestRepository.GetByUserId(user.Id);
            }
            return new List<SolvedTest>();
        }

        #endregion

        #region Handlers

        /// <summary>
        /// Success and failure both return a ServiceResponse holding only a status and a display
        /// message; the caught exception is not passed on.
        /// </summary>
        public ServiceResponse<string> SaveTest(Test test)
        {
            try
            {
                _unitOfWork.TestRepository.Add(test);
                _unitOfWork.Commit();
                return new ServiceResponse<string>(ResponseType.Ok, "Test został dodany.");
            }
            catch (Exception e)
            {
                return new ServiceResponse<string>(ResponseType.Error,
                    "Wystąpił błąd podczas zapisu nowego testu. Spróbuj ponownie.");
            }
        }

        public Group GetGroupById(int groupId)
        {
            return _unitOfWork.GroupRepository.Get(groupId);
        }

        /// <summary>
        /// Returns null when the user does not exist, through the null-conditional access.
        /// </summary>
        public Group GetGroupByUserId(int userId)
        {
            return _unitOfWork.UserRepository.Get(userId)?.Group;
        }

        /// <summary>
        /// Removes, in this order, the solved questions that reference this test's questions, the
        /// test's attempt records, and then the test itself. It also deletes the test's image
        /// folder under TestImagesPath, for example /Content/images/test_images/7 for test 7. The
        /// folder is removed before UpdateDatabase is called, whatever that call returns.
        /// </summary>
        public string Delete(int testId)
        {
            var test = _unitOfWork.TestRepository.GetWithDetails(testId);

            if (test == null) return "Nie znaleziono testu!";

            var solvedQuestionsList = _unitOfWork.SolvedQuestionRepository.GetAll()
                .Where(x => x.Question.Test.Id == test.Id).ToList();

            var solvedTestToDelete = _unitOfWork.SolvedTestRepository.GetAll().Where(x => x.Test.Id == test.Id).ToList();

            _unitOfWork.SolvedQuestionRepository.RemoveRange(solvedQuestionsList);
            _unitOfWork.SolvedTestRepository.RemoveRange(solvedTestToDelete);
            _unitOfWork.TestRepository.Remove(test);

            //Check and remove directory if exists
            var directoryExists = System.IO.Directory.Exists(HttpContext.Current.Server.MapPath(Constants.TestImagesPath + test.Id.ToString()));
            if (directoryExists)
                System.IO.Directory.Delete(HttpContext.Current.Server.MapPath(Constants.TestImagesPath + test.Id.ToString()), true);

            return UpdateDatabase(_unitOfWork);
        }

        public SolvedTest GetSolvedTest(int testId)
        {
            return _unitOfWork.SolvedTestRepository.Get(testId);
        }

        public IList<SolvedQuestion> GetSolvedQuestionsBySolvedTestId(int testId)
        {
            return _unitOfWork.SolvedQuestionRepository.GetBySolvedTestId(testId);
        }

        /// <summary>
        /// Scores a submission against the stored test, then completes the user's open attempt
        /// record with Result, EndDate and MaxPoints. It stages one SolvedQuestion per submitted
        /// question and commits once.
        /// </summary>
        public SolvedTest SaveSolvedTest(TestSolveViewModel testSolveViewModel)
        {
            var points = 0;

            var test = _unitOfWork.TestRepository.Get(testSolveViewModel.Id);

            try
            {
                for (int i = 0; i < testSolveViewModel.Question.Count; i++)
                {
                    var question = testSolveViewModel.Question.ElementAt(i);
                    // A question id repeated in the submission counts only at its first
                    // occurrence, and ids that don't belong to the test are skipped. Points
                    // therefore cannot exceed the number of distinct questions in the test.
                    if (testSolveViewModel.Question.Take(i).Any(q => q.Id == question.Id)) continue;

                    var localQuestion = test.Questions
                        .Where(q => q.Id == question.Id)
                        .SingleOrDefault();
                    if (localQuestion == null) continue;

                    var givenAnswer = 1;
                    // givenAnswer becomes the 1-based position of the first checked answer; with
                    // answers unchecked, checked, unchecked it is 2. With none checked it ends at
                    // Count + 1, which matches no CorrectAnswer that lies within the answer range.
                    for (int j = 0; j < question.Answer.Count; j++)
                    {
                        var answer = question.Answer.ElementAt(j);
                        if (answer.IsChecked) break;
                        givenAnswer++;
                    }

                    var correctAnswer = localQuestion.CorrectAnswer;
                    if (correctAnswer == givenAnswer) points++;
                }
            }
            catch (NullReferenceException)
            {
                // Any null along the way, such as a missing Question list, scores the whole
                // attempt 0.
                points = 0;
            }

            var user = _unitOfWork.UserRepository.GetByLogin(HttpContext.Current.User.Identity.Name);

            var solvedTest = _unitOfWork.SolvedTestRepository.GetUnsolvedByUserIdTestId(user.Id, testSolveViewModel.Id);

            solvedTest.Result = (byte)points;

            TimeZoneInfo windowsTimeZone = TimeZoneInfo.FindSystemTimeZoneById("Central European Standard Time");

            // Przekonwertuj na czas czytelny dla Windowsa
            DateTimeOffset now = DateTimeOffset.Now;
            DateTime currentDate = TimeZoneInfo.ConvertTime(now, windowsTimeZone).DateTime;

            solvedTest.EndDate = currentDate;
            // Only NumberOfQuestionsInTest questions are drawn, so a larger test can give no more.
            solvedTest.MaxPoints = Math.Min(solvedTest.Test.Questions.Count, Constants.NumberOfQuestionsInTest);

            // Solved questions are staged before the single Commit below, so the attempt and its
            // answers are saved together.
            SaveSolvedQuestions(testSolveViewModel.Question, solvedTest);

            _unitOfWork.Commit();

            return solvedTest;
        }

        /// <summary>
        /// Records an answer for every submitted question, duplicates included. Here givenAnswer is
        /// the 1-based position of the last checked answer, or 0 when none is checked; for flags
        /// false, true, true it is 3. A null list adds nothing.
        /// </summary>
        private void SaveSolvedQuestions(IList<TestSolveQuestionViewModel> questions, SolvedTest solvedTest)
        {
            var solvedQuestions = new List<SolvedQuestion>();
            if (questions != null)
            {
                foreach (var item in questions)
                {
                    var localQuestion = _unitOfWork.QuestionRepository.Get(item.Id);

                    var user = _unitOfWork.UserRepository.GetByLogin(HttpContext.Current.User.Identity.Name);

                    var givenAnswer = 0;
                    for (int i = 0; i < item.Answer.Count; i++)
                    {
                        if(item.Answer[i].IsChecked)
                            givenAnswer = i + 1;
                    }

                    solvedQuestions.Add(new SolvedQuestion()
                    {
                        Question = localQuestion,
                        User = user,
                        GivenAnswer = givenAnswer
                    });
                }

                _unitOfWork.SolvedQuestionRepository.AddRange(solvedQuestions);
            }
        }

        /// <summary>
        /// Moves elements one at a time from a random position in inputList to a new list. The
        /// result is a permutation of the input, and inputList is left empty, so callers must pass
        /// a list they can give up.
        /// </summary>
        private List<E> ShuffleList<E>(List<E> inputList)
        {
            List<E> randomList = new List<E>();

            Random r = new Random();
            int randomIndex = 0;
            while (inputList.Count > 0)
            {
                randomIndex = r.Next(0, inputList.Count); //Choose a random object in the list
                randomList.Add(inputList[randomIndex]); //add it to the new, random list
                inputList.RemoveAt(randomIndex); //remove to avoid duplicates
            }

            return randomList; //return the new random list
        }

        /// <summary>
        /// Loads one page of tests in the chosen order and maps each to its list view model,
        /// filling in the module name and the previous lesson's name. A test without a
        /// PreviousLessonId is looked up with id 0, and any exception from that lookup leaves the
        /// name empty.
        /// </summary>
        public IList<TestGetAllTestsViewModel> GetAllTests(TestGetAllTestsWithPaginationViewModel model, AdminGetTestsSortBy orderBy)
        {
            var tests = _unitOfWork.TestRepository.GetAll(orderBy, model.Page, model.PageSize).ToList();

            var testsViewModels = new List<TestGetAllTestsViewModel>();
            foreach (var test in tests)
            {
                var lessonViewModel = _mapper.Map<TestGetAllTestsViewModel>(test);
                lessonViewModel.ModuleName = test.Module.Name;
                try
                {
                    lessonViewModel.PreviousLessonName =
                        _unitOfWork.LessonRepository.GetNameByLessonId(test.PreviousLessonId.GetValueOrDefault());
                }
                catch (Exception e)
                {
                    lessonViewModel.PreviousLessonName = String.Empty;
                }

                testsViewModels.Add(lessonViewModel);
            }
            return testsViewModels;
        }

        public int GetAllTestsCount()
        {
            return _unitOfWork.TestRepository.GetAllCount();
        }

        public IList<Test> GetTestsByModuleId(int moduleId)
        {
            var tests = _unitOfWork.TestRepository.GetByModuleId(moduleId);
            return tests;
        }

        public Test GetByPreviousLessonId(int lessonId, string userName)
        {
            var test = _unitOfWork.TestRepository.GetByPreviousLessonId(lessonId, userName);

            return test;
        }

        #endregion
    }
}
