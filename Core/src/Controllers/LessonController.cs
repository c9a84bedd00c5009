/*
 * An ASP.NET MVC controller for lessons. Admins list, page, add, edit, delete, convert and
 * bulk-import lessons, and students open a lesson, confirm reading it and see a module's lessons.
 * Each action hands data work to the lesson, module, test or admin service and uses AutoMapper to
 * turn domain objects into view models. Write actions report their outcome through the TempData
 * keys "error" and "success" and then redirect, so the message shows on the next page. Student
 * actions override the class-wide admin rule with their own roles, and some of them record
 * activity through the admin service's log.
 */
using System.Linq;
using System.Web.Mvc;
using Core.Authorization.Attributes;
using Core.Infrastructure;
using AutoMapper;
using Core.Services.Interfaces;
using Core.Services.Utilities;
using Core.ViewModels.Lesson.AddLesson;
using Core.ViewModels.Lesson.ConvertLesson;
using Core.ViewModels.Lesson.DisplayLesson;
using Core.ViewModels.Lesson.EditLesson;
using Core.ViewModels.Lesson.GetStudentLessons;
using Core.ViewModels.Test.Add;
using Data.Enums;
using Data.Models;
using Core.ViewModels.Lesson.ImportFromFiles;
using Core.ViewModels.Lesson.GetAllLessons;
using System.Collections.Generic;

namespace Core.Controllers
{
    /// <summary>
    /// Applies to every action that does not use OverrideAuthorization, so actions with no role
    /// attribute of their own (listing, adding, editing, importing) need SuperAdmin or Admin.
    /// </summary>
    [Core.Authorization.Attributes.Authorize(Roles = "SuperAdmin, Admin")]
    public class LessonController : Controller
    {

        /// <summary>
        /// Services and mapper arrive through the constructor and are never reassigned.
        /// </summary>
        private readonly ILessonService _lessonService;
        private readonly IModuleService _moduleService;
        private readonly ITestService _testService;
        private readonly IAdminService _adminService;
        private readonly IMapper _mapper;

        public LessonController(ILessonService lessonService, ITestService testService, IModuleService moduleService, IAdminService adminService, IMapper mapper)
        {
            _lessonService = lessonService;
            _moduleService = moduleService;
            _testService = testService;
            _adminService = adminService;
            _mapper = mapper;
        }

        #region Student views
        [HttpGet]
        [OverrideAuthorization]
        [System.Web.Mvc.Authorize(Roles = "Student")]
        public ActionResult GetStudentLessons(int moduleId)
        {

            // The service wraps its result in a response; on Error the message is kept in TempData
            // and the student goes back to the module list instead of seeing this view.
            var response = _lessonService.GetStudentLessonsViewModel(moduleId, User.Identity.Name);
            if (response.ResponseType == ResponseType.Error)
            {
                TempData["error"] = response.Message;
                return RedirectToAction("GetStudentModules","Module");
            }

            return View(response.ResponseContent);
        }

        #endregion
        #region Admin views
        /// <summary>
        /// A moduleId passed separately takes precedence over the bound viewModel.ModuleId, so a
        /// plain link carrying only moduleId selects the module.
        /// </summary>
        public ActionResult ListModuleLessons(LessonGetAllLessonsViewModel viewModel, AdminGetLessonsSortBy? sortBy, int? moduleId)
        {
            // A missing sortBy becomes the enum's default value; because ViewBag is dynamic, the
            // service calls that receive ViewBag.SortBy are bound at run time.
            ViewBag.SortBy = sortBy.GetValueOrDefault();
            viewModel.ModuleId = moduleId ?? viewModel.ModuleId;

            var lessons = _lessonService.GetAllModuleLessons(viewModel.ModuleId, viewModel, ViewBag.SortBy);
            var totalLessonsCount = _lessonService.GetAllLessonsCount(viewModel.ModuleId);

            // Ceiling division over the module's total count, e.g. 25 lessons with PageSize 10
            // gives (25 + 9) / 10 = 3 pages, and 0 lessons gives 0; PageSize must be positive, as
            // it is the divisor.
            viewModel.TotalPages = (totalLessonsCount + viewModel.PageSize - 1) / viewModel.PageSize;

            var viewModelRes = _mapper.Map<List<Core.ViewModels.Lesson.GetLesson.LessonGetLessonViewModel>>(lessons);
            viewModel.Lessons = viewModelRes;

            return View(viewModel);
        }

