/*
 * Serves the student pages of an MVC app: listing students, showing one student's details, showing
 * a single solved test, summing a student's results, and deleting a student. Every action fetches
 * data through the student service, maps user entities to view models with AutoMapper where a view
 * needs them, and returns a view or a status code. Role checks come from the Authorize attributes,
 * and SolvedTest adds a per-owner check on top.
 */
using AutoMapper;
using Core.Authorization.Attributes;
using AuthorizeAttribute = Core.Authorization.Attributes.AuthorizeAttribute;
using Core.Services.Interfaces;
using Core.ViewModels.Student.Details;
using Core.ViewModels.Student.List;
using Core.ViewModels.Student.Result;
using Core.ViewModels.Student.SolvedTest;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Web.Mvc;

namespace Core.Controllers
{
    public class StudentController : Controller
    {
        private readonly IStudentService _studentService;
        private readonly IMapper _mapper;

        public StudentController(IStudentService studentService, IMapper mapper)
        {
            _studentService = studentService;
            _mapper = mapper;
        }

        [Authorize(Roles = "SuperAdmin")]
        [HttpGet]
        public virtual ActionResult List()
        {
            var students = _studentService.GetStudentsNotArchived();
            // The list is sorted by last name after mapping, so the view receives students in that
            // order whatever order the service returns.
            var mappedStudents = _mapper.Map<IList<Data.Models.User>, IList<StudentListViewModel>>(students);

            return View(mappedStudents.OrderBy(x => x.LastName).ToList());
        }

        [Authorize(Roles = "SuperAdmin")]
        [HttpGet]
        public virtual ActionResult GetUserByLastNameLetter(string letter)
        {
            var students = _studentService.GetStudentsByLastNameLetter(letter);
            var mappedStudents = _mapper.Map<IList<Data.Models.User>, IList<StudentListViewModel>>(students);

            // Reuses the List view, so a filtered result looks the same as the full list.
            return View("List", mappedStudents.OrderBy(x => x.LastName).ToList());
        }

        [Authorize(Roles = "SuperAdmin,Student")]
        [HttpGet]
        public virtual ActionResult SolvedTest(int solvedTestId)
        {
            var solvedTest = _studentService.GetSolvedTestById(solvedTestId);
            // A Student may open only a solved test whose owner login matches their own identity
            // name; a SuperAdmin skips this check.
            if (User.IsInRole("Student") && solvedTest.User.Login != User.Identity.Name)
                return new HttpStatusCodeResult(HttpStatusCode.Forbidden);
            // Questions are loaded only after the ownership check, so a refused request does no
            // further lookups.
            var solvedQuestions = _studentService.GetSolvedQuestionsBySolvedTestId(solvedTestId);

            var model = new StudentSolvedTestViewModel
            {
                SolvedTest = solvedTest,
                SolvedQuestions = solvedQuestions
            };

            return View(model);
        }

        [Authorize(Roles = "SuperAdmin")]
        [HttpGet]
        public virtual ActionResult Details(int userId, bool? successfullyChangedPassword)
        {
            var user = _mapper.Map<Data.Models.User, StudentDetailsUserViewModel>(_studentService.GetUserById(userId));
            StudentDetailsViewModel model = new StudentDetailsViewModel
            {
                Student = user
            };
            // Carries the optional flag to the view; it stays null when the query string omits it.
            ViewBag.SuccessfullyChangedPassword = successfullyChangedPassword;

            return View(model);
        }

        [Authorize(Roles = "Student")]
        [HttpGet]
        public virtual ActionResult Result()
        {
            // The student is found by the login of the signed-in identity, so the page always
            // shows the caller's own results.
            var user = _studentService.GetUserByLogin(User.Identity.Name);
            var solvedTests = _studentService.GetSolvedTestsByUserId(user.Id);

            float allUserPoints = 0;
            float allTestPoints = 0;

            StudentResultViewModel model = new StudentResultViewModel
            {
                SolvedTestWithDetails = new List<StudentResultSolvedTestViewModel>()
            };

            foreach (var solvedTest in solvedTests)
            {
                var pointsEarned = _studentService.GetPointsEarned(solvedTest);
                var percentageResult = _studentService.GetPercentageTestResult(solvedTest);
                // A test with no Result counts as zero points but still adds its MaxPoints to the
                // total. For example, tests scored 8 of 10 and unscored of 20 give totals of 8 and
                // 30.
                int userResult = solvedTest.Result ?? default;

                allUserPoints += userResult;
                allTestPoints += solvedTest.MaxPoints;

                model.SolvedTestWithDetails.Add(new StudentResultSolvedTestViewModel
                {
                    SolvedTest = solvedTest,
                    PercentageResult = percentageResult,
                    PointsEarned = pointsEarned,
                });
            }

            // The overall percentage is worked out from the summed points across all tests, not by
            // averaging each test's percentage.
            model.TotalPercentageResult = _studentService.GetPercentageTotalResult(allUserPoints, allTestPoints);
            model.Student = user;

            return View(model);
        }

        [Authorize(Roles = "SuperAdmin")]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public virtual ActionResult Delete(int studentId)
        {
            string response = _studentService.Delete(studentId);

            // An empty service message gives 200 OK; any other text is sent back as the
            // description of a 400 response.
            if (response == string.Empty)
            {
                return new HttpStatusCodeResult(HttpStatusCode.OK);
            }
            return new HttpStatusCodeResult(HttpStatusCode.BadRequest, response);
        }
    }
}
