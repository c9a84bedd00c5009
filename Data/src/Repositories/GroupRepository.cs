/*
 * Reads groups through the shared context: by name with members, in sorted pages with a total
 * count, and by member. Update copies values onto the tracked row.
 */
using System.Linq;
using Data.Models;
using System.Data.Entity;
using Data.Repositories.Interfaces;
using System.Collections.Generic;
using Data.Repositories.GenericRepository;

namespace Data.Repositories
{
    public class GroupRepository : GenericRepository<Group>, IGroupRepository
    {
        public GroupRepository(DbContext context) : base(context)
        {

        }

        public Group GetByName(string name)
        {
            // Include loads the group's Users in the same query. The result is null if no group
            // has the name, and an exception is thrown if several do.
            var result = Context.Set<Group>().Where(g => g.Name == name).Include(g => g.Users).SingleOrDefault();
            return result;
        }

        public IEnumerable<Group> GetAll(string orderBy, int page, int pageSize = 15)
        {
            var result = Context.Set<Group>().AsQueryable();

            // Only the two exact labels are recognised. Any other value, null included, sorts
            // descending by name like the second label.
            switch (orderBy)
            {
                case "Nazwa [A-Z]":
                    result = result.OrderBy(t => t.Name);
                    break;
                case "Nazwa [Z-A]":
                    result = result.OrderByDescending(t => t.Name);
                    break;
                default:
                    result = result.OrderByDescending(t => t.Name);
                    break;
            }

            // Pages start at 1: page 3 with pageSize 15 skips 30 rows and returns up to the next
            // 15.
            return result.Skip((page - 1) * pageSize).Take(pageSize).ToList();
        }

        public int GetAllGroupsCount()
        {
            return Context.Set<Group>().Count();
        }

        public IList<User> GetMembers(int groupId)
        {
            var result = Context.Set<User>().Where(x => x.Group.Id == groupId).ToList();
            return result;
        }

        public IList<Group> GetByUserId(int userId)
        {
            var result = Context.Set<Group>().Where(g => g.Users.Any(u => u.Id == userId)).ToList();
            return result;
        }

        public void Update(Group group)
        {
            var dbEntry = Context.Set<Group>().Where(t => t.Id == group.Id).FirstOrDefault();
            // SetValues copies the passed group's scalar values onto the tracked row with the same
            // Id, and nothing reaches the database until a commit.
            Context.Entry(dbEntry).CurrentValues.SetValues(group);
        }

        public IList<string> GetAllGroupsNames()
        {
            return Context.Set<Group>().Select(g => g.Name).ToList();
        }
    }
}
