/*
 * Base contract that every service interface in these files extends.
 */
using Data.UnitOfWork;

namespace Core.Services.Interfaces
{
    public interface IService
    {
        string UpdateDatabase(IUnitOfWork unitOfWork);
    }
}
