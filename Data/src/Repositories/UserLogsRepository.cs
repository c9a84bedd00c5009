/*
 * Reads UserLog entries by id, date range or keyword, returning IQueryable results newest first so
 * callers can page or filter further before the query runs.
 */
using System;
using System.Data.Entity;
using System.Linq;

using Data.Models;
using Data.Repositories.GenericRepository;
using Data.Repositories.Interfaces;

namespace Data.Repositories
{
    public class UserLogsRepository : GenericRepository<UserLog>, IUserLogsRepository
    {
        public UserLogsRepository(DbContext context) : base(context) { }

        public UserLog GetById(Guid id)
        {
            return Context.Set<UserLog>()
                .Where(t => t.Id == id)
                .SingleOrDefault();
        }

        public IQueryable<UserLog> GetAllInOrder()
        {
            return Context.Set<UserLog>()
                .OrderByDescending(t => t.CreateDate);

        }

        public IQueryable<UserLog> GetAllUsersLogsFromRange(DateTime fromDate, DateTime toDate)
        {
            // Both ends are inclusive: a log created exactly at fromDate or toDate is returned.
            return Context.Set<UserLog>()
                .Where(s => DateTime.Compare(s.CreateDate, fromDate) >= 0 && DateTime.Compare(s.CreateDate, toDate) <= 0)
                .OrderByDescending(t => t.CreateDate);
        }

        public IQueryable<UserLog> GetAllUsersLogsContainingKeyWords(string word)
        {
            // Matches the word as a substring of the message, of the user id as text, or of the
            // creation date as text; IndexOf gives -1 when it is absent.
            return Context.Set<UserLog>()
                .Where(s => s.UserLogMessage.IndexOf(word) >= 0 || s.UserId.ToString().IndexOf(word) >= 0 || s.CreateDate.ToString().IndexOf(word) >= 0)
                .OrderByDescending(t => t.CreateDate);
        }
    }
}
