/*
 * Form and display models for group pages, with each namespace serving one action: adding a group,
 * attaching users, details, renaming, per-user module progress and a paged list. They hold data
 * only; paging defaults are set here and the other values are filled by the caller.
 */
using System.Collections.Generic;

namespace Core.ViewModels.Group.AddGroup
{
    public class GroupAddGroupViewModel
    {
        public string Name { get; set; }
    }
}

namespace Core.ViewModels.Group.AddTest
{
    public class GroupAddTestsTestViewModel
    {
    }
}

namespace Core.ViewModels.Group.AddUsers
{
    public class GroupAddUsersViewModel
    {
        /// <summary>
        /// The group entity itself rather than copied fields, so the view reads it directly.
        /// </summary>
        public Data.Models.Group Group { get; set; }
        /// <summary>
        /// Candidate students; stays null for an Admin.
        /// </summary>
        public List<GroupAddUsersUserViewModel> Users { get; set; }
    }

    public class GroupAddUsersUserViewModel
    {
        public int Id { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        /// <summary>
        /// Tells whether this user is ticked in the form.
        /// </summary>
        public bool IsChecked { get; set; }
    }
}

namespace Core.ViewModels.Group.Details
{
    public class GroupDetailsGroupViewModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public List<GroupDetailsUserViewModel> Users { get; set; }
    }

    public class GroupDetailsUserViewModel
    {
        public int Id { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Login { get; set; }
    }
}

namespace Core.ViewModels.Group.Edit
{
    public class GroupEditGroupViewModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
}

namespace Core.ViewModels.Group.GetGroupProgress
{
    public class GroupGetGroupProgressViewModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// One entry per user in the group, each with its own list of modules.
        /// </summary>
        public List<GroupGetGroupProgressUserViewModel> Users { get; set; }
    }

    public class GroupGetGroupProgressUserViewModel
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public List<GroupGetGroupProgressModuleViewModel> Modules { get; set; }
    }

    public class GroupGetGroupProgressModuleViewModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int CurrentLessonIndex { get; set; }
        public int LastLessonIndex { get; set; }
    }
}

namespace Core.ViewModels.Group.List
{
    public class GroupListGroupsWithPaginationViewModel
    {
        /// <summary>
        /// One of the labels GroupRepository.GetAll sorts by.
        /// </summary>
        public string OrderBy { get; set; }
        /// <summary>
        /// Page 1 and 15 rows apply whenever the request omits them, because binding leaves unset
        /// properties at these values.
        /// </summary>
        public int Page { get; set; } = 1;
        public int PageSize { get; set; } = 15;
        /// <summary>
        /// Stays zero until the caller sets it.
        /// </summary>
        public int TotalPages { get; set; }
        /// <summary>
        /// Typed as IEnumerable, so it may be a deferred query that runs only when the view
        /// enumerates it.
        /// </summary>
        public IEnumerable<GroupListGroupViewModel> Groups { get; set; }
    }

    public class GroupListGroupViewModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
