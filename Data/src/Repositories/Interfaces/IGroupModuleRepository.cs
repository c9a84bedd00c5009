/*
 * Extends the GroupModule repository with a list of rows for one group and a single row matched by
 * both module and group id.
 */
using Data.Models;
using Data.Repositories.GenericRepository;
using System.Collections.Generic;

namespace Data.Repositories.Interfaces
{
    public interface IGroupModuleRepository : IRepository<GroupModule>
    {
        IList<GroupModule> GetModulesByGroupId(int groupId);
        GroupModule GetByModuleIdAndGroupId(int moduleId, int groupId);
    }
}
