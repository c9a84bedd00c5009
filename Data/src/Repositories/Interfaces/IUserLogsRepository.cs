/*
 * Extends the UserLog repository with Guid-keyed lookup, an ordered listing, and filters by date
 * range and keyword. The listing methods return IQueryable, so callers can add further filtering
 * or paging before the query runs.
 */
using System;
using System.Linq;
using Data.Models;
using Data.Repositories.GenericRepository;
using Data.Enums;

namespace Data.Repositories.Interfaces
{
    public interface IUserLogsRepository : IRepository<UserLog>
    {
        /// <summary>
        /// Log ids are Guids, so the inherited Get(int) cannot look them up; this method covers
        /// that case.
        /// </summary>
        UserLog GetById(Guid id);
        IQueryable<UserLog> GetAllInOrder();
        IQueryable<UserLog> GetAllUsersLogsFromRange(DateTime fromDate, DateTime toDate);
        IQueryable<UserLog> GetAllUsersLogsContainingKeyWords(string word);
    }
}
