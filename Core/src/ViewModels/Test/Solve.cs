/*
 * View models for taking a test: a test holds questions, and each question holds answers with an
 * IsChecked flag. TestService scores by the position of the checked answer within Answer, so the
 * answers' order must match the stored answer numbering. Question on TestSolveViewModel has no
 * initializer and may be null.
 */
using System;
using System.Collections.Generic;
using Data.Models;

namespace Core.ViewModels.Test.Solve
{
    public class TestSolveAnswerViewModel
    {
        public long Id { get; set; }
        public string Value { get; set; }
        public bool IsCorrect { get; set; }
        public bool IsChecked { get; set; }
    }

    public class TestSolveQuestionViewModel
    {
        public int Id { get; set; }
        public long QuestionNumber { get; set; }
        public string QuestionContent { get; set; }
        public IList<TestSolveAnswerViewModel> Answer { get; set; }
        public Data.Models.Test Test { get; set; }

        /// <summary>
        /// Starts Answer as an empty list, so a freshly built question reports Count 0 instead of
        /// being null.
        /// </summary>
        public TestSolveQuestionViewModel()
        {
            this.Answer = new List<TestSolveAnswerViewModel>();
        }
    }

    public class TestSolveViewModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public IList<TestSolveQuestionViewModel> Question { get; set; }
    }
}
