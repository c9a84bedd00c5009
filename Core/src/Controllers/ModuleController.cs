/*
 * Lets admins list, page, add, edit and delete modules, and lets students see the modules of their
 * own group, using the module, group and lesson services for data and the mapper to turn Module
 * entities into view models. Each change puts a success or error message into TempData and then
 * redirects, so the next page shows the message once.
 */
using Core.Services.Interfaces;
using Core.Services.Utilities;
using Data.Enums;
using System.Collections.Generic;
using Data.Models;
using System.Linq;
using System.Web.Mvc;
using AutoMapper;
using Core.ViewModels.Lesson.AddLesson;
using Core.ViewModels.Module.AddModule;
using Core.ViewModels.Module.EditModule;
using Core.ViewModels.Module.GetAllModules;
using Core.ViewModels.Module.GetModule;
using Core.ViewModels.Module.GetStudentModules;

namespace Core.Controllers
{
    /// <summary>
    /// Every action needs the SuperAdmin or Admin role unless it overrides this.
    /// </summary>
    [Authorize(Roles = "SuperAdmin, Admin")]
    public class ModuleController : Controller
    {
        private readonly IModuleService _moduleService;
        private readonly IGroupService _groupService;
        private readonly ILessonService _lessonService;
        private readonly IMapper _mapper;

        public ModuleController(IModuleService moduleService, ILessonService lessonService, IGroupService groupService, IMapper mapper)
        {
            _moduleService = moduleService;
            _groupService = groupService;
            _lessonService = lessonService;
            _mapper = mapper;
        }

        /// <summary>
        /// OverrideAuthorization drops the class-level admin roles here, so only the Student role
        /// applies.
        /// </summary>
        [Authorize(Roles = "Student")]
        [OverrideAuthorization]
        [HttpGet]
        public ActionResult GetStudentModules()
        {
            // Both lookups use the signed-in login, and a student without a group gets a null
            // GroupName instead of an error.
            var group = _groupService.GetStudentGroup(User.Identity.Name);
            var modules = _moduleService.GetStudentModules(User.Identity.Name);

            var viewModel = new ModuleGetStudentModulesViewModel
            {
                GroupName = group?.Name,
                Modules = _mapper.Map<List<ModuleGetModuleViewModel>>(modules)
            };

            return View(viewModel);
        }

        [HttpGet]
        public ActionResult GetAllGroupModules(int groupId)
        {
            List<Module> modules = _moduleService.GetAllGroupModules(groupId);
            var viewModel = _mapper.Map<List<ModuleGetModuleViewModel>>(modules);

            return View(viewModel);
        }

        [HttpGet]
        public JsonResult GetGroupModules(string groupName)
        {
            List<Module> modules = _lessonService.GetAllModulesForGroup(groupName);
            var viewModel = _mapper.Map<List<LessonGroupModulesViewModel>>(modules);

            // AllowGet is needed because MVC otherwise refuses to return JSON to a GET request.
            return Json(viewModel, JsonRequestBehavior.AllowGet);
        }

        public ActionResult GetAllModules(ModuleGetAllModulesViewModel viewModel, AdminGetModulesSortBy? sortBy)
        {
            // A missing sortBy falls back to the enum's default value, which is also stored for
            // the view.
            ViewBag.SortBy = sortBy.GetValueOrDefault();
            var modules = _moduleService.GetAllModules(viewModel, ViewBag.SortBy);

            var count = _moduleService.GetAllModulesCount();

            // Ceiling division gives the page count: 25 modules with PageSize 10 make (25 + 9) /
            // 10 = 3 pages; PageSize must be above zero.
            viewModel.TotalPages = (count + viewModel.PageSize - 1) / viewModel.PageSize;
            var modulesList = _mapper.Map<List<ModuleGetModuleViewModel>>(modules);

            viewModel.Modules = modulesList;

            return View(viewModel);
        }

        [HttpGet]
        public ActionResult AddModule()
        {
            var groups = _moduleService.GetAllGroupNames();

            var viewModel = new ModuleAddModuleViewModel()
            {
                Groups = groups
            };

            return View(viewModel);
        }

        [HttpPost]
        public ActionResult AddModule(ModuleAddModuleViewModel model)
        {
            // Only the first selected group goes to the service, so Groups must hold at least one
            // entry.
            var result = _moduleService.AddModule(model.Name, model.Groups.ElementAt(0), model.Description);

            if(result == false)
            {
                TempData["error"] = "Błąd podczas dodawania modułu";
                return RedirectToAction("AddModule");
            }

            TempData["success"] = "Dodano nowy moduł " + model.Name;
            return RedirectToAction("GetAllModules");
        }

        [HttpGet]
        public ActionResult EditModule(int moduleId)
        {
            var module = _moduleService.GetModuleById(moduleId);

            var viewModel = _mapper.Map<ModuleEditModuleViewModel>(module);
            // Whatever the mapping put in Groups is replaced with the module's groups from the
            // service.
            viewModel.Groups = _moduleService.GetGroupsForModule(moduleId);

            return View(viewModel);
        }

        [HttpPost]
        public ActionResult EditModule(ModuleEditModuleViewModel model)
        {
            var result = _moduleService.UpdateModule(model);
            // The service's response type chooses the notice, its message is shown either way, and
            // the user returns to the same module's edit page.
            if (result.ResponseType == ResponseType.Ok)
            {
                TempData["success"] = result.Message;
            }
            else
            {
                TempData["error"] = result.Message;
            }

            return RedirectToAction("EditModule", "Module", new {moduleId = model.Id});
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteModule(int moduleId)
        {
            // The service reports only success or failure, so the notice texts are fixed here.
            var result = _moduleService.DeleteModule(moduleId);

            if (result)
                TempData["success"] = "Moduł został usunięty";
            else
                TempData["error"] = "Wystąpił błąd podczas usuwania modułu, spróbuj ponownie";

            return RedirectToAction("GetAllModules");
        }
    }
}
