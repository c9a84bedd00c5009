/*
 * Serves the test pages of an ASP.NET MVC app: super admins list, preview, add, edit, delete and
 * reset tests and tune test settings, while students confirm, solve, finish and review them. A
 * student's run is a fixed sequence: Confirmation stores the chosen test id in the session, GET
 * Solve reads it back, checks eligibility, records the attempt and builds a timed view, and POST
 * Solve saves answers and redirects to Finish with the score. Messages cross redirects through
 * TempData, and the time limit and question count live in static Constants members that
 * SetTestTime and SetNumberOfQuestionsInTest change for every later request.
 */
using Core.Authorization.Attributes;
using AuthorizeAttribute = Core.Authorization.Attributes.AuthorizeAttribute;
using Core.Authorization.Constants;
using Core.Infrastructure;
using Core.Services.Interfaces;
using Core.Services.Utilities;
using Core.ViewModels.Question.QuestionEditorRow;
using Core.ViewModels.Test.Add;
using Core.ViewModels.Test.Edit;
using Core.ViewModels.Test.Finish;
using Core.ViewModels.Test.GetAll;
using Core.ViewModels.Test.Preview;
using Core.ViewModels.Test.Review;
using Core.ViewModels.Test.Solve;
using Data.Enums;
using Data.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web.Mvc;

namespace Core.Controllers
{
    public class TestController : Controller
    {
        private readonly ITestService _testService;
        private readonly IModuleService _moduleService;
        private readonly ILessonService _lessonService;
        private readonly IAdminService _adminService;
        private readonly AutoMapper.IMapper _mapper;

        private static int _testId;

        /// <summary>
        /// All dependencies arrive through the constructor and are only read afterwards.
        /// </summary>
        public TestController(ITestService testService, AutoMapper.IMapper mapper, IModuleService moduleService, ILessonService lessonService, IAdminService adminService)
        {
            _testService = testService;
            _moduleService = moduleService;
            _lessonService = lessonService;
            _adminService = adminService;
            _mapper = mapper;
        }

        [Authorize(Roles = nameof(RoleType.SuperAdmin))]
        public ActionResult GetAllTests(TestGetAllTestsWithPaginationViewModel viewModel, AdminGetTestsSortBy? sortBy)
        {
            ViewBag.SortBy = sortBy.GetValueOrDefault();
            var tests = _testService.GetAllTests(viewModel, ViewBag.SortBy);
            int totalCount = _testService.GetAllTestsCount();

            // Ceiling division gives the page count; with 25 tests and PageSize 10, (25 + 9) / 10
            // = 3 pages. PageSize must be positive, since zero throws DivideByZeroException. The
            // count covers all tests, not the filtered page.
            viewModel.TotalPages = (totalCount + viewModel.PageSize - 1) / viewModel.PageSize;
            viewModel.Tests = tests;

            return View(viewModel);
        }
        
        [Authorize(Roles = nameof(RoleType.Student))]
        [HttpGet]
        public virtual ActionResult Confirmation(int testId, int moduleId)
        {
            // GET Solve takes the test id from this session entry rather than from the query, so a
            // student must pass through this page first in the same session.
            Session["TestId"] = testId;
            ViewBag.TimeForTest = Constants.TimeToSolveTest;
            ViewBag.TestId = testId;
            ViewBag.ModuleId = moduleId;

            return View();
        }

