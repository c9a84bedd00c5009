/*
 * Entity for one lesson of a module, with a required name up to 512 characters and required
 * document text.
 */
using System.ComponentModel.DataAnnotations;

namespace Data.Models
{
    public class Lesson
    {
        public int Id { get; set; }

        [Required]
        [StringLength(512)]
        public string Name { get; set; }

        [Required]
        public string LessonsDocument { get; set; }
        
        public virtual Module Module { get; set; }

        /// <summary>
        /// New lessons take 45 minutes unless set otherwise.
        /// </summary>
        public int TimeForLessonInMinutes { get; set; } = 45;

    }
}
