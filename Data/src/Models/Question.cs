/*
 * Entity for one multiple-choice question with four answer texts, belonging to a test.
 */
using System.ComponentModel.DataAnnotations;

namespace Data.Models
{
    public class Question
    {
        public int Id { get; set; }

        public string QuestionContent { get; set; }

        public string Answer1 { get; set; }

        public string Answer2 { get; set; }

        public string Answer3 { get; set; }

        public string Answer4 { get; set; }

        /// <summary>
        /// 1 to 4: which of Answer1..Answer4 is correct.
        /// </summary>
        public int CorrectAnswer { get; set; }

        /// <summary>
        /// Required makes Entity Framework map Test_Id as non-nullable, so a question can't be
        /// saved without its test.
        /// </summary>
        [Required]
        public virtual Test Test { get; set; }
    }
}
