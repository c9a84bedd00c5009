/*
 * Extends the Question repository with a query for all questions that belong to one test.
 */
using System.Collections.Generic;
using Data.Models;
using Data.Repositories.GenericRepository;

namespace Data.Repositories.Interfaces
{
    public interface IQuestionRepository : IRepository<Question>
    {
        IList<Question> GetAllByTestId(int testId);
    }
}