        [HttpGet]
        public JsonResult GetModuleLessons(int moduleId)
        {
            // Lessons come from the test service here and are returned as JSON; AllowGet is needed
            // because JsonResult refuses GET requests by default.
            var lessons = _testService.GetAllLessonsForModule(moduleId);
            var viewModelRes = _mapper.Map<List<TestModuleLessonsViewModel>>(lessons);

            return Json(viewModelRes, JsonRequestBehavior.AllowGet);
        }
        #endregion

        [HttpGet]
        [OverrideAuthorization]
        [System.Web.Mvc.Authorize(Roles = "Student, SuperAdmin")]
        public ActionResult DisplayLesson(int lessonId)
        {
            // The lesson is loaded before the role check, and the student branch reads
            // lesson.Module, so the lesson must come with its module.
            var lesson = _lessonService.GetLessonById(lessonId);
            if(User.IsInRole("Student"))
            {
                //check if is already finished
                int lastLessonRead = _lessonService.GetLastReadLessonIdByModuleIdAndUserId(User.Identity.Name, lesson.Module.Id);
                // A lesson counts as finished when its id is not above the last read id in its
                // module, e.g. last read 12: lesson 10 is finished and lesson 13 is not; this
                // depends on ids rising in reading order.
                if (lesson.Id <= lastLessonRead)
                {
                    ViewBag.AlreadyFinished = true;
                }
                else
                {
                    ViewBag.AlreadyFinished = false;
                }

                string userName = HttpContext.User.Identity.Name;
                // The browse log entry holds lesson id, lesson name and module name in that order.
                List<string> dataList = new List<string>() { lesson.Id.ToString(), lesson.Name, lesson.Module.Name };
                _adminService.GenerateLog(userName, AdminUserLogsMessageType.Browse, dataList);
            }
            else
            {
                // A SuperAdmin previewing a lesson always sees it as not finished.
                ViewBag.AlreadyFinished = false;
            }
            

            var viewModel = new LessonDisplayLessonViewModel
            {
                Id = lesson.Id,
                LessonName = lesson.Name,
                LessonDocument = lesson.LessonsDocument,
                TimeForLessonInMinutes = lesson.TimeForLessonInMinutes
            };

            return View(viewModel);
        }

        [HttpPost]
        [OverrideAuthorization]
        [System.Web.Mvc.Authorize(Roles = "Student, SuperAdmin")]
        public ActionResult AcceptLesson(int lessonId)
        {
            // SuperAdmin may post here from the preview but is sent to the lesson list without any
            // reading being recorded.
            if(User.IsInRole("SuperAdmin"))
            {
                return RedirectToAction("GetAllLessons","Lesson");
            }
            
            var result = _lessonService.StudentAcceptReadingLesson(User.Identity.Name, lessonId);

            // The lesson is fetched after the acceptance is stored, for the log entry and to find
            // the module for the redirect.
            Lesson lesson = _lessonService.GetLessonById(lessonId);

            List<string> dataList = new List<string>() { lesson.Id.ToString(), lesson.Name, lesson.Module.Name };
            _adminService.GenerateLog(HttpContext.User.Identity.Name, AdminUserLogsMessageType.Statement, dataList);

            return RedirectToAction("GetStudentLessons", "Lesson", new { moduleId = lesson.Module.Id });
        }

