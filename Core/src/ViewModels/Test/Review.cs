/*
 * Shapes one finished test attempt for review as a tree: the attempt holds its questions, each
 * question holds its answers, and each answer carries two flags, correct and ticked. The question
 * constructor starts each Answers list empty, so answers are appended without a null check.
 */
using System;
using System.Collections.Generic;

namespace Core.ViewModels.Test.Review
{
    public class TestReviewSolvedTestAnswerViewModel
    {
        public string Value { get; set; }
        /// <summary>
        /// An answer may be correct, ticked, both or neither; comparing these flags shows whether
        /// the student's choice matched.
        /// </summary>
        public bool IsCorrectAnswer { get; set; }
        public bool IsCheckedAnswer { get; set; }
    }

    public class TestReviewSolvedTestQuestionViewModel
    {
        public string QuestionContent { get; set; }
        public List<TestReviewSolvedTestAnswerViewModel> Answers { get; set; }

        public TestReviewSolvedTestQuestionViewModel()
        {
            this.Answers = new List<TestReviewSolvedTestAnswerViewModel>();
        }
    }


    /// <summary>
    /// One finished attempt. The constructor guarantees a non-null, empty Questions list.
    /// </summary>
    public class TestReviewSolvedTestTestViewModel
    {
        public int Result { get; set; }
        public DateTime EndDateTime { get; set; }
        public List<TestReviewSolvedTestQuestionViewModel> Questions { get; set; }
        public int MaxPoints { get; set; }

        public TestReviewSolvedTestTestViewModel()
        {
            this.Questions = new List<TestReviewSolvedTestQuestionViewModel>();
        }
    }
}
