/*
 * Manages groups and their student membership: lookup, paging, creating, renaming and deleting
 * groups, moving students in and out, and building a progress view. Group names act as unique
 * keys: GetByName checks them before adding or renaming, and a group is found by name to delete
 * it. Membership is the student's single Group reference, so putting a student in one group takes
 * them out of any other. Progress is mapped from the group entity with AutoMapper, and its users
 * are sorted by last name.
 */
using System.Collections.Generic;
using System.Linq;
using Core.Services.Interfaces;
using Core.ViewModels.Group.List;
using Core.Services.Utilities;
using Data.Models;
using Data.UnitOfWork;
using AutoMapper;
using Core.ViewModels.Group.GetGroupProgress;
using System;

namespace Core.Services
{
    public class GroupService : Service, IGroupService
    {
        private readonly IUnitOfWork _unitOfWork;
        private readonly IMapper _mapper;
        public GroupService(IUnitOfWork unitOfWork, IMapper mapper)
        {
            _unitOfWork = unitOfWork;
            _mapper = mapper;
        }

        public Group GetById(int id)
        {
            return _unitOfWork.GroupRepository.Get(id);
        }

        /// <summary>
        /// The cast requires GetAll to return a List&lt;Group&gt;; any other collection type throws
        /// InvalidCastException.
        /// </summary>
        public List<Group> GetAll()
        {
            return (List<Group>)_unitOfWork.GroupRepository.GetAll();
        }

        public List<Group> GetAllGroups(GroupListGroupsWithPaginationViewModel model)
        {
            return (List<Group>)_unitOfWork.GroupRepository.GetAll(model.OrderBy, model.Page, model.PageSize);
        }

        public List<User> GetStudentsWithoutGroupMembers(int groupId)
        {
            // && binds tighter than ||, so this keeps non-archived students who are either in a
            // different group or in none.
            return _unitOfWork.UserRepository.GetAll().Where(x => x.Group != null && x.Group.Id != groupId && !x.IsArchived && x.Role == "Student" || x.Group == null && !x.IsArchived &&  x.Role == "Student").ToList();
        }

        public Test GetTestById(int testId)
        {
            return _unitOfWork.TestRepository.Get(testId);
        }

        /// <summary>
        /// Reassigning Group moves the student out of any earlier group.
        /// </summary>
        public void AddUserToGroup(int studentId, int groupId)
        {
            User student = _unitOfWork.UserRepository.Get(studentId);
            Group group = _unitOfWork.GroupRepository.Get(groupId);
            student.Group = group;
            _unitOfWork.Commit();
        }

        /// <summary>
        /// Solved tests with no EndDate are the ones the group has not finished.
        /// </summary>
        public IList<SolvedTest> GetUnsolvedTests(int groupId)
        {
            return _unitOfWork.SolvedTestRepository.GetByGroupId(groupId).Where(x => x.EndDate == null).ToList();
        }

        public bool AddGroup(Group groupEntity)
        {
            var group = _unitOfWork.GroupRepository.GetByName(groupEntity.Name);
            if (group != null)
            {
                return false;
            }
            _unitOfWork.GroupRepository.Add(groupEntity);
            _unitOfWork.Commit();
            return true;
        }

        /// <summary>
        /// Any group already holding the new name blocks the change, including this group itself,
        /// so saving an unchanged name returns false.
        /// </summary>
        public bool EditGroup(Group groupEntity)
        {
            var groupCheck = _unitOfWork.GroupRepository.GetByName(groupEntity.Name);
            if (groupCheck != null)
            {
                return false;
            }

            Group group = _unitOfWork.GroupRepository.Get(groupEntity.Id);
            group.Name = groupEntity.Name;
            var updateError = UpdateDatabase(_unitOfWork);
            if (updateError == string.Empty)
                return true;
            else
                return false;
        }
        
        /// <summary>
        /// The student is looked up by group and id together, so a student outside this group is
        /// reported as not found. Both sides of the link are cleared before one Commit, and a
        /// failed commit becomes an error response instead of an exception.
        /// </summary>
        public ServiceResponse RemoveUserFromGroup(int groupId, int studentId)
        {
            ServiceResponse response;
            var student = _unitOfWork.UserRepository.GetByGroupAndUserId(groupId, studentId);
            var group = _unitOfWork.GroupRepository.Get(groupId);

            if(student == null)
                response = new ServiceResponse(ResponseType.Error, "Nie znaleziono studenta");
            else if(group == null)
                response = new ServiceResponse(ResponseType.Error, "Nie znaleziono grupy");
            else
            {
                
                group.Users = group.Users.Where(x => x.Id != studentId).ToList();
                student.Group = null;
                try
                {
                    _unitOfWork.Commit();
                    response = new ServiceResponse(ResponseType.Ok, "Usunięto studenta z grupy");
                }
                catch(Exception)
                {
                    response = new ServiceResponse(ResponseType.Error, "Błąd podczas zapisu do bazy");
                }    
            }
            
            return response;
        }

        public bool DeleteGroup(string groupName)
        {
            var group = _unitOfWork.GroupRepository.GetByName(groupName);
            if(group == null)
            {
                return false;
            }

            _unitOfWork.GroupRepository.Remove(group);
            _unitOfWork.Commit();
            return true;
        }

        public int GetAllGroupsCount()
        {
            return _unitOfWork.GroupRepository.GetAllGroupsCount();
        }

        /// <summary>
        /// A missing user or a user without a group gives null; otherwise the group is loaded again
        /// by its id.
        /// </summary>
        public Group GetStudentGroup(string studentLogin)
        {
            User student = _unitOfWork.UserRepository.GetByLogin(studentLogin);
            if (student?.Group == null) return null;
            Group group = _unitOfWork.GroupRepository.Get(student.Group.Id);
            return group;
        }

        public ServiceResponse<GroupGetGroupProgressViewModel> GetGroupProgress(int groupId)
        {
            var group = _unitOfWork.GroupRepository.Get(groupId);
            if(group == null)
            {
                return new ServiceResponse<GroupGetGroupProgressViewModel>(ResponseType.Error, "Nie znaleziono grupy");
            }

            var result = _mapper.Map<GroupGetGroupProgressViewModel>(group);
            // Sorting is applied after mapping, on the view model's user list.
            result.Users = result.Users.OrderBy(x => x.LastName).ToList();
            return new ServiceResponse<GroupGetGroupProgressViewModel>(ResponseType.Ok, result);


        }
    }
}
