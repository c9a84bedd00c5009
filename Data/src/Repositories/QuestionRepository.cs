/*
 * Lists the questions that belong to one test, matched through each question's Test navigation,
 * using the shared context.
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
    public class QuestionRepository : GenericRepository<Question>, IQuestionRepository
    {
        public QuestionRepository (DbContext context) : base(context)
        {

        }

        public IList<Question> GetAllByTestId(int testId)
        {
            // An unknown test Id gives an empty list, not null.
            var result = Context.Set<Question>().Where(q => q.Test.Id == testId).ToList();
            return result;
        }
    }
}
