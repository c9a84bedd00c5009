using System;
using System.Collections.Generic;

namespace Core.Services.Utilities.Solved
{
    /// <summary>
    /// IsCorrectAnswer marks the key and IsCheckedAnswer the learner's choice, so both can be shown
    /// side by side.
    /// </summary>
    public class Answer
    {
        public string Value { get; set; }
        public bool IsCorrectAnswer { get; set; }
        public bool IsCheckedAnswer { get; set; }
    }

    public class Question
    {
        public string QuestionContent { get; set; }
        public List<Answer> Answer { get; set; }

        public Question()
        {
            this.Answer = new List<Answer>();
        }
    }


    /// <summary>
    /// One finished attempt. The constructor guarantees a non-null, empty Question list.
    /// </summary>
    public class SolvedTest
    {
        public int Points { get; set; }
        public DateTime EnDateTime { get; set; }
        public List<Question> Question { get; set; }
        public int QuestionsCount { get; set; }

        public SolvedTest()
        {
            this.Question = new List<Question>();
        }
    }
}
