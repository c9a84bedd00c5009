/*
 * Looks up modules by name and lists them in name-sorted pages through the shared context.
 */
using System.Linq;
using Data.Repositories.Interfaces;
using Data.Models;
using System.Data.Entity;
using System.Collections.Generic;
using Data.Repositories.GenericRepository;
using Data.Enums;

namespace Data.Repositories
{
    public class ModuleRepository : GenericRepository<Module>, IModuleRepository
    {
        public ModuleRepository(DbContext context) : base(context)
        {

        }

        public Module GetByName(string moduleName)
        {
            // Returns null if no module has the name and throws if several share it.
            return Context.Set<Module>().Where(x => x.Name == moduleName).SingleOrDefault();
        }

        public IEnumerable<Module> GetAll(AdminGetModulesSortBy orderBy, int page, int pageSize = 15)
        {
            var result = Context.Set<Module>().AsQueryable();

            // Only SortByNameAsc sorts ascending, and every other value sorts descending by name.
            switch (orderBy)
            {
                case AdminGetModulesSortBy.SortByNameAsc:
                    result = result.OrderBy(t => t.Name);
                    break;
                case AdminGetModulesSortBy.SortByNameDesc:
                    result = result.OrderByDescending(t => t.Name);
                    break;
                default:
                    result = result.OrderByDescending(t => t.Name);
                    break;
            }

            // Page 1 skips nothing, and page 4 with pageSize 10 skips 30 and takes 10.
            return result.Skip((page - 1) * pageSize).Take(pageSize).ToList();
        }
    }
}
