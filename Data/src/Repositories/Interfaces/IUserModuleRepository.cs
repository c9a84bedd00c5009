/*
 * Extends the UserModule repository with queries by user, by module and by the pair of both; these
 * take long ids, while the inherited Get takes an int.
 */
using Data.Models;
using Data.Repositories.GenericRepository;
using System.Collections.Generic;

namespace Data.Repositories.Interfaces
{
    public interface IUserModuleRepository : IRepository<UserModule>
    {
        IList<UserModule> GetByUserId(long userId);
        IList<UserModule> GetByModuleId(long moduleId);
        UserModule GetByUserIdModuleId(long userId, long moduleId);
    }
}
