/*
 * Serves the admin pages: a SuperAdmin-only panel, a password reset that reports back to the
 * student details page, a view of user activity logs with keyword search, and export of logs from
 * a date range to a CSV file. Log rows come from the admin service. Each row's user name is then
 * filled in by a separate lookup through the student service.
 */
using AutoMapper;
using Core.Authorization.Attributes;
using AuthorizeAttribute = Core.Authorization.Attributes.AuthorizeAttribute;
using Core.Models.Admin;
using Core.Services.Interfaces;
using Core.Services.Utilities;
using Core.ViewModels.Admin;
using Data.Models;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace Core.Controllers
{

    public class AdminController : Controller
    {
        private readonly IAdminService _adminService;
        private readonly IMapper _mapper;
        private readonly IStudentService _studentService;

        public AdminController(IAdminService adminService, IStudentService studentService, IMapper mapper)
        {
            _adminService = adminService;
            _studentService = studentService;
            _mapper = mapper;
        }


        [Authorize(Roles = "SuperAdmin")]
        [HttpGet]
        public virtual ActionResult Panel()
        {
            return View();
        }

        [Authorize(Roles = "SuperAdmin, Admin")]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public virtual ActionResult ResetUserPassword(User user)
        {
            var result = _adminService.ResetUserPassword(user);
            // The service's bool goes into the route as a nullable flag, so Student/Details can
            // tell a reported outcome from a plain visit where the flag is absent.
            return RedirectToAction("Details", "Student", new { userId = user.Id, successfullyChangedPassword = (bool?)result });
        }

        [HttpGet]
        [Authorize(Roles = "SuperAdmin")]
        public ActionResult GetAllUsersLogs()
        {
            var viewModel = new AdminGetAllUsersLogsViewModel();

            // Only 500 entries are requested for the first view, and resolving their names can
            // take up to 500 separate user lookups.
            var usersLogs = _adminService.GetTopUsersLogs(500);
            var modelLogs = _mapper.Map<List<AdminGetUserLogViewModel>>(usersLogs);
            foreach (var infoLog in modelLogs)
            {
                var user = _studentService.GetUserById(infoLog.UserId);
                // The display name is the first name, a space, then the last name; "Anna" and
                // "Nowak" give "Anna Nowak". Rows of a deleted user get no name.
                infoLog.UserName = user?.FirstName + ' ' + user?.LastName;
            }
            viewModel.UserLogs = modelLogs;

            return View(viewModel);
        }

        [HttpPost]
        [Authorize(Roles = "SuperAdmin")]
        public ActionResult GetAllUsersLogs(AdminGetAllUsersLogsViewModel viewModel)
        {

            // A form posted without a search model gets the same 500 entries as the GET action;
            // otherwise the keyword search decides which rows come back.
            var usersLogs = viewModel.SearchModel == null ? _adminService.GetTopUsersLogs(500).ToList() : _adminService.GetUserLogsContainingKeyWord(viewModel.SearchModel).ToList();
            var modelLogs = _mapper.Map<List<AdminGetUserLogViewModel>>(usersLogs);
            foreach (var infoLog in modelLogs)
            {
                var user = _studentService.GetUserById(infoLog.UserId);
                infoLog.UserName = user?.FirstName + ' ' + user?.LastName;
            }
            viewModel.UserLogs = modelLogs;

            return View(viewModel);
        }

        [HttpGet]
        [Authorize(Roles = "SuperAdmin")]
        public ActionResult ExportLogsToFile()
        {
            return View();
        }

        [HttpPost]
        [Authorize(Roles = "SuperAdmin")]
        public ActionResult ExportLogsToFile(AdminExportToFile viewModel)
        {
            var fromDate = viewModel.FromDate;
            var toDate = viewModel.ToDate;
            var usersLogs = _adminService.GetAllUsersLogsFromRange(fromDate, toDate).ToList();
            // Names are set on the service's own log objects, without mapping to view models,
            // because these same objects are handed to the CSV export.
            foreach (var infoLog in usersLogs)
            {
                var user = _studentService.GetUserById(infoLog.UserId);
                infoLog.UserName = user?.FirstName + ' ' + user?.LastName;
            }
            // Both ends of the range appear in the name as day-month-year with dashes, so exports
            // of different ranges get different names.
            string fileName = "historia_od_" + fromDate.ToString("dd-MM-yyyy") + "_do_" + toDate.ToString("dd-MM-yyyy") + ".csv";
            _adminService.ExportToCSVFile(usersLogs, fileName);
            TempData["success"] = "Historia pobrana.";
            // This redirects to the GET form instead of rendering, so the success message travels
            // in TempData and refreshing the page does not export again.
            return RedirectToAction("ExportLogsToFile");
        }
    }

}
