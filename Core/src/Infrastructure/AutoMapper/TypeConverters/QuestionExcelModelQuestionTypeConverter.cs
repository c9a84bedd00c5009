/*
 * Builds a Question from one Excel row, copying the content and the first four answer values and
 * setting CorrectAnswer to the 1-based position of the first answer flagged correct.
 */
using AutoMapper;
using Core.Services.Utilities.Excel;
using Data.Models;
using System.Linq;

namespace Core.Infrastructure.AutoMapper.TypeConverters
{
    public class QuestionExcelModelQuestionTypeConverter : ITypeConverter<QuestionExcelModel, Question>
    {
        public Question Convert(QuestionExcelModel source, Question destination, ResolutionContext context)
        {
            // ElementAt throws when the row has fewer than four answers.
            var question = new Question
            {
                QuestionContent = source.QuestionContent,
                Answer1 = source.Answers.ElementAt(0).Value,
                Answer2 = source.Answers.ElementAt(1).Value,
                Answer3 = source.Answers.ElementAt(2).Value,
                Answer4 = source.Answers.ElementAt(3).Value
            };

            foreach (var answer in source.Answers)
            {
                if (answer.IsCorrect)
                {
                    // Second answer flagged: IndexOf gives 1, so CorrectAnswer is 2; with none
                    // flagged it stays unset.
                    question.CorrectAnswer = source.Answers.IndexOf(answer) + 1;
                    break;
                }
            }

            return question;
        }
    }
}
