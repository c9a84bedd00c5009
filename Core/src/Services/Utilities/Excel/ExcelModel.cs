/*
 * Plain data holders for a test read from an Excel sheet. A test holds its questions, each
 * question holds answers flagged as correct or not, and ErrorList is a separate list of strings
 * kept alongside them.
 */
using System;
using System.Collections.Generic;

namespace Core.Services.Utilities.Excel
{
    public class AnswerExcelModel
    {
        public bool IsCorrect { get; set; }
        public string Value { get; set; }
    }

    public class QuestionExcelModel
    {
        public string QuestionContent { get; set; }
        public IList<AnswerExcelModel> Answers { get; set; }
    }

    public class TestExcelModel
    {
        public string Name { get; set; }
        public string Type { get; set; }
        public IList<QuestionExcelModel> Questions { get; set; }
        public IList<string> ErrorList { get; set; }
        public string PreviousLecture { get; set; }
        public string ModuleName { get; set; }
    }
}
