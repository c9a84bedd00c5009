/*
 * Extends the Group repository with name lookup, paged listing, a group count, name and member
 * lists, the groups of one user, and an explicit Update.
 */
using System.Collections.Generic;
using Data.Models;
using Data.Repositories.GenericRepository;

namespace Data.Repositories.Interfaces
{
    public interface IGroupRepository : IRepository<Group>
    {
        Group GetByName(string name);
        /// <summary>
        /// Returns one page of groups ordered by a free-form string key, with 15 rows per page
        /// unless pageSize says otherwise.
        /// </summary>
        IEnumerable<Group> GetAll(string orderBy, int page, int pageSize = 15);
        int GetAllGroupsCount();
        IList<string> GetAllGroupsNames();
        IList<User> GetMembers(int groupId);
        IList<Group> GetByUserId(int userId);
        void Update(Group group);
    }
}
