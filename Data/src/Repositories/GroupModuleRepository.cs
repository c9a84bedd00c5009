/*
 * Queries the rows linking groups to modules through the context from the generic base repository.
 * It returns either the one link for a module and group pair or all links of a group.
 */
using Data.Models;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using Data.Repositories.Interfaces;
using Data.Repositories.GenericRepository;

namespace Data.Repositories
{
    public class GroupModuleRepository : GenericRepository<GroupModule>, IGroupModuleRepository
    {
        public GroupModuleRepository(DbContext context) : base(context)
        {

        }

        /// <summary>
        /// Returns null when no link exists, and SingleOrDefault throws if the pair occurs twice.
        /// </summary>
        public GroupModule GetByModuleIdAndGroupId(int moduleId, int groupId)
        {
            var result = Context.Set<GroupModule>().Where(g => g.GroupId == groupId && g.ModuleId == moduleId).SingleOrDefault();
            return result;
        }

        public IList<GroupModule> GetModulesByGroupId(int groupId)
        {
            var modules = Context.Set<GroupModule>().Where(g => g.GroupId == groupId).ToList();
            return modules;
        }
    }
}
