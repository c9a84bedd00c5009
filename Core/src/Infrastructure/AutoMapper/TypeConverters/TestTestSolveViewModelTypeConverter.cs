/*
 * Builds the view model for taking a test: each Question becomes a question view model whose four
 * answers come from Answer1 to Answer4, with the one at CorrectAnswer flagged as correct. The
 * result keeps the test's id, name and type and lists the questions in the order Test.Questions
 * enumerates them. TestSolveQuestionViewModelQuestionTypeConverter maps such question lists back
 * onto Question entities.
 */
using System.Collections.Generic;
using AutoMapper;
using Core.ViewModels.Test.Solve;
using Data.Models;

namespace Core.Infrastructure.AutoMapper.TypeConverters
{
    public class TestTestSolveViewModelTypeConverter : ITypeConverter<Test, TestSolveViewModel>
    {
        public TestSolveViewModel Convert(Test source, TestSolveViewModel destination, ResolutionContext context)
        {
            // Without a resolution context no view model is built and null is returned.
            if (context == null)
                return null;

            List<TestSolveQuestionViewModel> questions = new List<TestSolveQuestionViewModel>();

            // A test with no Questions collection yields an empty question list rather than an
            // exception.
            if (source.Questions != null)
            {
                foreach (Question question in source.Questions)
                {
                    List<TestSolveAnswerViewModel> answers = new List<TestSolveAnswerViewModel>();
                    // All four answers start as not correct, so at most one is flagged after the
                    // switch, and a CorrectAnswer outside 1 to 4 leaves all false. Example:
                    // CorrectAnswer 2 flags answers[1].
                    answers.AddRange(new List<TestSolveAnswerViewModel>
                    {
                        new TestSolveAnswerViewModel
                        {
                            IsCorrect = false,
                            Value = question.Answer1
                        },
                        new TestSolveAnswerViewModel
                        {
                            IsCorrect = false,
                            Value = question.Answer2
                        },
                        new TestSolveAnswerViewModel
                        {
                            IsCorrect = false,
                            Value = question.Answer3
                        },
                        new TestSolveAnswerViewModel
                        {
                            IsCorrect = false,
                            Value = question.Answer4
                        }
                    });

                    switch (question.CorrectAnswer)
                    {
                        case 1:
                            answers[0].IsCorrect = true;
                            break;

                        case 2:
                            answers[1].IsCorrect = true;
                            break;

                        case 3:
                            answers[2].IsCorrect = true;
                            break;

                        case 4:
                            answers[3].IsCorrect = true;
                            break;
                    }

                    // QuestionNumber holds the question's Id, not its position in the test, and
                    // each question view model points back to the source Test entity.
                    TestSolveQuestionViewModel model = new TestSolveQuestionViewModel
                    {
                        Id = question.Id,
                        QuestionNumber = question.Id,
                        QuestionContent = question.QuestionContent,
                        Answer = answers,
                        Test = source
                    };

                    questions.Add(model);
                }
            }

            TestSolveViewModel viewModel = new TestSolveViewModel
            {
                Id = source.Id,
                Name = source.Name,
                Question = questions,
                Type = source.Type
            };

            return viewModel;
        }
    }
}
