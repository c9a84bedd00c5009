/*
 * One row of the question editor: the question text, four answer texts and the number of the
 * correct one. The test edit and preview question rows derive from it.
 */
namespace Core.ViewModels.Question.QuestionEditorRow
{
    public class QuestionEditorRowQuestionViewModel
    {
        public string QuestionContent { get; set; }
        public string Answer1 { get; set; }
        public string Answer2 { get; set; }
        public string Answer3 { get; set; }
        public string Answer4 { get; set; }
        /// <summary>
        /// 1 to 4.
        /// </summary>
        public int CorrectAnswer { get; set; }
    }
}