        [Authorize(Roles = nameof(RoleType.Student))]
        [HttpGet]
        public virtual ActionResult Solve()
        {
            // A missing or non-int session value becomes 0, which is still passed to the
            // eligibility check.
            int testId = Session["TestId"] as int? ?? 0;
            string response = _testService.CheckIfUserCanSolveTest(testId);
            // The service returns an empty string when solving is allowed; any other text is the
            // reason shown after redirecting to the student's modules.
            if (response != string.Empty)
            {
                TempData["error"] = response;
                return RedirectToAction("GetStudentModules", "Module");
            }
            
            // Blocks the request thread for a random 0 to 9 milliseconds before the attempt record
            // is created.
            Task.WaitAll(Task.Delay(new Random().Next(0, 10)));

            // The attempt is recorded before the questions are prepared, so a solve counts as
            // started once the page is served.
            _testService.CreateSolvedTestRecord(testId, HttpContext.User.Identity.Name);

            Data.Models.Test test = _testService.RandomizeQuestionsIfNeeded(testId);

            TestSolveViewModel model = _mapper.Map<Data.Models.Test, TestSolveViewModel>(test);

            // Local server time; each date part is passed to the view as a separate string.
            DateTime startDate = DateTimeOffset.Now.DateTime;
            ViewBag.StartYear = startDate.Year.ToString();
            ViewBag.StartDay = startDate.Day.ToString();
            ViewBag.StartMonth =  startDate.Month.ToString();
            ViewBag.StartHour = startDate.Hour.ToString();
            ViewBag.StartMinute = startDate.Minute.ToString();
            ViewBag.StartSeconds = startDate.Second.ToString();

            TimeSpan timeToAdd = new TimeSpan(0, Constants.TimeToSolveTest, 0);
            // End time is start plus TimeToSolveTest minutes; with start 10:55:30 and 10 minutes
            // this gives 11:05:30, and DateTime.Add carries past hour, day, month or year
            // boundaries.
            startDate = startDate.Add(timeToAdd);

            ViewBag.EndYear = startDate.Year.ToString();
            ViewBag.EndDay = startDate.Day.ToString();
            ViewBag.EndMonth = startDate.Month.ToString();
            ViewBag.EndHour = startDate.Hour.ToString();
            ViewBag.EndMinute = startDate.Minute.ToString();
            ViewBag.EndSeconds = startDate.Second.ToString();

            List<string> contextParams = new List<string>();
            // Log context order is previous lesson id, module name, test name; a null lesson id
            // becomes an empty string.
            contextParams.Add(test.PreviousLessonId.ToString());
            contextParams.Add(test.Module.Name);
            contextParams.Add(test.Name);

            _adminService.GenerateLog(HttpContext.User.Identity.Name, AdminUserLogsMessageType.Test, contextParams);
            return View(model);
        }

        [Authorize(Roles = nameof(RoleType.Student))]
        [HttpPost]
        public virtual ActionResult Solve(TestSolveViewModel testSolveViewModel)
        {
            // Waits a random 0 to 99 milliseconds before saving the submitted answers.
            Task.WaitAll(Task.Delay(new Random().Next(0, 100)));

            Data.Models.SolvedTest solvedTest = _testService.SaveSolvedTest(testSolveViewModel);

            TempData["ResultMessage"] = "Test zakończony!";
            // The score and maximum points travel to Finish as query values, while the message
            // travels in TempData for exactly that next request.
            return RedirectToAction("Finish", new {points = solvedTest.Result, questionCount = solvedTest.MaxPoints});
        }

        [Authorize(Roles = nameof(RoleType.Student))]
        [HttpGet]
        public virtual ActionResult Finish(int points, int questionCount)
        {
            var viewModel = new TestFinishViewModel
            {
                Points = points,
                QuestionsCount = questionCount
            };
            // Copies the one-shot TempData message into ViewData for the view; it is null if
            // Finish is opened directly.
            ViewData["ResultMessage"] = TempData["ResultMessage"];
            return View(viewModel);
        }

        [Authorize(Roles = nameof(RoleType.SuperAdmin))]
        [HttpGet]
        public virtual ActionResult Preview(int testId)
        {
            var result = _testService.GetById(testId);

            TestPreviewTestViewModel model = _mapper.Map<Data.Models.Test, TestPreviewTestViewModel>(result);

            return View(model);
        }

        [Authorize(Roles = nameof(RoleType.SuperAdmin))]
        [HttpGet]
        public virtual ActionResult EditTest(int testId)
        {
            var result = _testService.GetById(testId);

            TestEditTestViewModel model = _mapper.Map<Data.Models.Test, TestEditTestViewModel>(result);

            // Every test name except this test's own, so the edited test may keep its current
            // name; Remove drops only the first match.
            var testNames = _testService.GetAllTests().Select(x => x.Name).ToList();
            testNames.Remove(result.Name);
            model.TestsNames = testNames;

            model.GroupNames = _moduleService.GetAllGroupNames();
            // Lesson and module choices start empty and are filled by the view.
            model.LessonsNames = new List<string>();
            model.ModulesNames = new List<string>();

            return View(model);
        }

