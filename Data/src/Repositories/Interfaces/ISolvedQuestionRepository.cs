/*
 * Extends the SolvedQuestion repository with a query for all answered questions recorded under one
 * solved test.
 */
using System.Collections.Generic;
using Data.Models;
using Data.Repositories.GenericRepository;

namespace Data.Repositories.Interfaces
{
    public interface ISolvedQuestionRepository : IRepository<SolvedQuestion>
    {
        IList<SolvedQuestion> GetBySolvedTestId(int solvedTestId);
    }
}
