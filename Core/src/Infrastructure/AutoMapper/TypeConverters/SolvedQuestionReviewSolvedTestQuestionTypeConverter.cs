/*
 * Turns one answered question into its review form: the four stored answers become a list in order
 * Answer1 to Answer4, the item at CorrectAnswer is flagged as correct and the item at GivenAnswer
 * as checked, both counted from 1. The review can then show the right choice next to the chosen
 * one.
 */
using AutoMapper;
using Core.ViewModels.Test.Review;
using Data.Models;
using System.Collections.Generic;

namespace Core.Infrastructure.AutoMapper.TypeConverters
{
    public class SolvedQuestionReviewSolvedTestQuestionTypeConverter : ITypeConverter<SolvedQuestion, TestReviewSolvedTestQuestionViewModel>
    {
        public TestReviewSolvedTestQuestionViewModel Convert(SolvedQuestion source, TestReviewSolvedTestQuestionViewModel destination, ResolutionContext context)
        {
            var answers = new List<TestReviewSolvedTestAnswerViewModel>();
            // The order matters: positions 0 to 3 in this list must line up with the values 1 to 4
            // used by both switches below.
            answers.AddRange(new List<TestReviewSolvedTestAnswerViewModel>
                {
                    new TestReviewSolvedTestAnswerViewModel
                    {
                        Value = source.Question.Answer1,
                    },
                    new TestReviewSolvedTestAnswerViewModel
                    {
                        Value = source.Question.Answer2
                    },
                    new TestReviewSolvedTestAnswerViewModel
                    {
                        Value = source.Question.Answer3
                    },
                    new TestReviewSolvedTestAnswerViewModel
                    {
                        Value = source.Question.Answer4
                    }
                }
            );

            // A value outside 1 to 4 flags nothing, so the review then shows no correct answer.
            switch (source.Question.CorrectAnswer)
            {
                case 1:
                    answers[0].IsCorrectAnswer = true;
                    break;

                case 2:
                    answers[1].IsCorrectAnswer = true;
                    break;

                case 3:
                    answers[2].IsCorrectAnswer = true;
                    break;

                case 4:
                    answers[3].IsCorrectAnswer = true;
                    break;
            }

            // Example: CorrectAnswer 3 and GivenAnswer 1 flag answers[2] as correct and answers[0]
            // as checked; when both values are equal, one item carries both flags. A GivenAnswer
            // outside 1 to 4 leaves every item unchecked.
            switch (source.GivenAnswer)
            {
                case 1:
                    answers[0].IsCheckedAnswer = true;
                    break;

                case 2:
                    answers[1].IsCheckedAnswer = true;
                    break;

                case 3:
                    answers[2].IsCheckedAnswer = true;
                    break;

                case 4:
                    answers[3].IsCheckedAnswer = true;
                    break;
            }

            var viewModel = new TestReviewSolvedTestQuestionViewModel
            {
                QuestionContent = source.Question.QuestionContent,
                Answers = answers
            };

            return viewModel;
        }
    }
}