        [Authorize(Roles = nameof(RoleType.SuperAdmin))]
        [HttpGet]
        public virtual ActionResult EditError(string error)
        {

            TempData["error"] = error;
            // Reads the view model that Edit stashed before redirecting here; the cast yields null
            // if the entry is absent, and the entry is removed right after reading.
            TestEditTestViewModel model = (TestEditTestViewModel)TempData["TestEditTestViewModel"];
            TempData.Remove("TestEditTestViewModel");

            return View("EditTest", model);
        }

        [Authorize(Roles = nameof(RoleType.SuperAdmin))]
        [HttpPost]
        public virtual ActionResult Edit(TestEditTestViewModel viewModel)
        {
            var model = _mapper.Map<TestEditTestViewModel, Data.Models.Test>(viewModel);

            Data.Models.Module module = null;
            int? lessonId = null;

            // The first element of each list carries the selected lesson and module ids as
            // strings; unless both are present, the test is saved with no module and no previous
            // lesson. Empty lists make ElementAt throw, and non-numeric ids make int.Parse throw.
            if (!string.IsNullOrEmpty(viewModel.LessonsNames.ElementAt(0)) && !string.IsNullOrEmpty(viewModel.ModulesNames.ElementAt(0)))
            {
                module = _moduleService.GetModuleById(int.Parse(viewModel.ModulesNames.ElementAt(0)));
                lessonId = int.Parse(viewModel.LessonsNames.ElementAt(0));
            }

            model.PreviousLessonId = lessonId;
            model.Module = module;

            var response = _testService.EditTest(model);

            // EditTest returns an empty string on success and an error message otherwise.
            if (response == string.Empty)
            {
                // Strips the "Controller" suffix to get the route name "Test".
                return RedirectToAction(nameof(GetAllTests), nameof(TestController).Replace(nameof(Controller), ""));
            }
            else
            {
                // Stored so EditError can redisplay the form with the user's input.
                TempData["TestEditTestViewModel"] = viewModel;

                return RedirectToAction("EditError", new { viewModel, error = response });
            }
        }

        [HttpPost]
        [Authorize(Roles = nameof(RoleType.SuperAdmin))]
        public virtual ActionResult ResetSolvedTest(int solvedTestId)
        {
            // The owning user is fetched first; its id is needed for the redirect to the student's
            // details page.
            User user = _testService.GetUserBySolvedTest(solvedTestId);
            bool result = _testService.ResetSolvedTest(solvedTestId);
            

            if (result)
                TempData["error"] = "Wystąpił błąd podczas resetowania podejścia do testu";
            else
                TempData["success"] = "Pomyślnie zresetowano podejście do testu";
            return RedirectToAction("Details", "Student", new { userId = user.Id });
        }

        [Authorize(Roles = nameof(RoleType.SuperAdmin))]
        [HttpGet]
        public virtual ActionResult Add()
        {
            var modules = _moduleService.GetAllModules();
            var model = new TestAddTestViewModel();
            var tests = _testService.GetAllTests();
            model.TestsNames = tests.Select(x => x.Name).ToList();
            model.ModulesNames = new List<SelectListItem>();


            foreach (var module in modules)
            {
                // The module id becomes the option value, so the POST's ChosenModule holds that id
                // as a string.
                SelectListItem item = new SelectListItem { Value = module.Id.ToString(), Text = module.Name };
                model.ModulesNames.Add(item);
            }
            model.GroupNames = _moduleService.GetAllGroupNames();
            model.LessonsNames = new List<string>();
            var result = View(model);

            return result;
        }

