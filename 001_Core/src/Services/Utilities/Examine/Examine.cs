using System;
using System.Collections.Generic;
using Data.Models;

namespace Core.Services.Utilities.Examine
{
    /// <summary>
    /// IsChecked records the learner's choice, IsCorrect the key.
    /// </summary>
    public class Answer
    {
        public long Id { get; set; }
        public string Value { get; set; }
        public bool IsCorrect { get; set; }
        public bool IsChecked { get; set; }
    }

    /// <summary>
    /// The constructor guarantees a non-null Answer list.
    /// </summary>
    public class Question
    {
        public long Id { get; set; }
        public long QuestionNumber { get; set; }
        public string QuestionContent { get; set; }
        public IList<Answer> Answer { get; set; }
        public Data.Models.Test Test { get; set; }

        public Question()
        {
            this.Answer = new List<Answer>();
        }
    }

    /// <summary>
    /// Question is not initialised and stays null until assigned.
    /// </summary>
    public class Test
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public IList<Question> Question { get; set; }
    }
}
