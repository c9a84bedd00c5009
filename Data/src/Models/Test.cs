using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Data.Models
{
    public class Test
    {
        public int Id { get; set; }

        [Required]
        [StringLength(512)]
        public string Name { get; set; }

        public string Type { get; set; }

        /// <summary>
        /// The lesson after which the test unlocks; null when none is set.
        /// </summary>
        public int? PreviousLessonId { get; set; }

        public virtual Module Module { get; set; }

        public virtual ICollection<Question> Questions { get; set; }

        public virtual ICollection<SolvedTest> SolvedTests { get; set; }
    }
}
