/*
 * Manages student groups for SuperAdmin and Admin users: creating, renaming, paged listing, member
 * details, adding and removing students, deleting by name and showing progress. Actions map
 * between view models and Group entities with AutoMapper and call the group service. Outcomes are
 * reported through TempData or a result flag in the route, usually followed by a redirect. Only
 * SuperAdmin receives the paged group list and the candidate students to add.
 */
using AutoMapper;
using Core.Authorization.Attributes;
using AuthorizeAttribute = Core.Authorization.Attributes.AuthorizeAttribute;
using Core.Services.Interfaces;
using Core.Services.Utilities;
using Core.ViewModels.Group.AddGroup;
using Core.ViewModels.Group.AddUsers;
using Core.ViewModels.Group.Details;
using Core.ViewModels.Group.Edit;
using Core.ViewModels.Group.List;
using Data.Models;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace Core.Controllers
{
    [Authorize(Roles = "SuperAdmin, Admin")]
    public class GroupController : Controller
    {
        private readonly IGroupService _groupService;
        private readonly IMapper _mapper;
        public GroupController(IGroupService groupService, IMapper mapper)
        {
            _groupService = groupService;
            _mapper = mapper;
        }
        [HttpGet]
        public virtual ActionResult AddGroup()
        {
            return View();
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public virtual ActionResult AddGroup(GroupAddGroupViewModel newGroupViewModel)
        {
            var newGroup = _mapper.Map<Group>(newGroupViewModel);
            var result = _groupService.AddGroup(newGroup);
            // A false result from the service is reported as a name already taken, and the user is
            // sent back to the form.
            if (result)
            {
                TempData["success"] = "Dodano nową grupę " + newGroupViewModel.Name + ".";
                return RedirectToAction("List");
            }
            else
            {
                TempData["error"] = "Grupa o  nazwie " + newGroupViewModel.Name + " już istnieje. Spróbuj ponownie.";
                return RedirectToAction("AddGroup");
            }
        }

        [HttpGet]
        public virtual ActionResult Edit(int groupId, bool? result)
        {
            // A null result is a normal visit; false is set by the POST action below when the
            // rename fails.
            ViewBag.Result = result;
            var group = _groupService.GetById(groupId);
            var viewModel = _mapper.Map<Group, GroupEditGroupViewModel>(group);
            return View(viewModel);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public virtual ActionResult Edit(Group groupEntity)
        {
            var result = _groupService.EditGroup(groupEntity);
            if (result)
                TempData["success"] = "Nazwa grupy została pomyślnie edytowana";
            // On failure the same group id is passed back, so the edit form reloads that group
            // together with the error flag.
            return result ? RedirectToAction("List") : RedirectToAction("Edit", new { groupId = groupEntity.Id, result = false });
        }

        public virtual ActionResult List(GroupListGroupsWithPaginationViewModel model)
        {
            ViewBag.OrderBy = model.OrderBy;
            // Only SuperAdmin loads groups; other roles get the view without a model.
            if (User.IsInRole("SuperAdmin"))
            {
                var groups = _groupService.GetAllGroups(model);
                var totalGroups = _groupService.GetAllGroupsCount();
                model.Groups = _mapper.Map<IEnumerable<GroupListGroupViewModel>>(groups);
                // Ceiling division gives the page count. For example, 23 groups at 10 per page
                // give (23 + 9) / 10 = 3 pages. The division requires a positive PageSize.
                model.TotalPages = (totalGroups + model.PageSize - 1) / model.PageSize;

                return View(model);
            }
            return View();
        }

        [HttpGet]
        public virtual ActionResult Details(int groupId)
        {
            var group = _groupService.GetById(groupId);
            // Members whose Role is not exactly "Student" are dropped before mapping, so the
            // details view lists only students.
            group.Users = group.Users.Where(x => x.Role == "Student").ToList();
            var groupTests = _groupService.GetUnsolvedTests(groupId);
            var viewModel = _mapper.Map<Group, GroupDetailsGroupViewModel>(group);
            return View(viewModel);
        }

        [HttpGet]
        public virtual ActionResult AddUsers(int groupId)
        {
            var viewModel = new GroupAddUsersViewModel();
            viewModel.Group = _groupService.GetById(groupId);
            // Admin gets the group but a null Users list. Only SuperAdmin receives the users from
            // GetStudentsWithoutGroupMembers.
            if (User.IsInRole("SuperAdmin"))
                viewModel.Users = _mapper.Map<List<User>, List<GroupAddUsersUserViewModel>>(_groupService.GetStudentsWithoutGroupMembers(groupId));
            return View(viewModel);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public virtual ActionResult AddUsers(GroupAddUsersViewModel model)
        {
            var discussedGroup = model.Group;
            // Each checked row makes its own service call, using the group id posted back in the
            // form; unchecked rows are skipped.
            foreach(var user in model.Users)
            {
                if(user.IsChecked)
                {
                    _groupService.AddUserToGroup(user.Id, discussedGroup.Id);
                }
            }
            return RedirectToAction("List");
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public virtual ActionResult RemoveUser(int groupId, int studentId)
        {
            ServiceResponse result = _groupService.RemoveUserFromGroup(groupId, studentId);
            if (result.ResponseType == ResponseType.Error)
                TempData["error"] = result.Message;
            else
                TempData["success"] = result.Message;

            // Both outcomes return to the same group's details page, where the service's message
            // is shown.
            return RedirectToAction("Details", new { groupId });
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public virtual ActionResult DeleteGroup(string groupName)
        {
            var result = _groupService.DeleteGroup(groupName);

            if (!result)
            {
                TempData["error"] = "Wystąpił błąd podczas usuwania grupy";
                // On failure the List view is rendered directly instead of redirecting, so the
                // error appears beside an empty group list with no page count.
                var model = new GroupListGroupsWithPaginationViewModel { Groups = new List<GroupListGroupViewModel>() };
                return View("List", model);
            }

            TempData["success"] = "Grupa została pomyślnie usunięta";
            return RedirectToAction("List");
        }

        [HttpGet]
        public ActionResult GetAllStudentGroups()
        {
            return View();
        }

        [HttpGet]
        public ActionResult GetGroupProgress(int groupId)
        {
            var viewModel = _groupService.GetGroupProgress(groupId);
            // ResponseContent is used only when the service answers Ok; any other response shows
            // its message on the group list.
            if (viewModel.ResponseType == ResponseType.Ok)
                return View(viewModel.ResponseContent);

            TempData["error"] = viewModel.Message;
            return RedirectToAction("List");
        }
    }
}
