/*
 * Entity Framework context with one set per table. Its connection comes from the connection string
 * named LanrevanContext in the application config, and each set maps to the table of the same name
 * in the initial migration.
 */
using System.Data.Entity;

namespace Data.Models
{
    public class LanrevanContext : DbContext
    {
        public LanrevanContext() : base("name=LanrevanContext")
        {
        }

        public DbSet<User> Users { get; set; }
        public DbSet<Group> Groups { get; set; }
        public DbSet<Module> Modules { get; set; }
        public DbSet<GroupModule> GroupModules { get; set; }
        public DbSet<UserModule> UserModules { get; set; }
        public DbSet<Lesson> Lessons { get; set; }
        public DbSet<Test> Tests { get; set; }
        public DbSet<Question> Questions { get; set; }
        public DbSet<SolvedTest> SolvedTests { get; set; }
        public DbSet<SolvedQuestion> SolvedQuestions { get; set; }
        public DbSet<UserLog> UserLogs { get; set; }
    }
}
