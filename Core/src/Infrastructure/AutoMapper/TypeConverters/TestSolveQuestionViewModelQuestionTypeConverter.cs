/*
 * Writes edited questions back onto an existing list of Question entities, matching them by
 * position. Entries present in both lists get their content and four answer values overwritten,
 * extra destination entries are dropped, and extra source entries are added as new questions. The
 * returned list is the one to use, because trimming replaces the destination with a new list.
 */
using AutoMapper;
using Core.ViewModels.Test.Solve;
using Data.Models;
using System.Collections.Generic;
using System.Linq;

namespace Core.Infrastructure.AutoMapper.TypeConverters
{
    public class TestSolveQuestionViewModelQuestionTypeConverter : ITypeConverter<IList<TestSolveQuestionViewModel>, IList<Question>>
    {
        public IList<Question> Convert(IList<TestSolveQuestionViewModel> source, IList<Question> destination, ResolutionContext context)
        {
            // Take plus ToList builds a new list, so the caller's list keeps its length; its
            // elements are the same Question objects, so the edits below still reach them.
            if (destination.Count > source.Count)
            {
                destination = destination.Take(source.Count).ToList();
            }

            for (int i = 0; i < source.Count; i++)
            {
                if (i < destination.Count)
                {
                    destination[i].QuestionContent = source[i].QuestionContent;
                    // Each source question needs at least four answers, read by index 0 to 3.
                    destination[i].Answer1 = source[i].Answer[0].Value;
                    destination[i].Answer2 = source[i].Answer[1].Value;
                    destination[i].Answer3 = source[i].Answer[2].Value;
                    destination[i].Answer4 = source[i].Answer[3].Value;

                    // Flags the source answer matching the stored CorrectAnswer (1 to 4), which
                    // changes the source view model, not the entity.
                    switch (destination[i].CorrectAnswer)
                    {
                        case 1:
                            source[i].Answer[0].IsCorrect = true;
                            break;
                        case 2:
                            source[i].Answer[1].IsCorrect = true;
                            break;
                        case 3:
                            source[i].Answer[2].IsCorrect = true;
                            break;
                        case 4:
                            source[i].Answer[3].IsCorrect = true;
                            break;
                    }

                }
                else
                {
                    // CorrectAnswer is not set for appended questions.
                    destination.Add(new Question
                    {
                        QuestionContent = source[i].QuestionContent,
                        Answer1 = source[i].Answer[0].Value,
                        Answer2 = source[i].Answer[1].Value,
                        Answer3 = source[i].Answer[2].Value,
                        Answer4 = source[i].Answer[3].Value
                    });
                }
            }

            return destination;
        }
    }
}
