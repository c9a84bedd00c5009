/*
 * Adds to the generic user operations lookups by login, email, group and solved test, role
 * queries, listings of students and admins that are not archived, a detailed single load, and an
 * explicit Update.
 */
using System.Collections.Generic;
using Data.Models;
using Data.Repositories.GenericRepository;

namespace Data.Repositories.Interfaces
{
    /// <summary>
    /// User repository interface
    /// </summary>
    public interface IUserRepository : IRepository<User>
    {
        User GetByLogin(string login);
        /// <summary>
        /// Reports only whether a super admin exists, without loading that user.
        /// </summary>
        bool SuperAdminExists();
        IList<User> GetStudentsNotArchived();
        IList<User> GetAdminsNotArchived();
        /// <summary>
        /// Returns the role as a string, matching the string that GetUsersByRole accepts.
        /// </summary>
        string GetUserRole(int userId);
        IList<User> GetUsersByRole(string role);
        void Update(User user);
        User GetByGroupAndUserId(int groupId, int userId);
        IList<User> GetByGroupId(int groupId);
        User GetByEmail(string email);
        User GetBySolvedTestId(int solvedTestId);
        User GetWithDetails(int studentId);
    }
}