        /// <summary>
        /// Same paging as ListModuleLessons, but over all lessons and counting all lessons.
        /// </summary>
        public ActionResult GetAllLessons (LessonGetAllLessonsViewModel viewModel, AdminGetLessonsSortBy? sortBy)
        {
            ViewBag.SortBy = sortBy.GetValueOrDefault();

            var lessons = _lessonService.GetAllLessons(viewModel, ViewBag.SortBy);
            var totalLessonsCount = _lessonService.GetAllLessonsCount();

            viewModel.TotalPages = (totalLessonsCount + viewModel.PageSize - 1) / viewModel.PageSize;

            var viewModelRes = _mapper.Map<List<Core.ViewModels.Lesson.GetLesson.LessonGetLessonViewModel>>(lessons);
            viewModel.Lessons = viewModelRes;

            return View(viewModel);
        }

        [HttpGet]
        public ActionResult AddLesson()
        {
            List<string> groups = _lessonService.GetAllGroupNames();

            // Modules starts as an empty list, so the projection yields no items; the dropdown is
            // filled in the browser from GetGroupModules once a group is chosen.
            var addLessonViewModel = new LessonAddLessonViewModel
            {
                Groups = groups,
                Modules = new List<Core.ViewModels.Lesson.AddLesson.LessonGroupModulesViewModel>().Select(x => new SelectListItem { Text = x.Name, Value = x.Id.ToString()}).ToList()
            };

            return View(addLessonViewModel);
        }

        /// <summary>
        /// Only the first selected group is used, and ModuleId is parsed with int.Parse, so a
        /// missing or non-numeric value throws instead of reaching the service.
        /// </summary>
        [HttpPost]
        public ActionResult AddLesson(LessonAddLessonViewModel model)
        {
            //On modules column we don't get values because they are not loaded in system and are loaded dynamically by ajax function when we choose module
            var addedLesson = _lessonService.AddLesson(model.Name, model.Groups.ElementAt(0), model.TimeForLessonInMinutes, int.Parse(model.ModuleId));

            if (addedLesson.ResponseType == ResponseType.Error)
                TempData["error"] = addedLesson.Message;
            else
                TempData["success"] = addedLesson.Message;

            // The form is shown again empty whatever the outcome, with the message from TempData.
            return RedirectToAction("AddLesson");
        }

        /// <summary>
        /// Without AllowGet this JSON result serves only non-GET requests, such as the form's ajax
        /// call.
        /// </summary>
        public JsonResult GetGroupModules(string groupName)
        {
            List<Module> modules = _lessonService.GetAllModulesForGroup(groupName);
            List<LessonGroupModulesViewModel> viewModel = _mapper.Map<List<LessonGroupModulesViewModel>>(modules);

            return Json(viewModel);
        }

        /// <summary>
        /// Needs an anti-forgery token; whether or not the delete worked, the user lands on the
        /// module list.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteLesson(int lessonId)
        {
            bool deleted = _lessonService.DeleteLesson(lessonId);

            if (deleted)
                TempData["success"] = "Lekcja została usunięty";
            else
                TempData["error"] = "Wystąpił błąd podczas usuwania lekcji, spróbuj ponownie";

            return RedirectToAction("GetAllModules", "Module");
        }

        [HttpGet]
        public ActionResult EditLesson(int lessonId)
        {
            var modelDb = _lessonService.GetLessonById(lessonId);
            var model = _mapper.Map<LessonEditLessonViewModel>(modelDb);

            return View(model);
        }

        [HttpPost]
        [ValidateInput(false)]
        public ActionResult EditLesson(LessonEditLessonViewModel model)
        {
            var serviceResponse = _lessonService.EditLesson(model);
            if (serviceResponse.ResponseType == ResponseType.Error)
            {
                TempData["error"] = serviceResponse.Message;
            }
            else
            {
                TempData["success"] = serviceResponse.Message;
            }
            

            return RedirectToAction("GetAllLessons");
        }

