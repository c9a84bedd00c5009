/*
 * Groups one repository per entity type behind a single disposable object with commit, async
 * commit and change-rejection operations. The repository methods declare no save of their own, so
 * changes are committed through this object.
 */
using Data.Repositories.Interfaces;
using System;
using System.Threading.Tasks;

namespace Data.UnitOfWork
{
    /// <summary>
    /// Unit of work interface
    /// </summary>
    public interface IUnitOfWork : IDisposable
    {
        IUserRepository UserRepository { get; }
        IModuleRepository ModuleRepository { get; }
        IGroupRepository GroupRepository { get; }
        ILessonRepository LessonRepository { get; }
        IQuestionRepository QuestionRepository { get; }
        ISolvedQuestionRepository SolvedQuestionRepository { get; }
        ISolvedTestRepository SolvedTestRepository { get; }
        ITestRepository TestRepository { get; }
        IGroupModuleRepository GroupModuleRepository { get; }
        IUserModuleRepository UserModuleRepository { get; }
        IUserLogsRepository UserLogsRepository { get; }
        void Commit();
        Task CommitAsync();
        void RejectChanges();
        /// <summary>
        /// Redeclared with new; one public Dispose in an implementing class satisfies both this
        /// member and IDisposable.Dispose.
        /// </summary>
        new void Dispose();
    }
}
