/*
 * Holds only the shared unit of work and exposes no operations of its own.
 */
using Core.Services.Interfaces;
using Data.Models;
using Data.UnitOfWork;

namespace Core.Services
{
    public class QuestionService : Service, IQuestionService
    {
        private readonly IUnitOfWork _unitOfWork;

        public QuestionService(IUnitOfWork unitOfWork)
        {
            _unitOfWork = unitOfWork;
        }
    }
}