        [HttpGet]
        public ActionResult ConvertLesson(int lessonId)
        {
            var modelDb = _lessonService.GetLessonById(lessonId);
            // A missing lesson sends the user back to the list with an error instead of mapping
            // null.
            if(modelDb == null)
            {
                TempData["error"] = "Nie znaleziono lekcji";
                return RedirectToAction("GetAllLessons");
            }

            var model = _mapper.Map<LessonConvertLessonViewModel>(modelDb);

            return View(model);
        }

        [HttpPost]
        public ActionResult ConvertLesson(LessonConvertLessonViewModel model)
        {
            if (!ModelState.IsValid)
                return View(model);

            // The document is converted to HTML first; the converted text then replaces
            // LessonsDocument in an edit model and is saved through EditLesson, the same path as a
            // manual edit.
            var serviceResponse = _lessonService.ConvertToHtml(model.LessonsDocument);
            if (serviceResponse.ResponseType == ResponseType.Error)
            {
                TempData["error"] = serviceResponse.Message;
                return RedirectToAction("GetAllLessons");
            }

            var editModel = _mapper.Map<LessonEditLessonViewModel>(model);
            editModel.LessonsDocument = serviceResponse.ResponseContent;

            var result = _lessonService.EditLesson(editModel);
            if (result.ResponseType == ResponseType.Error)
                TempData["error"] = result.Message;
            else
                TempData["success"] = result.Message;
            // Redirect takes a URL, so "GetAllLessons" is resolved relative to the current address
            // rather than as an action route.
            return Redirect("GetAllLessons");
        }

        [HttpGet]
        public ActionResult ImportFromFiles(int moduleId)
        {
            // The import page is built around a module, so an unknown module id redirects with an
            // error.
            var modelDb = _moduleService.GetModuleById(moduleId);
            if (modelDb == null)
            {
                TempData["error"] = "Nie znaleziono lekcji";
                return RedirectToAction("GetAllLessons");
            }

            var model = new LessonImportFromFilesViewModel()
            {
                Module = _mapper.Map<LessonImportFromFilesModuleViewModel>(modelDb)
            };

            return View(model);
        }

        [HttpPost]
        public ActionResult ImportFromFiles(LessonImportFromFilesViewModel model)
        {
            if (!ModelState.IsValid)
                return View(model);

            // A whole-request failure re-renders the form with the message in TempData.
            var response = _lessonService.ImportFromFiles(model);
            if (response.ResponseType == ResponseType.Error)
            {
                TempData["error"] = response.Message;
                return View(model);
            }

            // Per-file outcomes travel through ModelState under the keys "error" and "success" so
            // the view can list them; successes are added with AddModelError as well.
            foreach(var error in response.ResponseContent.Errors)
            {
                ModelState.AddModelError("error", error);
            }

            foreach (var success in response.ResponseContent.Successes)
            {
                ModelState.AddModelError("success", success);
            }
            return View(model);
        }

        #region Change lesson time availability
        /// <summary>
        /// Narrower than the class rule: only SuperAdmin may view or change this setting.
        /// </summary>
        [Core.Authorization.Attributes.Authorize(Roles = "SuperAdmin")]
        [HttpGet]
        public virtual ActionResult ChangeLessonTimeAvailability()
        {
            return View();
        }

        [Core.Authorization.Attributes.Authorize(Roles = "SuperAdmin")]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public virtual ActionResult ChangeLessonTimeAvailability(bool availability)
        {
            // Sets the shared flag on Constants that turns lesson timing on or off; no other
            // storage is written by this action.
            Constants.LessonTimeAvailability = availability;
            if (availability)
                TempData["success"] = "Włączono czas w lekcjach";
            else
                TempData["success"] = "Wyłączono czas w lekcjach";

            return RedirectToAction("Index", "Home");
        }
        #endregion
    }
}
