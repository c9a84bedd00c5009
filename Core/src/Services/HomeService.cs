/*
 * Looks up a user account by login through the unit of work's user repository.
 */
using Core.Services.Interfaces;
using Data.Models;
using Data.UnitOfWork;

namespace Core.Services
{
    public class HomeService : Service, IHomeService
    {
        private readonly IUnitOfWork _unitOfWork;

        public HomeService(IUnitOfWork unitOfWork)
        {
            _unitOfWork = unitOfWork;
        }

        public User GetUserByLogin(string login)
        {
            return _unitOfWork.UserRepository.GetByLogin(login);
        }
    }
}
