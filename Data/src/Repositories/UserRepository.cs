/*
 * Queries and updates User entities: lookup by login, email, group or solved test, filters on the
 * Role string, and loading a user's progress collections. Role names are kept as private constants
 * and compared exactly against User.Role. Update copies values onto the tracked entity instead of
 * attaching the one passed in.
 */
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;

using Data.Models;
using Data.Repositories.GenericRepository;
using Data.Repositories.Interfaces;

namespace Data.Repositories
{
    public class UserRepository : GenericRepository<User>, IUserRepository
    {
        private const string studentRole = "Student";
        private const string adminRole = "Admin";
        private const string superAdmin = "SuperAdmin";

        public UserRepository(DbContext context) : base(context) { }

        /// <summary>
        /// SingleOrDefault returns null for an unknown login and throws if two users share it.
        /// </summary>
        public User GetByLogin(string login)
        {
            return Context.Set<User>()
                .Where(t => t.Login == login)
                .SingleOrDefault();
        }

        public bool SuperAdminExists()
        {
            // Loads every super admin only to count them, and returns true when at least one
            // exists.
            var superAdmins = Context.Set<User>()
               .Where(t => t.Role == superAdmin).ToList();

            return superAdmins.Count > 0;
        }

        public IList<User> GetStudentsNotArchived()
        {
            return Context.Set<User>()
                .Where(t => t.Role == studentRole && t.IsArchived == false).ToList();
        }

        public IList<User> GetAdminsNotArchived()
        {
            return Context.Set<User>()
                .Where(t => t.Role == adminRole && t.IsArchived == false).ToList();
        }

        public string GetUserRole(int userId)
        {
            return Context.Set<User>()
                .Where(t => t.Id == userId).SingleOrDefault().Role;
        }

        public IList<User> GetUsersByRole(string role)
        {
            return Context.Set<User>()
                .Where(x => x.Role == role)
                .ToList();
        }

        public void Update(User user)
        {
            // Loads the stored row by Id, then SetValues copies each matching property value from
            // user onto it, so the context tracks the change and writes it on its next
            // SaveChanges.
            var currentUser = Context.Set<User>()
                .Where(t => t.Id == user.Id).FirstOrDefault();

            Context.Entry(currentUser)
                .CurrentValues
                .SetValues(user);
        }

        public User GetByGroupAndUserId(int groupId, int userId)
        {
            // Null when the user exists but belongs to a different group.
            return Context.Set<User>()
                .Where(t => t.Id == userId && t.Group.Id == groupId)
                .SingleOrDefault();
        }

        public IList<User> GetByGroupId(int groupId)
        {
            return Context.Set<User>()
                .Where(t => t.Group.Id == groupId)
                .ToList();
        }

        public User GetByEmail(string email)
        {
            // FirstOrDefault, unlike the SingleOrDefault in GetByLogin, returns the first match
            // instead of throwing when several users share an email.
            return Context.Set<User>()
                .Where(t => t.Email == email)
                .FirstOrDefault();
        }

        public User GetBySolvedTestId(int solvedTestId)
        {
            var solvedTest = Context.Set<SolvedTest>()
                            .FirstOrDefault(x => x.Id == solvedTestId);

            return solvedTest.User;
        }

        /// <summary>
        /// Loads solved questions, solved tests and module progress, each in its own query:
        /// included together they make one UNION query in which MySQL widens the tinyint
        /// SolvedTest.Result, which the MySQL reader then cannot read as a byte.
        /// </summary>
        public User GetWithDetails(int studentId)
        {
            var user = Context.Set<User>().FirstOrDefault(x => x.Id == studentId);
            // Each Load runs its own query and fills that collection on the tracked user; an
            // unknown id returns null with nothing loaded.
            if (user != null)
            {
                Context.Entry(user).Collection(x => x.SolvedQuestions).Load();
                Context.Entry(user).Collection(x => x.SolvedTests).Load();
                Context.Entry(user).Collection(x => x.UserModules).Load();
            }
            return user;
        }
    }
}
