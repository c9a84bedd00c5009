using System;
using System.ComponentModel.DataAnnotations;

namespace Data.Models
{
    /// <summary>
    /// One attempt of a user at a test. EndDate and Result stay null until the test is finished.
    /// </summary>
    public class SolvedTest
    {
        public int Id { get; set; }

        public DateTime StartDate { get; set; }

        public DateTime? EndDate { get; set; }

        /// <summary>
        /// Points scored, one per correctly answered question.
        /// </summary>
        public byte? Result { get; set; }

        public int MaxPoints { get; set; }

        [Required]
        public virtual User User { get; set; }

        [Required]
        public virtual Test Test { get; set; }
    }
}
