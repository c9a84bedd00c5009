/*
 * Groups all repositories around one DbContext so their changes are saved or discarded together.
 * Each repository is created on first access of its property and then reused, and every one
 * receives the same context. An entity read or changed through one repository is therefore tracked
 * for all of them. Commit and CommitAsync write every pending change at once, RejectChanges rolls
 * tracked changes back in memory, and Dispose ends the context for all repositories.
 */
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using Data.Repositories;
using Data.Repositories.Interfaces;

namespace Data.UnitOfWork
{
    public class UnitOfWork : IUnitOfWork
    {
        /// <summary>
        /// Shared by every repository this class creates, and disposed in Dispose.
        /// </summary>
        private readonly DbContext _dbContext;

        public UnitOfWork(DbContext dbContext)
        {
            _dbContext = dbContext;
        }

        private IUserRepository _userRepository;
        private IModuleRepository _moduleRepository;
        private IGroupRepository _groupRepository;
        private ILessonRepository _lessonRepository;
        private IQuestionRepository _questionRepository;
        private ISolvedQuestionRepository _solvedQuestionRepository;
        private ISolvedTestRepository _solvedTestRepository;
        private ITestRepository _testRepository;
        private IUserModuleRepository _userModuleRepository;
        private IGroupModuleRepository _groupModuleRepository;
        private IUserLogsRepository _userLogsRepository;

        public IUserRepository UserRepository
        {
            // The null-coalescing assignment builds the repository once and caches it in the
            // field; the other properties repeat this pattern.
            get { return _userRepository ?? (_userRepository = new UserRepository(_dbContext)); }
        }

        public IModuleRepository ModuleRepository
        {
            get { return _moduleRepository ?? (_moduleRepository = new ModuleRepository(_dbContext)); }
        }

        public IGroupRepository GroupRepository
        {
            get { return _groupRepository ?? (_groupRepository = new GroupRepository(_dbContext)); }
        }

        public ILessonRepository LessonRepository
        {
            get { return _lessonRepository ?? (_lessonRepository = new LessonRepository(_dbContext)); }
        }

        public IQuestionRepository QuestionRepository
        {
            get { return _questionRepository ?? (_questionRepository = new QuestionRepository(_dbContext)); }
        }

        public ISolvedQuestionRepository SolvedQuestionRepository
        {
            get { return _solvedQuestionRepository ?? (_solvedQuestionRepository = new SolvedQuestionRepository(_dbContext)); }
        }

        public ISolvedTestRepository SolvedTestRepository
        {
            get { return _solvedTestRepository ?? (_solvedTestRepository = new SolvedTestRepository(_dbContext)); }
        }

        public ITestRepository TestRepository
        {
            get { return _testRepository ?? (_testRepository = new TestRepository(_dbContext)); }
        }

        public IUserModuleRepository UserModuleRepository
        {
            get { return _userModuleRepository ?? (_userModuleRepository = new UserModuleRepository(_dbContext)); }
        }

        public IGroupModuleRepository GroupModuleRepository
        {
            get { return _groupModuleRepository ?? (_groupModuleRepository = new GroupModuleRepository(_dbContext)); }
        }

        public IUserLogsRepository UserLogsRepository
        {
            get { return _userLogsRepository ?? (_userLogsRepository = new UserLogsRepository(_dbContext)); }
        }

        public void Commit()
        {
            // Writes all changes pending in the shared context in one SaveChanges call.
            _dbContext.SaveChanges();
        }

        public async Task CommitAsync()
        {
            await _dbContext.SaveChangesAsync();
        }

        public void Dispose()
        {
            // After this the cached repositories hold a disposed context and cannot query.
            _dbContext.Dispose();
        }

        public void RejectChanges()
        {
            foreach (var x in _dbContext.ChangeTracker.Entries().Where(e => e.State != EntityState.Unchanged))
            {
                // New entities are detached so they are never inserted, and modified or deleted
                // ones are reloaded, which overwrites their values from the database and marks
                // them Unchanged. For example, after a group's Name is edited and a lesson is
                // added, the group gets its stored Name back and the lesson is no longer tracked.
                switch (x.State)
                {
                    case EntityState.Added:
                        x.State = EntityState.Detached;
                        break;
                    case EntityState.Modified:
                    case EntityState.Deleted:
                        x.Reload();
                        break;
                }
            }
        }
    }
}
