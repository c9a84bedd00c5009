/*
 * Declares group management: paged and full listing, creation, editing and deletion, moving
 * students into and out of groups, and reading a group's unsolved tests and progress.
 */
using Core.Services.Utilities;
using Core.ViewModels.Group.GetGroupProgress;
using Core.ViewModels.Group.List;
using Data.Models;
using System.Collections.Generic;

namespace Core.Services.Interfaces
{
    public interface IGroupService : IService
    {
        List<Group> GetAll();
        Group GetStudentGroup(string studentLogin);
        int GetAllGroupsCount();
        List<Group> GetAllGroups(GroupListGroupsWithPaginationViewModel model);
        List<User> GetStudentsWithoutGroupMembers(int groupId);
        Group GetById(int id);
        bool AddGroup(Group groupEntity);
        bool EditGroup(Group groupEntity);
        ServiceResponse RemoveUserFromGroup(int groupId, int studentId);
        /// <summary>
        /// Deletion is keyed by group name, while the other members identify a group by its integer
        /// id.
        /// </summary>
        bool DeleteGroup(string groupName);
        Test GetTestById(int testId);
        void AddUserToGroup(int studentId, int groupId);
        IList<SolvedTest> GetUnsolvedTests(int groupId);
        ServiceResponse<GroupGetGroupProgressViewModel> GetGroupProgress(int groupId);
    }
}
