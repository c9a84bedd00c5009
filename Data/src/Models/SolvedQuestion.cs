using System.ComponentModel.DataAnnotations;

namespace Data.Models
{
    /// <summary>
    /// The answer a user gave to a question: 1 to 4, or 0 when none was ticked.
    /// </summary>
    public class SolvedQuestion
    {
        public int Id { get; set; }

        public int GivenAnswer { get; set; }

        [Required]
        public virtual Question Question { get; set; }

        [Required]
        public virtual User User { get; set; }
    }
}
