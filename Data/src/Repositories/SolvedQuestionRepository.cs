/*
 * Collects a user's answered questions for the test behind one solved-test entry.
 */
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using Data.Models;
using Data.Repositories.Interfaces;
using Data.Repositories.GenericRepository;

namespace Data.Repositories
{
    public class SolvedQuestionRepository : GenericRepository<SolvedQuestion>, ISolvedQuestionRepository
    {
        public SolvedQuestionRepository(DbContext context) : base(context)
        {

        }

        public IList<SolvedQuestion> GetBySolvedTestId(int solvedTestId)
        {
            SolvedTest solvedTest = Context.Set<SolvedTest>().Where(x => x.Id == solvedTestId).FirstOrDefault();
            // Filters the user's SolvedQuestions, reached through navigation properties, down to
            // the same test. An unknown solvedTestId returns null, not a list.
            var result = solvedTest?.User.SolvedQuestions.Where(x => x.Question.Test.Id == solvedTest.Test.Id).ToList();
            return result;
        }
    }
}
