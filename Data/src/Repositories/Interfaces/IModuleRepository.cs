/*
 * Extends the Module repository with a lookup by name and a paged listing sorted by
 * AdminGetModulesSortBy, 15 rows per page by default.
 */
using System.Collections.Generic;
using Data.Models;
using Data.Repositories.GenericRepository;
using Data.Enums;

namespace Data.Repositories.Interfaces
{
    public interface IModuleRepository : IRepository<Module>
    {
        Module GetByName(string moduleName);
        IEnumerable<Module> GetAll(AdminGetModulesSortBy orderBy, int page, int pageSize = 15);
    }
}
