/*
 * Looks up UserModule progress rows by user, by module, or by the pair, filtering through the User
 * and Module navigation properties.
 */
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using Data.Models;
using Data.Repositories.GenericRepository;
using Data.Repositories.Interfaces;

namespace Data.Repositories
{
    public class UserModuleRepository : GenericRepository<UserModule>, IUserModuleRepository
    {
        public UserModuleRepository(DbContext context) : base(context) { }

        public IList<UserModule> GetByUserId(long userId)
        {
            return Context.Set<UserModule>()
                .Where(x => x.User.Id == userId)
                .ToList();
        }

        /// <summary>
        /// Returns an empty list when no user has progress in the module.
        /// </summary>
        public IList<UserModule> GetByModuleId(long moduleId)
        {
            return Context.Set<UserModule>()
                .Where(x => x.Module.Id == moduleId)
                .ToList();
        }

        public UserModule GetByUserIdModuleId(long userId, long moduleId)
        {
            // SingleOrDefault returns null when the user has no row for the module, and throws if
            // the pair has more than one row.
            return Context.Set<UserModule>()
                .Where(x => x.User.Id == userId && x.Module.Id == moduleId)
                .SingleOrDefault();
        }
    }
}