        [Authorize(Roles = nameof(RoleType.SuperAdmin))]
        [HttpPost]
        public virtual ActionResult Add(TestAddTestViewModel model)
        {
            Data.Models.Module module = null;
            int? lessonId = null;

            // Module and lesson are set only when both were chosen; otherwise both stay null.
            if (!string.IsNullOrEmpty(model.ChosenLesson) && !string.IsNullOrEmpty(model.ChosenModule))
            {
                module = _moduleService.GetModuleById(int.Parse(model.ChosenModule));
                lessonId = int.Parse(model.ChosenLesson);
            }
            var test = new Data.Models.Test
            {
                Name = model.Name,
                Type = model.Type,
                PreviousLessonId = lessonId,
                Module = module,
                Questions = new List<Data.Models.Question>()
            };

            foreach (var question in model.Questions)
            {
                Data.Models.Question q = _mapper.Map<QuestionEditorRowQuestionViewModel, Data.Models.Question>(question);
                // Each mapped question gets a back-reference to the new test as well as joining
                // its Questions collection.
                q.Test = test;
                test.Questions.Add(q);
            }

            var result = _testService.SaveTest(test);

            
            // SaveTest reports outcome through ResponseType, and its message is shown either way.
            if (result.ResponseType == ResponseType.Error)
            {
                TempData["error"] = result.Message;
            }
            else
            {
               TempData["success"] = result.Message;
            }
            return RedirectToAction(nameof(GetAllTests), nameof(TestController).Replace(nameof(Controller), ""));
        }

        [Authorize(Roles = nameof(RoleType.SuperAdmin))]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public virtual ActionResult DeleteTest(int testId)
        {
            // Empty string means the delete succeeded; any other text is the error shown on the
            // list page.
            string result = _testService.Delete(testId);

            if (result == string.Empty)
                TempData["success"] = "Test został usunięty!";
            else
                TempData["error"] = result;

            return RedirectToAction(nameof(GetAllTests));
        }

        [Authorize(Roles = nameof(RoleType.SuperAdmin) + "," + nameof(RoleType.Student))]
        [HttpGet]
        public virtual ActionResult ReviewSolvedTest(int testId)
        {
            var solvedTest = _testService.GetSolvedTest(testId);
            // Students may review only their own attempts, matched by login against the signed-in
            // name; super admins skip this check. The testId parameter is used as a solved-test
            // id.
            if (User.IsInRole(nameof(RoleType.Student)) && solvedTest.User.Login != User.Identity.Name)
                return new HttpStatusCodeResult(System.Net.HttpStatusCode.Forbidden);

            var questions = _testService.GetSolvedQuestionsBySolvedTestId(testId);

            TestReviewSolvedTestTestViewModel model = _mapper.Map<SolvedTest, TestReviewSolvedTestTestViewModel>(solvedTest);
            // Questions are loaded and mapped separately and overwrite whatever the first mapping
            // put in Questions.
            model.Questions = _mapper.Map<List<SolvedQuestion>,
                List<TestReviewSolvedTestQuestionViewModel>>(questions.ToList());
            return View(model);
        }

        [Authorize(Roles = nameof(RoleType.SuperAdmin))]
        [HttpPost]
        public virtual ActionResult SetTestTime(string minutes)
        {
            try
            {
                // Changes a static value, so every later Confirmation and Solve uses the new
                // minute count. Null, non-numeric or overflowing input throws inside int.Parse, is
                // caught, and leaves the old value.
                Constants.TimeToSolveTest = int.Parse(minutes);
            }
            catch (Exception)
            {
                TempData["error"] = "Nie udało się zmienić czasu przewidzianego na rozwiązanie testu";
            }

            return View("List");
        }

        [Authorize(Roles = nameof(RoleType.SuperAdmin))]
        [HttpPost]
        public virtual ActionResult SetNumberOfQuestionsInTest(string questionsNumber)
        {
            try
            {
                // Same pattern as SetTestTime: a valid number replaces the static setting for all
                // later requests, and invalid input leaves it unchanged.
                Constants.NumberOfQuestionsInTest = int.Parse(questionsNumber);
            }
            catch (Exception)
            {
                TempData["error"] = "Nie udało się zmienić ilości pytań wybieranych do testu";
            }

            return View("List");
        }
    }
}
